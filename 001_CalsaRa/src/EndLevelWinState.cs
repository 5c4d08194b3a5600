/*
 * Shows the win screen after a mission and, on entry, settles that mission's rewards. The
 * constructor builds the fixed text meshes and one highlighted button under the state root. Enter
 * reads the finished level and the in-game state, adds credits and score to the owner, records
 * captured enemies and calls OnLevelFinished before filling in the texts. It stores the level id,
 * which is later used to decide whether new home places are created. Leaving through either button
 * creates any due home places first and then goes to ConnectMenuState; otherwise it goes to the
 * main menu or the Earth map.
 */
using System;
using UnityEngine;
using JalbeVio;
using CalsaRa;

public sealed class EndLevelWinState : EndLevelState {
    private const int c_ScorePerfectMap = 100;

    private const float c_RetryLevelMsgPosY = 240f;
    private const float c_ScorePosY = 305f;
    private const float c_ScoreOffset = 25f;

    private readonly MenuElement<VisualMenuElementText> m_NextMissionButton;
    private readonly tk2dTextMesh m_LevelCompleteTextMesh;
    
    private readonly tk2dTextMesh m_ScoreLabelTextMesh;       
    private readonly tk2dTextMesh m_ScoreValueTextMesh;       
    
    private short m_FinishedLevelId;

    // static---------------------------------------------------
    private static readonly Vector3 c_WinPos = new Vector3(512, 630, 2);
    private static readonly Vector3 c_LevelCompletePos = new Vector3(512, 500, 2);

    /// <summary>
    /// The label is right-anchored at x 487 and the value left-anchored at x 537, so the two
    /// columns meet on either side of x 512 on the same row.
    /// </summary>
    private static readonly Vector3 c_ScoreLabelPos = new Vector3(487f, 305f, 2f);
    private static readonly Vector3 c_ScoreValuePos = new Vector3(537f, 305f, 2f);
    
    /// <summary>
    /// Mirrors the base class's back-to-main-menu position horizontally on a 1024-wide layout: a
    /// back button at x 100 puts this one at x 924.
    /// </summary>
    private static readonly Vector3 c_WorldMapPos = new Vector3(1024 - c_BackToMainMenuPos.x, c_BackToMainMenuPos.y, 2f);    

    public EndLevelWinState() {
        Transform root = Root;

        // Win message
        var winMessage = tk2dExtension.InstantiateTk2dTextMesh("Win Text", root, c_WinPos);
        winMessage.SetupTk2dTextMesh(Localization.GetLocalizedText("Win"), Color.green, 1.8f, TextAnchor.MiddleCenter, c_TextWordWrap);

        // Level complete message
        m_LevelCompleteTextMesh = tk2dExtension.InstantiateTk2dTextMesh("LevelComplete Text", root, c_LevelCompletePos);
        // Inline styling lets the color codes that Enter passes into the mission text change the
        // color in the middle of the line.
        m_LevelCompleteTextMesh.inlineStyling = true;
        // Placeholder text only: Enter replaces it with the formatted mission summary every time
        // the state is entered.
        m_LevelCompleteTextMesh.SetupTk2dTextMesh(Localization.GetLocalizedText("MissionComplete"), Color.white, 1.2f, TextAnchor.MiddleCenter);

        // Score
        m_ScoreLabelTextMesh = tk2dExtension.InstantiateTk2dTextMesh("Score Label", root, c_ScoreLabelPos);
        m_ScoreLabelTextMesh.SetupTk2dTextMesh(Localization.GetLocalizedText("EndLevelScore"), Color.white, 1.2f, TextAnchor.MiddleRight);

        m_ScoreValueTextMesh = tk2dExtension.InstantiateTk2dTextMesh("Score Value", root, c_ScoreValuePos);
        // Left empty here; Enter writes the four score lines.
        m_ScoreValueTextMesh.SetupTk2dTextMesh(string.Empty, Color.white, 1.2f, TextAnchor.MiddleLeft);
        
        // Buttons
        m_NextMissionButton = CreateMenuElement("NextMission", c_WorldMapPos, Color.white, 1.4f, 0f, 400f, OnWorldMapBtnPressed);
        // Makes the next-mission button the highlighted element of this screen.
        SetHighlightButton(m_NextMissionButton);
    }
    
