/*
 * Base for end-of-level screens. It builds a back-to-main-menu button, highlights the button a
 * subclass picks, and on Enter sends end-level, nuclear-cell, progression and per-equipment
 * analytics for non-random levels. Leaving goes through AskForAdState, which tries an image ad on
 * every second request, counted across all end screens by a static counter, and otherwise runs the
 * next action directly. Subclasses supply EndResult and call SetHighlightButton from their
 * constructor.
 */
using System;

using UnityEngine;


using JalbeVio;
using CalsaRa.Analytics;

public abstract class EndLevelState : GameMenuState
{
    protected const float c_PosZ = 2f;
    protected static readonly Vector3 c_BackToMainMenuPos = new Vector3(294f, 100f, c_PosZ);
    protected const int c_TextWordWrap = 1000;
    /// <summary>
    /// Requests per ad cycle; with 2, every second request tries an ad.
    /// </summary>
    private const int c_AdDisplayPeriod = 2;

    public enum EZOrder : byte
    {
        Invalid = 0,

        Near,
        Buttons,
        Far,
    }

    /// <summary>
    /// Static, so the count carries over between the end screens and between visits.
    /// </summary>
    private static byte s_AskAdDisplayed = 0;

    protected readonly MenuElement<VisualMenuElementText> m_BackToMainButton;
    private tk2dBaseSprite m_BackToGameBG;
    private tk2dBaseSprite m_BackToGameHighlight;

    protected abstract string EndResult { get; }

    protected EndLevelState()
    {
        // Back to main menu
        m_BackToMainButton = CreateMenuElement("BackToMain", c_BackToMainMenuPos, Color.white, 1.4f, 0f, 500f, OnMainMenuPressedInternal);
        tk2dTextMesh text = m_BackToMainButton.Element.VisualElement;
        text.formatting = true;
        text.wordWrapWidth = 300;
        text.Commit();

        CreateMenuElementBackground(m_BackToMainButton, EBackground.End);
    }

    public override void Enter()
    {
        base.Enter();

        // Highlither
        Highlighter highlighter = m_Owner.GetHighlighter();
        highlighter.DefaultHighlight = highlighter.MaxHighlight = Constants.INTERFACE_GLOW_COLOR_MENU.a;

        // These sprites are cached by SetHighlightButton, so Enter expects it to have run.
        highlighter.Add(m_BackToGameBG);
        highlighter.Add(m_BackToGameHighlight);

        // Send Analytics
        if (!m_Owner.UseRandomLevel)
        {
            int levelId = m_Owner.CurrentLevel.LevelId + 1;
            InGameState inGame = m_Owner.GetState<InGameState>();

            string endResult = EndResult;
            SaveManager saveManager = SaveManager.Instance;
            // Read under the same key that EndLevelFailState increments.
            short attempt = (short)saveManager.GetValue(string.Format("LevelAttempt{0}", levelId));
            AnalyticsManager analytics = AnalyticsManager.Instance;
            // The buffer is read again from analytics.DataBuffer before each event instead of
            // reusing this local.
            var dataBuffer = analytics.DataBuffer;
            dataBuffer.Add("Id", levelId);
            dataBuffer.Add("Result", endResult);
            dataBuffer.Add("Duration", inGame.LastSessionGameTime);
            dataBuffer.Add("NuclearCellUsed", inGame.NuclearCellUsed);
            dataBuffer.Add("Attempt", attempt);
            analytics.NewEvent("EndLevel", dataBuffer);
            dataBuffer = analytics.DataBuffer;
            dataBuffer.Add("LevelId", levelId);
            dataBuffer.Add("LevelResult", endResult);
            dataBuffer.Add("UsedCount", inGame.NuclearCellUsed);
            analytics.NewEvent("NuclearCell", dataBuffer);
            CalsaRaAnalytics.NewProgressionEvent(
                                               (this is EndLevelFailState) ? global::GameAnalyticsSDK.GAProgressionStatus.Fail : global::GameAnalyticsSDK.GAProgressionStatus.Complete,
                                               levelId.ToString()
                                               );

            // Sends one Equipment event per EquipmentUsed entry, with the pair's value as the use
            // count.
            foreach (var pair in inGame.EquipmentUsed)
            {
                Equipment equipment = pair.Key;
                byte equipmentLevel = equipment.Datas.CurrentLevel;
                string name = Equipment.GetEquipmentName(equipment.EquipmentType, equipment.EquipmentIdxForType);
                dataBuffer = analytics.DataBuffer;
                dataBuffer.Add("Name", name);
                dataBuffer.Add("EquipLevel", equipmentLevel);
                dataBuffer.Add("LevelId", levelId);
                dataBuffer.Add("LevelResult", endResult);
                dataBuffer.Add("UsedCount", pair.Value);
                analytics.NewEvent("Equipment", dataBuffer);
            }
        }

        // Sound
        m_Owner.SoundConfig.PlayMusic(SoundConfig.EAmbient.Menu);
    }

