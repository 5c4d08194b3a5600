/*
 * Shows the failure screen with the percentage of enemies left, counts failed attempts per level,
 * and offers a retry. Retry goes through an ad choice. When the credit cap is not reached and a
 * rewarded video is ready, or in the editor, a yes/no popup offers the video: Yes leads to the
 * upgrades tree after the ad, and No restarts the level. Otherwise the base class's periodic image
 * ad logic runs.
 */
using System;

using UnityEngine;

using JalbeVio;
using CalsaRa.Analytics;
using AdType = AdState.EAdType;

public sealed class EndLevelFailState : EndLevelState
{
    private static readonly Vector3 c_FailMessagePos = new Vector3(512f, 484f, c_PosZ);
    /// <summary>
    /// Mirrors the back button horizontally: 1024 - 294 gives an x of 730 at the same height.
    /// </summary>
    private static readonly Vector3 c_FailButtonPos = new Vector3(1024f - c_BackToMainMenuPos.x, c_BackToMainMenuPos.y, c_PosZ);
    private const float c_ButtonThreshold = 350f;

    private readonly MenuElement<VisualMenuElementText> m_RetryButton;
    private readonly tk2dTextMesh m_FailTextMesh;

    public EndLevelFailState()
    {
        Transform parent = Root;

        // Fail
        string text = Localization.GetLocalizedText("Fail");

        m_FailTextMesh = tk2dExtension.InstantiateTk2dTextMesh(text, parent, c_FailMessagePos);
        tk2dExtension.SetupTk2dTextMesh(m_FailTextMesh, text, Color.red, 1.8f, TextAnchor.MiddleCenter, c_TextWordWrap);

        // Retry Button
        m_RetryButton = CreateMenuElement("RetryZone", c_FailButtonPos, Color.white, 1.4f, 0f, c_ButtonThreshold, OnButtonPressed);

        SetHighlightButton(m_RetryButton);
    }

    public override void Enter()
    {
        base.Enter();

        Level level = m_Owner.CurrentLevel;
        // Share not yet eaten: an EatenPercentDefeat of 0.75 gives 25.
        float enemiesPercent = (1 - level.EatenPercentDefeat) * 100;
        tk2dExtension.SetupTk2dTextMesh(m_FailTextMesh, string.Format(Localization.GetLocalizedText("Fail"), enemiesPercent.ToString()));

        // Increments attempt
        if (!m_Owner.UseRandomLevel)
        {
            // Only non-random levels are counted. base.Enter has already sent analytics that read
            // this counter, so the attempt reported there excludes the current failure.
            int levelId = level.LevelId + 1;
            SaveManager saveManager = SaveManager.Instance;
            string saveKey = string.Format("LevelAttempt{0}", levelId.ToString());
            // Assumes the stored value is a boxed short.
            short attempt = (short)saveManager.GetValue(saveKey);
            saveManager.SetValue(saveKey, ++attempt);
        }
    }

    protected override string EndResult
    {
        get
        {
            return "Fail";
        }
    }

    protected override void AskForAdState(Action yesAction, Action noAction)
    {
        if (!m_Owner.ReachMaxCredits())
        {
            if (AdsManager.IsVideoReady(EAdZone.rewardedVideo) || Application.isEditor)
            {
                // Desactivate buttons to wait for popup answer
                ActivateScreen(false);
                // Buttons and touch stay disabled while the popup waits, and are re-enabled on
                // either answer before continuing.
                string popupText = string.Format(Localization.GetLocalizedText("WatchAd"), 1.ToString());
                m_Owner.PopupYN.InitializePopup(Constants.SCREEN_MIDDLE, popupText, (string btnName) =>
                {
                    if (btnName.Equals("Yes"))
                    {
                        ActivateScreen(true);
                        // Yes goes straight to a video ad through the three-argument overload,
                        // which also resets the shared ad counter.
                        AskForAdState(yesAction, noAction, AdType.Video);
                    }
                    if (btnName.Equals("No"))
                    {
                        ActivateScreen(true);
                        noAction();
                    }
                }, true);
                return;
            }
            else
            {
                XKLog.Log("Error", "Ads not ready");
            }
        }
        // Reached when the cap is hit or no video is ready.
        base.AskForAdState(yesAction, noAction);
    }

    private void ActivateScreen(bool b)
    {
        m_RetryButton.Activate(b);
        m_BackToMainButton.Activate(b);

        RegisterElementsAsTouchable(b);
    }

    private void YesButtonAction()
    {
        AskForNewState<UpgradesTreeState>();
    }

    private void NoButtonAction()
    {
        AskForNewState<InGameState>(Localization.GetLocalizedText("PleaseWait"));
    }

    private void OnButtonPressed()
    {
        AskForAdState(YesButtonAction, NoButtonAction);
    }
}