    // IGameState-----------------------------------------------
    
    
    public override void Enter() {
        base.Enter();

        // Get all infos
        Level level = m_Owner.CurrentLevel;
        // Kept in a field because CreateNewHomePlace runs later from a button press, when the
        // current level may no longer be this one.
        m_FinishedLevelId = level.LevelId;        
        int levelIdPlayerFriendly = m_FinishedLevelId + 1;
        
        // Random levels show "Bonus" instead of a number; level id 0 otherwise shows as "1".
        string levelNamePlayerFriendly = m_Owner.UseRandomLevel ? "Bonus" : levelIdPlayerFriendly.ToString();
        
        InGameState gameState = m_Owner.GetState<InGameState>();
        float percentage = gameState.MapInGame.EatenSquaresPercent;
        float levelPercentageDefeat = level.EatenPercentDefeat;
        // Converts eaten fractions into the percent left, for display: an eaten fraction of 0.25
        // gives 75 with the "F" format.
        float playerEatenPercentageLittle = (1f - percentage) * 100f;
        float percentageNeededLittle = (1f - levelPercentageDefeat) * 100f;

        // Credits
        byte creditsEarned = gameState.CreditsEarned;
        // HasFinishedAllLevels is read before OnLevelFinished runs below, so it reflects the state
        // from before this win.
        if (!m_Owner.HasFinishedAllLevels)
            creditsEarned += level.Credits;

        // Create msg
        var eog = Localization.GetLocalizedText("MissionComplete");
        // The localized template takes eight arguments: level name, percent left, percent needed,
        // session time, credits, two color codes and the city name.
        string missionDescr = string.Format(eog,
                                            levelNamePlayerFriendly,
                                            playerEatenPercentageLittle.ToString("F"),
                                            percentageNeededLittle.ToString("F"),
                                            gameState.LastSessionGameTime.ToString("f2"),
                                            creditsEarned.ToString(),
                                            Color.green.ToTk2d(),
                                            Color.white.ToTk2d(),
                                            level.LevelCity.MarkerDatas.CityName);

        // Credits incrementation
        if (creditsEarned > 0)
            m_Owner.PlayerCoins += creditsEarned;

        // Captured enemies
        m_Owner.CapturedEnemies = gameState.EnemiesCaptured;

        // Score
        bool allLevelsFinished = m_Owner.OnLevelFinished();

        // Display ok win
        m_LevelCompleteTextMesh.SetupTk2dTextMesh(missionDescr);

        // Add score from win
        int scoreFromFilledSquares = (int)Matht.LinearInterpolation(percentage, 0f, levelPercentageDefeat, 100, 0);
        // The level's stored score is shown as the previous score and added to the score from this
        // run.
        int previousLevelScore = level.Score;
        int totalLevelScore = previousLevelScore + scoreFromFilledSquares;

        int totalPlayerScore = m_Owner.Score + totalLevelScore;
        m_Owner.Score = totalPlayerScore;

        // Display histo for player
        string msg = string.Format("{0}\n{1}\n{2}\n{3}",
                                   previousLevelScore,
                                   scoreFromFilledSquares,
                                   totalLevelScore,
                                   totalPlayerScore);

        m_ScoreValueTextMesh.SetupTk2dTextMesh(msg);

        // Player satisfaction
        m_Owner.GetState<EarthMapState>().OnWinMission();

        // All levels have been finished ?
        if (!m_Owner.UseRandomLevel) {
            // The end-game popup opens only when OnLevelFinished reports that all levels are done
            // and the level just won is the last one, for example level id 9 with LevelsCount 10.
            if (allLevelsFinished) {
                int totalLevels = m_Owner.LevelsCount;
                if (levelIdPlayerFriendly == totalLevels) {
                    m_Owner.PopupOK.InitializePopup(Constants.SCREEN_MIDDLE, string.Format(Localization.GetLocalizedText("EndGame"), totalLevels.ToString()));
                }
            }
        } else {
            m_Owner.TotalSuccessFriendMission++;
        }
    }

    protected override string EndResult { get { return "Success"; } }

    protected override void OnMainMenuBtnPressed() {
        if (CreateNewHomePlace())
            AskForNewState<ConnectMenuState>();
        else
            base.OnMainMenuBtnPressed();
    }

    /// <summary>
    /// Returns true when it has added home places, and the caller then goes to ConnectMenuState.
    /// </summary>
    private bool CreateNewHomePlace() {
        // New HomePlace allocation ?
        if (!m_Owner.UseRandomLevel) {
            // Integer division gives one extra home place for every five levels: level id 9 gives
            // (9+1)/5 = 2. Above 4, nothing is created.
            int homeplaceNeeded = (m_FinishedLevelId + 1) / 5;
            if (homeplaceNeeded <= 4 && HomePlace.AllHomePlaces.Count <= homeplaceNeeded) {
                // Fills the list up to homeplaceNeeded + 1 entries. With homeplaceNeeded 2 and one
                // existing place, it creates two, numbered "2" and "3", because each name uses the
                // count at that moment plus one.
                int toCreate = homeplaceNeeded - HomePlace.AllHomePlaces.Count + 1;
                for (int i = 0; i < toCreate; ++i) {
                    var homePlace = new HomePlace(string.Format(Localization.GetLocalizedText("HomePlace"), (HomePlace.AllHomePlaces.Count + 1).ToString()));
                    HomePlace.AllHomePlaces.Add(homePlace);
                }

                return true;
            }
        }

        return false;
    }

    private void ButtonAction() {
        if (CreateNewHomePlace()) {
            AskForNewState<ConnectMenuState>();
        } else
            AskForNewState<EarthMapState>(Localization.GetLocalizedText("PleaseWait"), true);
    }

    private void OnWorldMapBtnPressed() {
        // ButtonAction is passed to AskForAdState as its callback rather than being run directly.
        AskForAdState(ButtonAction);
    }
}
