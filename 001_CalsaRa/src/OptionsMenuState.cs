using System;
using UnityEngine;
using JalbeVio;
using CalsaRa;

public sealed class OptionsMenuState : GameMenuState
{
    private const string c_BackgroundName = "Background";
    private const float c_ButtonThreshold = 400.0f;

    private tk2dTextMesh m_ActivateCheatTextMesh;
    private tk2dTextMesh m_CheatInfosTextMesh;
    private tk2dTextMesh m_SoundTextMesh;
    private tk2dTextMesh m_DeleteSaveTextMesh;
    private GameObject m_VersionNumber;
    private GameObject m_Copyright;
    private GameObject m_Background;

    /// <summary>
    /// Built once in the constructor; the cheat GUI is created only in Initialize and stays null
    /// when cheats are unavailable.
    /// </summary>
    private readonly CreditsGUI m_CreditsGUI;

    private CheatGUI m_CheatGUI;

    public OptionsMenuState()
	{
        GameObject obj = new GameObject("Credits GUI");
        obj.transform.parent = Root;
        m_CreditsGUI = obj.AddComponent<CreditsGUI>();
    }

    public override void Initialize()
    {
        base.Initialize();

        if (m_Owner.CheatAvailable)
        {
            GameObject obj = new GameObject("Cheat GUI");
            obj.transform.parent = Root;
            m_CheatGUI = obj.AddComponent<CheatGUI>();
        }
    }

    public override void Enter()
    {
        base.Enter();

        m_Owner.SoundConfig.PlayMusic(SoundConfig.EAmbient.Menu);
    }

    protected override void OnGuiLoaded(GameObject root)
    {
        base.OnGuiLoaded(root);
        root.transform.parent = Root;

        CreateMenuElement(root, "Back", OnMainMenuBtnPressed, c_ButtonThreshold);
        CreateMenuElement(root, "Credits", OnCreditsBtnPressed, c_ButtonThreshold);

        // CreateMenuElement's result gives the text mesh, so the label can be filled in right away
        // from the owner's current sound flag.
        m_SoundTextMesh = CreateMenuElement(root, "Sound", OnSoundBtnPressed, c_ButtonThreshold).Element.VisualElement;
        if (m_SoundTextMesh != null)
        {
            SetSoundText(m_Owner.IsSoundEnabled);
        }

        m_DeleteSaveTextMesh = CreateMenuElement(root, "DeleteSave", OnDeleteSaveBtnPressed, c_ButtonThreshold).Element.VisualElement;
        if (m_DeleteSaveTextMesh != null)
        {
            // The localized "DeleteSave" text is a format string that receives the player level;
            // it is reformatted after a deletion.
            m_DeleteSaveTextMesh.SetupTk2dTextMesh(string.Format(Localization.GetLocalizedText("DeleteSave"), m_Owner.PlayerLevel.ToString()));
        }

        var cheatActivator = Finder.FindTransform(root.transform, "ActivateCheat");
        if (cheatActivator.IsValid("ActivateCheat"))
        {
            // The activate-cheat text mesh is stored here before the CheatInfos block below,
            // because ActivateCheatStuff writes to it.
            if (m_Owner.CheatAvailable)
            {
                m_ActivateCheatTextMesh = cheatActivator.GetComponent<tk2dTextMesh>();
                SetupMenuElementText(cheatActivator, OnCheatLevelBtnPressed, cheatActivator.position, c_ButtonThreshold);
            }
            else
            {
                cheatActivator.gameObject.SetActive(false);
            }
        }

        m_CheatInfosTextMesh = Finder.FindComponent<tk2dTextMesh>(root, "CheatInfos");
        if (m_CheatInfosTextMesh.IsValid("CheatInfos"))
        {
            if (m_Owner.CheatAvailable)
            {
                // With cheats available but debug mode off, ActivateCheatStuff(false) hides the
                // infos and resets the label to "Activate Cheat". With debug already on, both keep
                // their prefab state.
                if (!m_Owner.IsDebug)
                {
                    ActivateCheatStuff(false);
                }
            }
            else
            {
                m_CheatInfosTextMesh.gameObject.SetActive(false);
            }
        }

        m_VersionNumber = Finder.FindGameObject(root, "Version");
        if (m_VersionNumber.IsValid("Version"))
        {
            var textMesh = m_VersionNumber.GetComponent<tk2dTextMesh>();
            // Shows the revision constant as the version text; whether it is visible depends on
            // the owner's ShouldDisplayVersionNumber.
            textMesh.SetupTk2dTextMesh(CalsaRa.Svn.SvnVersion.c_Revision);
            m_VersionNumber.SetActive(m_Owner.ShouldDisplayVersionNumber);
        }

        m_Copyright = Finder.FindGameObject(root, "Copyright");
        m_Copyright.IsValid("Copyright");

        m_Background = Finder.FindGameObject(root, c_BackgroundName);
        if (m_Background.IsValid(c_BackgroundName))
        {
            m_Background.transform.position = new Vector3(0.0f, 0.0f, 2.0f);
        }
    }