    public override void OnEscape()
    {
        OnMainMenuPressedInternal();
    }

    /// <summary>
    /// Formats the label like the back button, adds the end background, and caches its BG and
    /// Highlight sprites for the highlighter.
    /// </summary>
    protected void SetHighlightButton(MenuElement<VisualMenuElementText> button)
    {
        tk2dTextMesh textLabel = button.Element.VisualElement;
        textLabel.formatting = true;
        textLabel.wordWrapWidth = 300;
        textLabel.Commit();

        GameObject menuElement = CreateMenuElementBackground(button, EBackground.End);
        m_BackToGameBG = Finder.FindComponent<tk2dBaseSprite>(menuElement, "BG");
        UnityEngineExtensions.IsValid(m_BackToGameBG, "BG");
        m_BackToGameHighlight = Finder.FindComponent<tk2dBaseSprite>(menuElement, "Highlight");
        UnityEngineExtensions.IsValid(m_BackToGameHighlight, "Highlight");
    }

    protected void AskForAdState(Action askNewState)
    {
        AskForAdState(askNewState, askNewState);
    }

    protected virtual void AskForAdState(Action yesAction, Action noAction)
    {
        // Trace: with the counter at 0, 0 + 1 < 2, so it becomes 1 and no ad is shown. On the next
        // call 1 + 1 < 2 fails, so an image ad runs if one is ready, and the three-argument
        // overload resets the counter to 0. If no image is ready, the counter stays at 1 and the
        // next request tries again.
        if (s_AskAdDisplayed + 1 < c_AdDisplayPeriod)
        {
            s_AskAdDisplayed += 1;
            noAction();
        }
        else if (AdsManager.IsImageReady)
        {
            // The image path passes noAction for both outcomes; yesAction is not used here.
            AskForAdState(noAction, AdState.EAdType.Image);
        }
        else
        {
            XKLog.Log("Error", "EndLevelState :: AskForAdState -> Ads are not ready");
            noAction();
        }
    }

    /// <summary>
    /// Resets the shared counter and hands the ad type and both continuations to AdState before
    /// switching to it.
    /// </summary>
    protected void AskForAdState(Action yesAction, Action noAction, AdState.EAdType adType)
    {
        s_AskAdDisplayed = 0;
        AdState adState = m_Owner.GetState<AdState>();
        adState.AdType = adType;
        adState.YesNextState = yesAction;
        adState.NoNextState = noAction;

        AskForNewState<AdState>();
    }

    private void AskForAdState(Action askNewState, AdState.EAdType adType)
    {
        AskForAdState(askNewState, askNewState, adType);
    }

    /// <summary>
    /// The same action runs on both ad outcomes.
    /// </summary>
    private void OnMainMenuPressedInternal()
    {
        AskForAdState(OnMainMenuBtnPressed);
    }
}
