/*
 * Downloads the city map texture that matches the chosen GPS mode and recovers from failures
 * before handing the result to the base Map. OnEnterInGame rebuilds collections and starts a
 * download only when no collections exist or a rebuild is forced. OnEndDownloadCityTexture handles
 * the result: a not-found response retries one zoom level lower, GPS errors switch to the default
 * coordinates, and any other response goes to base and marks the map ready. Flags live in one byte
 * bitmask. Shutdown keeps the collections only after a successful download with no forced free
 * pending.
 */
#define CITY_SIEGE_MAP_IN_GAME
using System;
using UnityEngine;
using JalbeVio;

public sealed class MapInGame : Map
{
	#region Constants

	#region Default GPS
	private const double	c_DefaultLatitude	= 48.873748779296875;	// North-South
	private const double	c_DefaultLongitude	= 2.294970989227295;	// East-West
	#endregion

	public const int		c_DefaultZoom		= 16;
	#endregion



	#region Private Enum
	[Flags]
	public enum EBools : byte
	{
		None						= 0,

		IsReady						= 1 << 0,
		ForceFreeCollections		= 1 << 1,
		Downloaded					= 1 << 2,
		UserGPS						= 1 << 3
	}
	#endregion



	#region Private Fields
	private readonly InGameState		m_InGameState	= null;
	private readonly GameFSM			m_GameFSM		= null;

	private EBools						m_BoolsMask		= EBools.None;

	/// <summary>
	/// Checked by Shutdown: any value other than Success makes it free the collections.
	/// </summary>
	private GoogleTool.EResponse		m_LastMapResponse;
	private double						m_Latitude;
	private double						m_Longitude;
	private byte						m_Zoom;
	#endregion



	#region Constructors
	public MapInGame(InGameState inGame)
		: base(inGame.Root)
	{
		m_InGameState	= inGame;
		m_GameFSM		= (GameFSM)GameManager.Instance.GetFSM();
	}
	#endregion



	#region Public Methods

	#region Download City Texture
	protected override void OnEndDownloadCityTexture(GoogleTool.EResponse response)
	{
		// Downloaded makes the handler act once per request, so a second callback (the fader's
		// cancel button and the real completion) is ignored. Each download clears the flag first.
		if (IsBool(EBools.Downloaded))
			return;
		SetBool(EBools.Downloaded, true);

		// Zoom too high = No image -> Try downgrading
		if (response == GoogleTool.EResponse.ErrorNotFound)
		{
			// Lower the zoom by one step each time the image is not found, for example 16 then 15
			// then 14, until a tile exists.
			--m_Zoom;
			if (IsBool(EBools.UserGPS))
			{
				// This path calls GoogleTool directly instead of the private DownloadMap, so
				// Downloaded must be cleared here or the retry's result would be dropped.
				SetBool(EBools.Downloaded, false);
				GoogleTool.DownloadMap(OnEndDownloadCityTexture, m_GameFSM.Fader.UpdateProgressBarPercent, m_Zoom);
			}
			else
				DownloadMap(m_Latitude, m_Longitude, m_Zoom);
			return;
		}

		// DownloadMap didn't work: use default GPS if player refused to give his GPS pos
		if (response == GoogleTool.EResponse.ErrorGPS ||
			response == GoogleTool.EResponse.ErrorGPSTimeOut)
		{
			m_Latitude	= c_DefaultLatitude;
			m_Longitude	= c_DefaultLongitude;
			m_Zoom		= (byte)c_DefaultZoom;
			// Clearing UserGPS makes any later not-found retry use these stored default
			// coordinates.
			SetBool(EBools.UserGPS, false);

			string msg	= string.Format("{0}\n{1}", Localization.GetLocalizedText("Failure"), Localization.GetLocalizedText("LoadingDefaultMapPosition"));
			m_GameFSM.Fader.UpdateAdditionalText(msg);
			DownloadMap(c_DefaultLatitude, c_DefaultLongitude, c_DefaultZoom);
			return;
		}

		// Canceled, None and any other response not handled above reach this point and are treated
		// as a finished download.
		m_LastMapResponse = response;
		base.OnEndDownloadCityTexture(response);
		SetBool(EBools.IsReady, true);
	}
	#endregion



	#region Get
	public override float EatenSquaresPercent
	{
		get
		{
			return (base.EatenSquaresPercent);
		}
		protected set
		{
			base.EatenSquaresPercent = value;
			m_InGameState.UpdateMapEatenText(value);
		}
	}
	public bool IsReady
	{
		get
		{
			return (IsBool(EBools.IsReady));
		}
	}
	#endregion