    public override void OnEscape()
    {
        // While a popup is open, Escape does nothing, so the popup's own button is what closes it.
        if (m_Owner.PopupYN.IsVisible || m_Owner.PopupOK.IsVisible)
        {
            return;
        }

        OnMainMenuBtnPressed();
    }

    /// <summary>
    /// Sets the owner's debug flag to b and shows or hides the cheat infos to match. Passing true
    /// also relabels the button and opens the cheat GUI through OnOpenGUI. That relies on the cheat
    /// objects existing, which only happens when CheatAvailable.
    /// </summary>
    public void ActivateCheatStuff(bool b)
    {
        // SetActive is called only if the active state actually changes.
        if (m_CheatInfosTextMesh.gameObject.activeSelf != b)
        {
            m_CheatInfosTextMesh.gameObject.SetActive(b);
        }
        m_Owner.IsDebug = b;
        string txt = "Activate Cheat";
        if (b)
        {
            txt = "Cheat mode active";
            OnOpenGUI(m_CheatGUI);
        }
        m_ActivateCheatTextMesh.SetupTk2dTextMesh(txt);
    }

    private void SetSoundText(bool enabled)
    {
        // Builds the label from two localized pieces, e.g. "SoundParameters" followed by the
        // localized "On" or "Off".
        string txt = string.Format("{0} {1}",
            Localization.GetLocalizedText("SoundParameters"),
            enabled ? Localization.GetLocalizedText("On") : Localization.GetLocalizedText("Off"));
        m_SoundTextMesh.SetupTk2dTextMesh(txt);
    }

    private void OnDeleteSaveBtnPressed()
    {
        // Menu touch is disabled while the popup is up; OnDeleteSavePopupBtnPressed turns it back
        // on for either answer.
        RegisterElementsAsTouchable(false);

        m_Owner.PopupYN.InitializePopup(Constants.SCREEN_MIDDLE, Localization.GetLocalizedText("WillDeleteSave"), OnDeleteSavePopupBtnPressed, true);
    }

    private void OnSoundBtnPressed()
    {
        // Flips the owner's flag first, so the label and the music call both use the new value.
        m_Owner.IsSoundEnabled = !m_Owner.IsSoundEnabled;
        SetSoundText(m_Owner.IsSoundEnabled);
        if (m_Owner.IsSoundEnabled)
        {
            m_Owner.SoundConfig.PlayMusic(SoundConfig.EAmbient.Menu);
        }
        else
        {
            m_Owner.SoundConfig.StopMusic();
        }
    }

    private void OnCheatLevelBtnPressed()
    {
        ActivateCheatStuff(true);
    }

    private void OnDeleteSavePopupBtnPressed(string btnName)
    {
        RegisterElementsAsTouchable(true);

        // Only a "Yes" answer deletes the save. The label is then rebuilt, since the owner's
        // PlayerLevel may have changed.
        if (btnName.Equals("Yes"))
        {
            m_Owner.DeleteCurrentSave();
            m_DeleteSaveTextMesh.SetupTk2dTextMesh(string.Format(Localization.GetLocalizedText("DeleteSave"), m_Owner.PlayerLevel.ToString()));
        }
    }

    private void OnCreditsBtnPressed()
    {
        // The cheat infos are hidden before credits open; OnCloseGUI shows them again only if
        // cheats are available and debug is on.
        m_CheatInfosTextMesh.gameObject.SetActive(false);
        OnOpenGUI(m_CreditsGUI);
    }

    private void OnOpenGUI(MenuGUIBase gui)
    {
        gui.ActivateGUI(true);
        // Registering OnCloseGUI here means the GUI's close event restores the menu exactly as
        // OnOpenGUI hid it.
        gui.OnCloseGUIEvent = OnCloseGUI;
        RegisterElementsAsTouchable(false);
        m_VersionNumber.SetActive(false);
        m_Copyright.SetActive(false);
        m_Background.SetActive(false);
    }

    private void OnCloseGUI()
    {
        RegisterElementsAsTouchable(true);
        // Cheat infos are visible after closing only when both CheatAvailable and IsDebug are
        // true.
        m_CheatInfosTextMesh.gameObject.SetActive(m_Owner.CheatAvailable && m_Owner.IsDebug);
        m_VersionNumber.SetActive(m_Owner.ShouldDisplayVersionNumber);
        m_Copyright.SetActive(true);
        m_Background.SetActive(true);
    }

    public enum EZOrder : byte
    {
        Invalid = 0,
        Near = 1,
        Background = 2,
        Far = 3,
    }
}
