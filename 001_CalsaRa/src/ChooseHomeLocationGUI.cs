/*
 * Lets the player name a chosen home place and set its position in one of three ways: by typing
 * coordinates, by geocoding a typed address, or by reading the device location. The target place
 * is an index into HomePlace.AllHomePlaces, given through HomePlaceIdx, and OnActivation loads
 * that place's name and coordinates into the editing fields. The address and device-location paths
 * work through callbacks paired with StartActivity/StopActivity, and they reject any point within
 * 1000 projected metres of another located place before saving. Typed coordinates are saved
 * directly. Every successful change goes through UpdateHomePlace, which writes both name and
 * position and then calls HomePlace.Save.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using JalbeVio;
using CalsaRa;

//================================================================================
//
//
//--------------------------------------------------------------------------------
/// <summary>
/// GUI for gettings player current GPS location
/// </summary>
//--------------------------------------------------------------------------------
public sealed class ChooseHomeLocationGUI : ScrollingMenuGUI
{
    //================================================================================
    //
    // NESTED CLASSES, ENUMS, STRUCTURES
    //
    //--------------------------------------------------------------------------------
    public enum EChooseHomeLocationGUIBools : byte
    {
        /// <summary>
        /// Flags kept in the inherited byte mask; None is 0, so IsBool(None) is always true.
        /// </summary>
        None,

        /// <summary>
        /// Only used to position the flag below and is not a flag itself: 1 &lt;&lt; (4 - 1) gives
        /// UseRoughValues = 8, bit 3 of the mask.
        /// </summary>
        ParentCount = 4,

        UseRoughValues = 1 << (ParentCount - 1),
    }

    //================================================================================
    //
    // CONSTANTS, STATIC & READONLY
    //
    //--------------------------------------------------------------------------------
    private const double c_MinDist = 1000;
    /// <summary>
    /// Squared so IsLocationValid can compare squared distances without a square root: 1000 * 1000
    /// = 1,000,000.
    /// </summary>
    private const double c_MinDistSqr = c_MinDist * c_MinDist;

    //================================================================================
    //
    // FIELDS & PROPERTIES
    //
    //--------------------------------------------------------------------------------
    private short m_HomePlaceSelected;

    // Player's data
    private string m_CurrentName;
    /// <summary>
    /// Localized fallback name, used when the stored place has no name.
    /// </summary>
    private string m_DefaultName;
    private double m_CurrentLatitude;
    private double m_CurrentLongitude;

    // Coordinates text being edited
    private string m_LatitudeText;
    private string m_LongitudeText;
    /// <summary>
    /// The value each coordinate text last matched, which lets CoordinateField tell user typing
    /// apart from changes made elsewhere.
    /// </summary>
    private double m_LatitudeTextValue;
    private double m_LongitudeTextValue;

    // Query data
    private string m_WantedAddress;

    /// <summary>
    /// Localized captions, fetched once in Awake rather than on every GUI pass.
    /// </summary>
    private string m_NameField;
    private string m_SetName;
    private string m_Latitude;
    private string m_Longitude;
    private string m_SetCoords;
    private string m_Address;
    private string m_SetAddress;
    private string m_GiveAddress;
    private string m_GiveGPS;
    private string m_SetWhereIAm;
    private string m_SelectHome;

    //================================================================================
    //
    // MONOBEHAVIOUR INTERFACE
    //
    //--------------------------------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();

        m_NameField = Localization.GetLocalizedText("Name");
        m_SetName = Localization.GetLocalizedText("SetHomeName");
        m_Latitude = Localization.GetLocalizedText("Latitude");
        m_Longitude = Localization.GetLocalizedText("Longitude");
        m_SetCoords = Localization.GetLocalizedText("SetCoords");
        m_Address = Localization.GetLocalizedText("Address");
        m_SetAddress = Localization.GetLocalizedText("SetAddress");
        m_GiveAddress = Localization.GetLocalizedText("GiveAddress");
        m_GiveGPS = Localization.GetLocalizedText("GiveGPS");
        m_SetWhereIAm = Localization.GetLocalizedText("SetWhereIAm");
        m_SelectHome = Localization.GetLocalizedText("SelectHomePlace");
        m_DefaultName = Localization.GetLocalizedText("Home");
        // Starts from the default so the title and name field have text before any place is
        // loaded.
        m_CurrentName = m_DefaultName;
    }

    //--------------------------------------------------------------------------------
    protected override void DrawGUI()
    {
        DrawChooseLocation();
    }

    //--------------------------------------------------------------------------------
    protected override void OnActivation()
    {
        m_CurrentLatitude = m_CurrentLongitude = 0;
        // Null texts make CoordinateField rebuild both fields from the loaded values on the next
        // draw.
        m_LatitudeText = m_LongitudeText = null;
        GameManager.Instance.CreateDefaultHomePlace();
        List<HomePlace> homePlaces = HomePlace.AllHomePlaces;

        // The index must be set through HomePlaceIdx before activation; a null entry leaves the
        // coordinates at the 0 set above.
        HomePlace homePlace = homePlaces[m_HomePlaceSelected];

        if (homePlace != null)
        {
            SetCurrentHomeDatas(homePlace);
        }

        // Each activation opens in address mode with an empty address and no message.
        SetBool(EChooseHomeLocationGUIBools.UseRoughValues, false);
        m_WantedAddress = string.Empty;
        m_Message = string.Empty;
    }

    //--------------------------------------------------------------------------------
    protected override string CloseButtonText
    {
        get
        {
            return "Valid";
        }
    }

    //--------------------------------------------------------------------------------
    protected override bool CloseButtonEnabled
    {
        get
        {
            List<HomePlace> homePlaces = HomePlace.AllHomePlaces;
            // Validation is possible only once the selected place reports Located.
            return homePlaces[m_HomePlaceSelected].Located;
        }
    }

    //================================================================================
    //
    // BOOLSETTINGS INTERFACE
    //
    //--------------------------------------------------------------------------------
    private bool IsBool(EChooseHomeLocationGUIBools b)
    {
        // True only when every bit of b is set in the mask.
        return (m_BoolsMask & (byte)b) == (byte)b;
    }

    //--------------------------------------------------------------------------------
    private void SetBool(EChooseHomeLocationGUIBools b, bool value)
    {
        if (value)
        {
            m_BoolsMask |= (byte)b;
        }
        else
        {
            unchecked
            {
                // Clears only b's bits: for UseRoughValues (8) the mask is ANDed with 247 (0xF7),
                // so a mask of 9 becomes 1.
                m_BoolsMask &= (byte)~b;
            }
        }
    }

    //================================================================================
    //
    // HOME POSITION MODIFICATOR INTERFACE
    //
    //--------------------------------------------------------------------------------
    public short HomePlaceIdx
    {
        set
        {
            m_HomePlaceSelected = value;
        }
    }

    //--------------------------------------------------------------------------------
    private void DrawChooseLocation()
    {
        // Shows the name being edited, so the title follows typing live.
        GUIStaticHelper.Title(m_CurrentName, false);

        GUILayout.BeginHorizontal();
        FieldLabel(m_NameField);
        m_CurrentName = GUIStaticHelper.TextField(m_CurrentName);

        if (FieldButton(m_SetName))
        {
            // Saving the name also writes the current coordinates, since UpdateHomePlace stores
            // both.
            if (CheckHomePlaceName())
            {
                UpdateHomePlace();
            }
            else
            {
                m_Message = Localization.GetLocalizedText("HomeNameInvalid");
            }
        }
        GUILayout.EndHorizontal();

        bool useGeo = IsBool(EChooseHomeLocationGUIBools.UseRoughValues);

        // Flag set means coordinate editing; clear means address lookup.
        if (useGeo)
        {
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();

            FieldLabel(m_Latitude);
            CoordinateField(ref m_CurrentLatitude, ref m_LatitudeText, ref m_LatitudeTextValue);

            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();

            FieldLabel(m_Longitude);
            CoordinateField(ref m_CurrentLongitude, ref m_LongitudeText, ref m_LongitudeTextValue);

            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            // Typed coordinates are saved as they are, without the distance check that
            // IsLocationValid applies on the address and device paths.
            if (FieldButton(m_SetCoords, 2))
            {
                UpdateHomePlace();
            }

            GUILayout.EndHorizontal();
        }
        else
        {
            GUILayout.BeginHorizontal();
            FieldLabel(m_Address);
            m_WantedAddress = GUIStaticHelper.TextField(m_WantedAddress);

            if (FieldButton(m_SetAddress))
            {
                StartActivity();

                // The result arrives later through the callbacks, which call StopActivity to close
                // the StartActivity above.
                GoogleTool.ConvertToGPS(m_WantedAddress, OnGPSLocationFound, OnGPSLocationNotFound);
                m_Message = Localization.GetLocalizedText("LookingForAddress");
            }
            GUILayout.EndHorizontal();
        }

        // The button names the mode it switches to, not the current one.
        string modeButtonText = useGeo ? m_GiveAddress : m_GiveGPS;

        if (Button(modeButtonText))
        {
            SetBool(EChooseHomeLocationGUIBools.UseRoughValues, !useGeo);
        }

        if (Button(m_SetWhereIAm))
        {
            StartActivity();

            // Device location comes back through OnPlayerLocationFound, which uses the same
            // validation as an address result.
            StartCoroutine(LocationTool.GetLocationCoroutine(OnPlayerLocationFound, OnPlayerLocationNotFound));
        }
    }

    //--------------------------------------------------------------------------------
    private bool CheckHomePlaceName()
    {
        // Only null or empty is rejected; a name made only of spaces passes.
        if (string.IsNullOrEmpty(m_CurrentName))
        {
            return false;
        }

        return true;
    }

    //--------------------------------------------------------------------------------
    private void SetCurrentHomeDatas(HomePlace homePlace)
    {
        // Home data's
        m_CurrentName = string.IsNullOrEmpty(homePlace.Name) ? m_DefaultName : homePlace.Name;

        // Loaded coordinates feed CoordinateField, which rewrites its text because the value no
        // longer matches textValue.
        m_CurrentLatitude = homePlace.Latitude;
        m_CurrentLongitude = homePlace.Longitude;
    }

    //--------------------------------------------------------------------------------
    private void UpdateHomePlace()
    {
        var homePlaces = HomePlace.AllHomePlaces;

        if (!homePlaces.IsInRange(m_HomePlaceSelected))
        {
            // Logs the index and the list count, or "null" when there is no list; nothing is
            // written or saved.
            XKLog.Log("Error", string.Format("ChooseHomeLocationGUI :: UpdateHomePlace -> Update home place id:{0} fail homePlaces:{1}",
                                m_HomePlaceSelected, homePlaces == null ? "null" : homePlaces.Count.ToString()));

            m_Message = string.Format(Localization.GetLocalizedText("UnknownError"), "HomePlace Id");
            return;
        }

        var homePlace = homePlaces[m_HomePlaceSelected];

        // Name and position are both written before Save, so a coordinate update also stores
        // whatever name is in the field.
        homePlace.Name = m_CurrentName;

        homePlace.SetPosition(m_CurrentLatitude, m_CurrentLongitude);

        HomePlace.Save();
    }

    //--------------------------------------------------------------------------------
    // A coordinate's text field: the typed text is kept while it reads as the current value,
    // and written again from the value once something else changes it.
    private static void CoordinateField(ref double value, ref string text, ref double textValue)
    {
        // Example: the value is 45.5 and the field holds "45.5x"; the parse fails, the value stays
        // 45.5 and the typed text is kept. If a GPS callback then sets the value to 48.2, the
        // mismatch rewrites the text to "48.2".
        if (text == null || value != textValue)
        {
            text = value.ToString();
            textValue = value;
        }
        text = GUIStaticHelper.TextField(text);
        double typed;
        // Both ToString and TryParse use the current culture, so a rebuilt text parses back the
        // same way.
        if (double.TryParse(text, out typed))
        {
            value = textValue = typed;
        }
    }

    //--------------------------------------------------------------------------------
    private bool IsLocationValid(double latitude, double longitude)
    {
        List<HomePlace> homePlaces = HomePlace.AllHomePlaces;
        // WGS84ToMeters takes longitude first.
        double[] posWanted = UnitySlippyMap.GeoHelpers.WGS84ToMeters(longitude, latitude);

        for (int i = 0; i < homePlaces.Count; ++i)
        {
            HomePlace homePlace = homePlaces[i];

            // Skips the place being edited and places with no position yet; with no other located
            // places the result is true.
            if (i == m_HomePlaceSelected || !homePlace.Located)
            {
                continue;
            }

            double[] pos = UnitySlippyMap.GeoHelpers.WGS84ToMeters(homePlace.Longitude, homePlace.Latitude);

            // Example: offsets of 600 and 700 give 360,000 + 490,000 = 850,000, which is below
            // 1,000,000, so the point is too close.
            double distSqr = Math.Pow((pos[0] - posWanted[0]), 2) + Math.Pow((pos[1] - posWanted[1]), 2);

            if (distSqr < c_MinDistSqr)
            {
                return false;
            }
        }

        return true;
    }

    //================================================================================
    //
    // EVENTS
    //
    //--------------------------------------------------------------------------------
    private void OnGPSLocationFound(double latitude, double longitude)
    {
        StopActivity();

        // On rejection the current coordinates stay unchanged and nothing is saved.
        if (IsLocationValid(latitude, longitude))
        {
            m_CurrentLatitude = latitude;
            m_CurrentLongitude = longitude;
            UpdateHomePlace();

            m_Message = Localization.GetLocalizedText("AddressSuccess");
        }
        else
        {
            m_Message = Localization.GetLocalizedText("AddressClose");
        }
    }

    //--------------------------------------------------------------------------------
    private void OnGPSLocationNotFound()
    {
        StopActivity();

        m_Message = Localization.GetLocalizedText("AddressFail");
    }

    //--------------------------------------------------------------------------------
    private void OnPlayerLocationFound(LocationInfo locationInfo)
    {
        // LocationInfo's float latitude and longitude widen to double and go through the same
        // distance check and save.
        OnGPSLocationFound(locationInfo.latitude, locationInfo.longitude);
    }

    //--------------------------------------------------------------------------------
    private void OnPlayerLocationNotFound(LocationTool.EResponse response)
    {
        StopActivity();

        // The response enum's name fills the placeholder in the localized failure text.
        m_Message = string.Format(Localization.GetLocalizedText("GPSFail"), response.ToString());
    }
}