	#region Set
	public void SetGPSDatas(double latitude, double longitude, byte zoom)
	{
		m_Latitude	= latitude;
		m_Longitude	= longitude;
		m_Zoom		= zoom;
	}
	#endregion



	#region Bool
	private bool IsBool(EBools b)
	{
		// Returns true only when every bit of b is set, so None always returns true.
		return ((m_BoolsMask & b) == b);
	}
	private void SetBool(EBools b, bool value)
	{
		if (value == true)
			m_BoolsMask |= b;
		else
			m_BoolsMask &= ~b;
	}
	#endregion





	public void OnEnterInGame(Level lvl)
	{
		OnEnterInGame(lvl, false);
	}
	/// <summary>
	/// Call SetGPSDatas before this when the GivenGPSPosition mode is chosen, because that mode
	/// downloads using the stored latitude, longitude and zoom.
	/// </summary>
	public void OnEnterInGame(Level lvl, bool forceUpdateMap)
	{
		// If collections are not done, it means we need to recompute everything. No interest to ask for interest zone before
		if (m_CityCollection == null ||
			forceUpdateMap == true)
		{
			FreeCollections();
			Fader fader = m_GameFSM.Fader;

			// According to chosen GPS type - download map
			switch (GameManager.Instance.KindGps)
			{
				// User Pos
				case GameManager.EKindGPS.UserGPSPosition:
				{
					fader.UpdateAdditionalText(Localization.GetLocalizedText("LoadingUserGPSPosition"));
					// User GPS always starts at zoom 16, and the not-found retries lower it from
					// there.
					m_Zoom = (byte)c_DefaultZoom;
					SetBool(EBools.UserGPS, true);
					// The fader button reports Canceled, which ends loading with whatever the base
					// map does for that response.
					fader.ButtonAction = () => OnEndDownloadCityTexture(GoogleTool.EResponse.Canceled);
					DownloadMap();
					break;
				}

				// Given GPS
				case GameManager.EKindGPS.GivenGPSPosition:
				{
					fader.UpdateAdditionalText(Localization.GetLocalizedText("LoadingGivenGPSPosition"));
					SetBool(EBools.UserGPS, false);
					fader.ButtonAction = () => OnEndDownloadCityTexture(GoogleTool.EResponse.Canceled);
					DownloadMap(m_Latitude, m_Longitude, m_Zoom);
					break;
				}

				// Custom Pos
				default:
				{
					fader.UpdateAdditionalText(Localization.GetLocalizedText("LoadingDefaultMapPosition"));
					// No download happens here. The flag is cleared so the direct call with None
					// passes the guard and reaches base. Success is recorded afterwards so
					// Shutdown keeps these collections.
					SetBool(EBools.Downloaded, false);
					OnEndDownloadCityTexture(GoogleTool.EResponse.None);
					m_LastMapResponse = GoogleTool.EResponse.Success;
					break;
				}
			}
		}
		else
			SetBool(EBools.IsReady, true);

		// A forced free applies to one Shutdown only; every entry resets it.
		SetBool(EBools.ForceFreeCollections, false);
		m_SquareHealth = lvl.HealthBasePerSquare;
		PrepareSquares();
		ComputeInterestZone(lvl);
	}
	public override void Shutdown()
	{
		base.Shutdown();
		SetBool(EBools.IsReady, false);
		// For example, after a GPS download returned Canceled, the collections are freed and the
		// next entry rebuilds them.
		if (m_LastMapResponse != GoogleTool.EResponse.Success ||
			IsBool(EBools.ForceFreeCollections) == true)
			FreeCollections();
	}





	public void PrepareFreeCollections()
	{
		SetBool(EBools.ForceFreeCollections, true);
	}
	#endregion



	#region Private Methods
	private void DownloadMap()
	{
		SetBool(EBools.Downloaded, false);
		// Uses the default zoom directly rather than m_Zoom; the user-GPS entry sets both to 16.
		GoogleTool.DownloadMap(OnEndDownloadCityTexture, m_GameFSM.Fader.UpdateProgressBarPercent, c_DefaultZoom);
	}
	private void DownloadMap(double latitude, double longitude, int zoom)
	{
		SetBool(EBools.Downloaded, false);
		GoogleTool.DownloadMap(OnEndDownloadCityTexture, m_GameFSM.Fader.UpdateProgressBarPercent, latitude, longitude, zoom);
	}
	#endregion
}
