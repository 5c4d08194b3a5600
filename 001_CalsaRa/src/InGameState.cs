/*
 * Runs one game session as a GameState. The constructor builds the long-lived in-game objects
 * once. Enter resets the counters and loads the owner's current level, OnEndFadeOut puts a wagon
 * on each of the two rails, and Update drives the level, energy, layout and map only after both
 * wagons have called OnLaserWagonStarted. Enemies, allies, target seekers, releasables and lasers
 * add and remove themselves through the Prepared/Released and Register methods, and the radius,
 * hit and attack queries scan those lists. LateUpdate rebuilds the southern crosses from the
 * lasers that intersect that frame, and Leave releases whatever is still registered.
 */
using GameAnalyticsSDK;
using System.Collections.Generic;
using UnityEngine;
using CalsaRa.Analytics;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Pause;
using JalbeVio.Sound;
using JalbeVio.Steering;

public sealed class InGameState : GameState {
    /// <summary>
    /// Pairs a laser with an impact point for hit queries; Set lets an existing instance be
    /// refilled instead of allocating a new one.
    /// </summary>
    public class LaserHitInfo {
        public Vector3 Impact;
        public Laser Laser;

        public LaserHitInfo(Laser laser, Vector3 impact) {
            Laser = laser;
            Impact = impact;
        }

        public void Set(Laser laser, Vector3 impact) {
            Laser = laser;
            Impact = impact;
        }
    }

    /// <summary>
    /// Depth slots: each member's numeric value is written directly into a transform's z (Near = 1,
    /// Explosion = 15, GrabCamera = 24, Far = 33), so reordering or inserting members shifts the
    /// depth of everything placed after them.
    /// </summary>
    public enum EZOrder : byte {
        Invalid,
        Near,
        TutorialMask,
        Interface,
        MissileTarget,
        WeaponsGrid,
        FlyingWeapons,
        SouthernCross,
        Wagon,
        Rail,
        LaserGenerator,
        BoostLaser,
        Laser,
        BoostLaserGenerated,
        LaserGenerated,
        Explosion,
        FX,
        EnemiesFlying,
        AIsFlying,
        AIs,
        EnemiesGround,
        AIsGround,
        Vortex,
        Distorsion,
        GrabCamera,
        MapSmoke,
        Buildings,
        AIShadows,
        Crater,
        Brush,
        City,
        AIsUnderground,
        Space,
        Far
    }
    
    private const float c_MinScaleCrater = 1f;
    private const float c_MaxScaleCrater = 2f;

    /// <summary>
    /// Pourcentage du temps de jeu "normal" auquel le temps de jeu du Slow passe en utilisant le mode slow (coefficient entre 0 et 1, 1 étant le temps normal)
    /// </summary>
    private const float c_SlowTimeScaleCoef = 1f;
    /// <summary>Temps de repos de chaque Interest Point</summary>
    private const float c_InterestPointRespiteTime = 0.01f;

    private const byte c_TargetSeekerCount = 15;
    private const byte c_ReleasableCount = 25;
    private const float c_DebugBtnThreshold = 80f;

    /// <summary>Nombre de wagons voulus sur le plateau au départ</summary>
    private const byte c_WantedWagonsCount = 2;
    /// <summary>
    /// Position of the info popup shown before the wagons start, at screen middle with z 3.
    /// </summary>
    private static readonly Vector3 c_PopupInfoPos = new Vector3(Constants.SCREEN_MIDDLE.x, Constants.SCREEN_MIDDLE.y, 3f);
    private static readonly Vector3 c_DebugBtnPos = new Vector3(150f, Constants.SCREEN_MIDDLE.y + 200f, 3f);
    private static readonly Vector3 c_EndOfWaveTextPos = new Vector3(15f, 692f, 3f);
    private const float c_EndOfWaveDisplayTime = 0.5f;
    private const float c_EndOfWaveLetterDuration = .08f;

    private static readonly Vector3 c_MapEatnPercentTextPos = new Vector3(937f, 728f, 3f);

    /// <summary>Offset de base pour l'affichage du texte EnemyCaptured</summary>
    private const float c_EnemyCapturedOffset = 40f;
    private const float c_EnemyCapturedDisplayTime = 0.5f;
    private const float c_EnemyCapturedLetterDuration = .08f;

    /// <summary>Gain de crédit en cas de capture d'un ennemi nouveau</summary>
    private const byte c_NewEnemyCapturedCredits = 2;
    /// <summary>Gain de crédit en cas de capture d'un ennemi rencontré dans une partie précédente</summary>
    private const byte c_KnownEnemyCapturedCredits = 1;
    /// <summary>Gain de crédit en cas de capture d'un ennemi rencontré dans cette partie</summary>
    private const byte c_AlreadyGotEnemyCapturedCredits = 0;

    private const float c_PickUpCannonsScale = 2f;

    private const string c_PopupQuitPrefabPath = "Prefabs/Interface/InGame/PopupQuit";

    /// <summary>
    /// One rail per wanted wagon, indexed by the byte value of Rail.EScreenPos, so only screen
    /// positions whose value is below c_WantedWagonsCount are usable.
    /// </summary>
    private readonly Rail[] m_Rails;
    private readonly MapInGame m_Map;
    /// <summary>Used by players to send movement vortex on the map and by enemies to search target (only map square with a weapon on it)</summary>
    private readonly List<Laser> m_Lasers = new List<Laser>(130);

    private readonly EnergySystem m_EnergySystem;

    private readonly Layout m_Layout;

    private readonly InGameTutorial m_InGameTutorial;

    private readonly PopupQuit m_PopupQuit;

    private Level m_ActiveLevel;

    private readonly List<SouthernCross> m_SouthernCrosses = new List<SouthernCross>(1);
    /// <summary>
    /// Every enemy between OnEnemyPrepared and OnEnemyReleased; all radius queries scan this list.
    /// </summary>
    private readonly List<Enemy> m_ActiveEnemies;
    private readonly List<Ally> m_ActiveAllies = new List<Ally>(27);

    private readonly List<ITargetSeeker> m_ActiveTargetSeekers = new List<ITargetSeeker>(15);
    /// <summary>
    /// Allies enemies may target; IsFree and RespiteTime on each entry are reset on registration
    /// and counted down in CheckAttackableAlliesRespite.
    /// </summary>
    private readonly List<IAttackableAlly> m_AttackableAllies = new List<IAttackableAlly>(27);
    /// <summary>
    /// Extra objects that Leave must release when the session ends.
    /// </summary>
    private readonly List<IReleasable> m_ActiveReleasable = new List<IReleasable>(25);

    /// <summary>
    /// Counts calls to OnLaserWagonStarted since OnEndFadeOut; Started is true only once it equals
    /// c_WantedWagonsCount.
    /// </summary>
    private byte m_StartedWagonsCount;

    private readonly tk2dStaticSpriteBatcher m_DeathZone;

    /// <summary>
    /// Cheat screen button shown on the pause screen in debug builds.
    /// </summary>
    private readonly MenuElement<VisualMenuElementText> m_DebugModeBtn;

    private readonly TextMeshAnimator m_EndOfWaveText;

    private readonly tk2dTextMesh m_EnemyCapturedTextMesh;
    private readonly TextMeshAnimator m_EnemyCapturedAnimator;

    /// <summary>
    /// Seconds of unpaused play accumulated by Update while the level is running, read back through
    /// LastSessionGameTime.
    /// </summary>
    private float m_GameTime;
    private byte m_NuclearCellUsed;
    /// <summary>
    /// How many times each equipment was used this session, filled by OnUsedEquipment.
    /// </summary>
    private readonly Dictionary<Equipment, byte> m_EquipmentUsed = new Dictionary<Equipment, byte>(19);

    private byte m_CreditsEarned;
    /// <summary>
    /// Bit n set means enemy sprite type n has been captured at least once; seeded from the owner's
    /// CapturedEnemies in Enter.
    /// </summary>
    private byte m_EnemiesCapturedMask;
    /// <summary>
    /// Bit n set means sprite type n was already captured during this level, so further captures of
    /// it earn nothing.
    /// </summary>
    private byte m_EnemiesCapturedInLevelMask;

    /// <summary>
    /// Component added to the in-game root so coroutines can run from this non-MonoBehaviour state;
    /// Leave stops them all.
    /// </summary>
    private readonly MonoBehaviour m_CoroutineBehaviour;

    /// <summary>
    /// Percentage points below the defeat threshold at which the eaten-map text turns to the
    /// warning colour.
    /// </summary>
    private const int c_MapEatenWarningThreshold = 5;
    private readonly tk2dTextMesh m_MapEatenPercentText;

    /// <summary>
    /// Sum of PowerFactor over the active enemies, raised in OnEnemyPrepared and lowered in
    /// OnEnemyReleased.
    /// </summary>
    private short m_CurrentGamePowerFactor;
    
    /// <summary>
    /// Damages of the level 1 and level 3 nuclear missile, used as the bounds when ExplosionAt
    /// derives an explosion scale.
    /// </summary>
    private readonly short m_NuclearMinDamages;
    private readonly short m_NuclearMaxDamages;

    /// <summary>
    /// Built once and reused for every session: it sizes the enemy list and FX capacity to the
    /// manager's EnemyMax, creates the rails, texts and buttons, and caches the nuclear damage
    /// bounds.
    /// </summary>
    public InGameState() {
        GameManager gameManager = MonoBehaviourPersistantSingleton<GameManager>.Instance;
        Transform igTransform = Root;

        int enemyCount = gameManager.EnemyMax;
        gameManager.FXFact.GetFactoryOfType<AnimatedSprite>()
                   .ModifyCapacity(enemyCount);
        m_ActiveEnemies = new List<Enemy>(enemyCount);
        // The enemy z interval depends on how many enemies can exist at once, so it is set from
        // the same EnemyMax.
        Enemy.SetZInterval(enemyCount);

        GameObject popupInfo = AssetManager.Instance.InstantiatePrefab(c_PopupQuitPrefabPath, igTransform);
        // m_PopupQuit stays null if the instantiated prefab is not valid.
        if (popupInfo.IsValid(c_PopupQuitPrefabPath))
            m_PopupQuit = popupInfo.GetComponent<PopupQuit>();

        m_Map = new MapInGame(this);
        m_EnergySystem = new EnergySystem(igTransform);

        m_Layout = new Layout(igTransform, this);
        m_InGameTutorial = new InGameTutorial(this);

        // Shared rail setup must run before the individual Rail instances are created below.
        Rail.InitializeRails(igTransform);
        m_Rails = new Rail[c_WantedWagonsCount];
        for (int i = 0; i < c_WantedWagonsCount; i++)
            m_Rails[i] = new Rail((Rail.EScreenPos)((byte)i));

        EquipmentBehaviour.SetRoot(CreateRoot(igTransform, "EquipmentsRoot"));
        Crater.SetRoot(CreateRoot(igTransform, "CratersRoot"));

        // The death zone is only created when the configured death zone size is above 0.001;
        // otherwise m_DeathZone stays null and ActivateDeathZone does nothing.
        if (Constants.SCREEN_TK2D_DEATH_ZONE > 0.001f) {
            GameObject deathZone = AssetManager.Instance.InstantiateResource<GameObject>("Prefabs/Decor/DeathZone");
            deathZone.transform.parent = CreateRoot(igTransform, "DeathZones");
            deathZone.transform.position = new Vector3(0f, 0f, (float) EZOrder.Near);
            m_DeathZone = deathZone.GetComponent<tk2dStaticSpriteBatcher>();
        }

        m_CoroutineBehaviour = igTransform.gameObject.AddComponent<XKBehaviour>();

        //EndWave
        tk2dTextMesh tmText = tk2dExtension.InstantiateTk2dTextMesh("EndOfWave Text", igTransform, c_EndOfWaveTextPos);
        tk2dExtension.SetupTk2dTextMesh(tmText, string.Empty, Color.green, 0.75f, TextAnchor.MiddleLeft);
        // The end-of-wave text is animated letter by letter (0.08 s each) and held for 0.5 s when
        // OnWaveEnded plays it.
        m_EndOfWaveText = TextMeshAnimator.AddComponent(tmText.gameObject, Localization.GetLocalizedText("EndOfWave"),
            TextMeshAnimator.EAppearsStyle.FromLeftToRight, TextMeshAnimator.EDisappearsStyle.FromRightToLeft, c_EndOfWaveLetterDuration, c_EndOfWaveDisplayTime, false);

        //EnemyCaptured
        m_EnemyCapturedTextMesh = tk2dExtension.InstantiateTk2dTextMesh("EnemyCaptured Text", igTransform, Constants.SCREEN_MIDDLE);
        tk2dExtension.SetupTk2dTextMesh(m_EnemyCapturedTextMesh, string.Empty, Color.green, 1f, TextAnchor.MiddleLeft);
        // The text set here is overwritten in OnEnemyCaptured before each play.
        m_EnemyCapturedAnimator = TextMeshAnimator.AddComponent(m_EnemyCapturedTextMesh.gameObject, "Enemy Captured",
            TextMeshAnimator.EAppearsStyle.FromLeftToRight, TextMeshAnimator.EDisappearsStyle.FromRightToLeft, c_EnemyCapturedLetterDuration, c_EnemyCapturedDisplayTime, false);

        //EatenMap
        m_MapEatenPercentText = tk2dExtension.InstantiateTk2dTextMesh("MapEaten", igTransform, c_MapEatnPercentTextPos);
        tk2dExtension.SetupTk2dTextMesh(m_MapEatenPercentText, "00", Layout.c_NormalColor, 1f, TextAnchor.MiddleCenter);

        tmText = tk2dExtension.InstantiateTk2dTextMesh("Debug Mode", igTransform, c_DebugBtnPos);
        tk2dExtension.SetupTk2dTextMesh(tmText, "Cheat Screen");

        m_DebugModeBtn = new MenuElement<VisualMenuElementText>(OnDebugModeBtnPressed, new VisualMenuElementText(tmText), c_DebugBtnThreshold);
        // Hidden until TriggerPause shows it on a debug build.
        m_DebugModeBtn.Activate(false);

        UpgradeSystem us = gameManager.Upgrades;
        m_NuclearMinDamages = us.GetWeaponData(Weapon.EWeaponType.NuclearMissile, 1).Damages;
        m_NuclearMaxDamages = us.GetWeaponData(Weapon.EWeaponType.NuclearMissile, 3).Damages;
    }

    #region [[ Getter ]]
    public MapInGame MapInGame {
        get { return m_Map; }
    }

    public Level ActiveLevel {
        get { return m_ActiveLevel; }
    }

    public EnergySystem Energy {
        get { return m_EnergySystem; }
    }

    public MonoBehaviour CoroutineBehaviour {
        get { return m_CoroutineBehaviour; }
    }

    /// <summary>
    /// Returns the first wagon on the rail for screenPos, or null with a logged error when the
    /// position is out of range or the rail holds no wagon.
    /// </summary>
    public Wagon GetWagonAt(Rail.EScreenPos screenPos) {
        if ((byte)screenPos >= c_WantedWagonsCount) {
            XKLog.Log("Error", string.Format("InGameState :: GetCurrentPosOfWagon -> Unmanaged screenPos: {0}", screenPos.ToString()));
            return null;
        }

        Wagon wagon = m_Rails[(byte)screenPos].GetWagon(0);
        if (wagon == null) {
            XKLog.Log("Error", string.Format("InGameState :: GetCurrentPosOfWagon -> No wagon found at {0}", screenPos.ToString()));
            return null;
        }
        return wagon;
    }

    /// <summary>
    /// The caller must make sure a wagon exists at screenPos, because the result of GetWagonAt is
    /// dereferenced without a check.
    /// </summary>
    public Vector3 GetCurrentPosOfWagon(Rail.EScreenPos screenPos) {
        return GetWagonAt(screenPos).transform.position;
    }

    public Layout Layout {
        get { return m_Layout; }
    }

    /// <summary>
    /// Among enemies whose squared XY distance to pos is strictly under sqrRadius, returns the one
    /// with the most HealthPoints; on a tie the earlier enemy in the list is kept, and null is
    /// returned when none is in range.
    /// </summary>
    public Enemy GetMostInteressantEnemy(Vector3 pos, float sqrRadius) {
        
        Enemy result = null;
        for (int i = 0; i < m_ActiveEnemies.Count; i++) {
            Enemy tempEnemy = m_ActiveEnemies[i];

            if (!(Matht.SquareDistXY(tempEnemy.transform.position, pos) < sqrRadius))
                continue;
            if (result == null || tempEnemy.HealthPoints > result.HealthPoints) {
                result = tempEnemy;
            }

        }

        return result;
    }

    public Transform GrapnelFluxesRoot {
        get { return null; }
    }

    public float LastSessionGameTime {
        get { return m_GameTime; }
    }

    /// <summary>
    /// True once both wagons have started; Update and the pre-start popup in TriggerPause depend on
    /// it.
    /// </summary>
    public bool Started {
        get { return m_StartedWagonsCount == c_WantedWagonsCount; }
    }

    public byte NuclearCellUsed {
        get { return m_NuclearCellUsed; }
    }

    public Dictionary<Equipment, byte> EquipmentUsed {
        get { return m_EquipmentUsed; }
    }

    public byte CreditsEarned {
        get { return m_CreditsEarned; }
    }

    /// <summary>
    /// Returns the whole capture bit mask, not a count.
    /// </summary>
    public byte EnemiesCaptured {
        get { return m_EnemiesCapturedMask; }
    }
    #endregion

    #region [[ GameState ]]
    public override void Initialize() {
        base.Initialize();

        //Prendre des photos
        Transform cameraTransform = m_Owner.GetCamera(GameManager.ECamera.Grab)
                                           .transform;
        Vector3 camPos = cameraTransform.position;
        camPos.z = (float) EZOrder.GrabCamera;
        cameraTransform.position = camPos;
    }

    /// <summary>Appelé au moment où l'on quitte le MENU pour commencer une partie. Typiquement appelé durant le DezoomTransition, initialisation du jeu.</summary>
    public override void Enter() {
        base.Enter();

        //Gestion du Highlight
        Highlighter h = m_Owner.GetHighlighter();
        // Default and maximum highlight both take the alpha of the interface highlight colour.
        h.DefaultHighlight = h.MaxHighlight = Constants.INTERFACE_GLOW_COLOR_HIGHLIGHT.a;

        //Réinitialisation des variables pour une nouvelle partie
        m_CurrentGamePowerFactor = 0;
        m_GameTime = 0f;
        m_NuclearCellUsed = 0;
        m_CreditsEarned = 0;
        // Starts from the captures of earlier games so that OnEnemyCaptured can tell new types
        // from known ones.
        m_EnemiesCapturedMask = m_Owner.CapturedEnemies;
        m_EnemiesCapturedInLevelMask = 0;
        m_EquipmentUsed.Clear();

        //Préparation du niveau jouable.
        m_ActiveLevel = m_Owner.CurrentLevel;
        // The level is prepared and loaded before the map, which is handed the loaded level.
        m_ActiveLevel.PrepareLevel();
        m_ActiveLevel.LoadLevel();

        //Préparation des structures élémentaires du jeu.
        m_Map.OnEnterInGame(m_ActiveLevel, m_Owner.HasChangeCity);

        m_Layout.Initialize();
        m_EnergySystem.LoadEnergyDatas();

        //Set the right colour on the initial eaten map text
        tk2dExtension.SetupTk2dTextMesh(m_MapEatenPercentText, "00", Layout.c_NormalColor);

        //Initialiser les rails
        DisplayRails(Rail.EScreenPos.Bottom, Rail.EScreenPos.Right);

        m_Owner.HasChangeCity = false;

        AdsManager.PrepareAds();

        // Analytics ==========================

        CalsaRaAnalytics.NewProgressionEvent( GAProgressionStatus.Start, m_Owner.CurrentLevel.LevelId.ToString() );
    }

    /// <summary>
    /// Entering completes only when the map is ready, ads have finished loading and the base state
    /// agrees.
    /// </summary>
    public override bool EnterFinished() {
        return m_Map.IsReady && AdsManager.EndLoading && base.EnterFinished();
    }

    public override void OnEndFadeOut() {
        base.OnEndFadeOut();

        //Display wagon Layout datas (nuke battery and energy bar)
        m_Layout.OnEndLoading();

        //Add two wagons on two rails
        m_StartedWagonsCount = 0;
        Rail.EScreenPos[] screens = new Rail.EScreenPos[2];
        screens[0] = Rail.EScreenPos.Bottom;
        screens[1] = Rail.EScreenPos.Right;
        AddWagonsToRails(m_Owner, screens);

        m_Owner.PopupI.InitializePopup(c_PopupInfoPos, Localization.GetLocalizedText("MoveCanons"), null, false);
    }

    /// <summary>
    /// Does nothing until both wagons have started. While the level runs, it updates level, energy,
    /// layout and map in that order, then asks for the fail state if the map is destroyed beyond
    /// the level's EatenPercentDefeat; a finished level goes to the win state instead.
    /// </summary>
    public override void Update() {
        base.Update();

        if (!Started)
            return;

        if (!m_ActiveLevel.IsFinished()) {
            m_ActiveLevel.Update();
            m_EnergySystem.Update();
            m_Layout.Update();
            m_Map.Update();

            if (m_Map.IsDestroyed(m_ActiveLevel.EatenPercentDefeat)) {
                AskForNewState<EndLevelFailState>();
                return;
            }

            // Only counted on frames where the level keeps running, so the frame that ends the
            // game is not added.
            m_GameTime += Time.deltaTime;
        } else {
            OnLevelFinished();
            return;
        }
    }

    /// <summary>
    /// Escape first dismisses a displayed tutorial, then the in-game tutorial if active, and only
    /// otherwise toggles pause.
    /// </summary>
    public override void OnEscape() {
        TutorialManager tm = Singleton<TutorialManager>.Instance;
        if (tm.TutoDisplayed) {
            tm.OnTapped();
        } else if (m_InGameTutorial.Activated)
            m_InGameTutorial.OnTapped();
        else
            TriggerPause();
    }

    public override void LateUpdate() {
        base.LateUpdate();

        // Runs after every Update of the frame so that crosses and respite use the lasers and
        // allies as they stand at the end of the frame.
        UpdateSouthernCrosses();
        CheckAttackableAlliesRespite();
        m_Map.Clean();
    }

    /// <summary>Appelé avant de passer à un autre état. Typiquement avant le ShortZoomTransition.</summary>
    public override void Leave() {
        base.Leave();

        SoundManager sm = Singleton<SoundManager>.Instance;
        sm.StopAllSoundsFromGroup(SoundConfig.ELCAudioGroup.InGameMusic, false, false);
        sm.StopAllSoundsFromGroup(SoundConfig.ELCAudioGroup.EnemyFX, true, true);
        // Stops coroutines and hides the animated texts so no animation keeps playing after the
        // session.
        m_CoroutineBehaviour.StopAllCoroutines();
        m_EndOfWaveText.gameObject.SetActive(false);
        m_EnemyCapturedTextMesh.gameObject.SetActive(false);

        //Désactiver les éléments configurés
        for (int i = 0; i < m_Rails.Length; i++)
            m_Rails[i].Shutdown();

        // Lists are walked backwards so that a release which removes its own entry through
        // OnEnemyReleased, OnAllyReleased or similar callbacks does not skip the next entry.
        for (int i = m_SouthernCrosses.Count - 1; i >= 0; i--)
            m_SouthernCrosses[i].ReleaseSouthernCross();
        // Cleared explicitly because SouthernCross release is not routed back through this state.
        m_SouthernCrosses.Clear();

        for (int i = m_ActiveEnemies.Count - 1; i >= 0; i--)
            m_ActiveEnemies[i].ReleaseEntity();

        for (int i = m_ActiveAllies.Count - 1; i >= 0; i--)
            m_ActiveAllies[i].ReleaseEntity();

        for (int i = m_ActiveReleasable.Count - 1; i >= 0; i--)
            m_ActiveReleasable[i].Release();

        m_EnergySystem.Shutdown();
        m_Map.Shutdown();

        m_Layout.Shutdown();

        m_ActiveLevel.Shutdown();

        m_DebugModeBtn.Activate(false);
        if (m_Owner.PopupI.IsVisible)
            m_Owner.PopupI.Activate(false);
    }

    /// <summary> Called when the game is paused (focus lost, at least API 5.1) </summary>
    public override void OnPause(bool paused) {
        base.OnPause(paused);
        if (paused)
            TriggerPause();
    }

    #endregion

    #region [[ DEBUG ]]
    public override void DrawGizmos() {
        base.DrawGizmos();
        m_Map.DrawGizmos();
    }

    #endregion

    /// <summary>
    /// Closes the inventory before every state change so it is never left open when the session
    /// ends.
    /// </summary>
    protected override void AskForNewState<S>() {
        m_Layout.Inventory.Open(false);
        base.AskForNewState<S>();
    }

    #region [[ Methods ]]
    /// <summary>Permet d'activer les rails correspondant à la liste des EScreenPos</summary>
    /// <param name="railsToDisplay">Liste des EScreenPos que l'on souhaite voir apparaitre</param>
    public void DisplayRails(params Rail.EScreenPos[] railsToDisplay) {
        if (railsToDisplay == null || railsToDisplay.Length == 0)
            return;

        for (int i = 0; i < m_Rails.Length; i++) {
            bool activate = false;
            for (int j = 0; j < railsToDisplay.Length; j++) {
                if ((byte)railsToDisplay[j] == i) {
                    activate = true;
                    break;
                }
            }

            m_Rails[i].ActivateRail(activate);
        }
    }

    /// <summary>
    /// Takes a wagon from the manager's wagon factory for each listed position. A position whose
    /// rail is not active only logs an error, and an empty factory silently adds nothing; each
    /// position must have a byte value below the rail count.
    /// </summary>
    public void AddWagonsToRails(GameManager gameManager, params Rail.EScreenPos[] rails) {
        for (int i = 0; i < rails.Length; i++) {
            Rail.EScreenPos ePos = rails[i];
            Rail r = m_Rails[(byte)ePos];
            if (r.IsActive()) {
                Wagon w = gameManager.WagonFact.GetElement();
                if (w != null)
                    r.AddWagonToRail(w, false);
            } else
                XKLog.Log("Error", string.Format("InGameState :: AddWagonsToRails -> Cannot add a wagon to {0} since this rail is not activated", ePos.ToString()));
        }
    }

    /// <summary>Appelé au moment d'un lancement de laser.</summary>
    public void OnLaserUsed(Laser laser) {
        // A laser may be registered only once; a second call logs a warning and leaves the list
        // unchanged.
        if (!IsLaserUsed(laser))
            m_Lasers.Add(laser);
        else
            XKLog.Log("Warning", string.Format("InGameState :: OnLaserUsed -> Attempt to use a laser twice: {0}", laser.GetType()));
    }

    public void OnLaserUnused(Laser laser) {
        if (!m_Lasers.Remove(laser))
            XKLog.Log("Warning", string.Format("InGameState :: OnLaserUnused -> Attempt to unuse a laser that is not used: {0}", laser.GetType()));
    }

    public bool IsLaserUsed(Laser laser) {
        return m_Lasers.Contains(laser);
    }

    /// <summary>
    /// Registers a new enemy, marks its sprite type as known to the owner, and adds its PowerFactor
    /// to the session total. A duplicate only logs an error, so the power factor is never counted
    /// twice.
    /// </summary>
    public void OnEnemyPrepared(Enemy enemy) {
        if (!m_ActiveEnemies.Contains(enemy)) {
            m_ActiveEnemies.Add(enemy);

            //Prevent player's capture.
            AI.ESpriteType ai = enemy.SpriteType;
            if (!m_Owner.IsEnemyKnown(ai))
                m_Owner.SetEnemyKnown(ai, true);
            
            m_CurrentGamePowerFactor += enemy.PowerFactor;
            
        } else
            XKLog.Log("Error", string.Format("InGameState :: OnEnemyPrepared -> an enemy is already registered in InGame: {0}", enemy.name));
    }

    /// <summary>
    /// The current sequence is declared finished only when three things hold: all its enemies have
    /// spawned, the remaining power factor no longer passes the level's threshold check, and no
    /// enemy is left alive. Unknown enemies change nothing.
    /// </summary>
    public void OnEnemyReleased(Enemy enemy) {
        if ( m_ActiveEnemies.Remove( enemy ) ) {
            m_CurrentGamePowerFactor -= enemy.PowerFactor;
            if ( m_ActiveLevel.AreEnemiesOfSequenceSpawned() && !m_ActiveLevel.CheckPowerFactorThreshold( m_CurrentGamePowerFactor ) && m_ActiveEnemies.Count == 0 ) {
                m_ActiveLevel.OnSequenceFinished();
            }
            
        }
    }

    public void OnAllyPrepared(Ally ally) {
        if (!m_ActiveAllies.Contains(ally)) {
            m_ActiveAllies.Add(ally);
            // Every prepared ally also becomes a possible attack target for enemies.
            RegisterAttackableAlly(ally);
        } else
            XKLog.Log("Error", string.Format("InGameState :: OnAllyPrepared -> an ally is already registered in InGame: {0}", ally.name));
    }

    public void OnAllyReleased(Ally ally) {
        if (m_ActiveAllies.Remove(ally))
            UnregisterAttackableAlly(ally);

    }

    public void RegisterTargetSeeker(ITargetSeeker targetSeeker) {
        if (m_ActiveTargetSeekers.Contains(targetSeeker)) {
            XKLog.Log("Error", "InGameState :: RegisterTargetSeeker -> Attempt to register a target seeker twice");
            return;
        }

        m_ActiveTargetSeekers.Add(targetSeeker);
    }

    public void UnregisterTargetSeeker(ITargetSeeker targetSeeker) {
        if (!m_ActiveTargetSeekers.Remove(targetSeeker))
            XKLog.Log("Error", "InGameState :: UnregisterTargetSeeker -> Attempt to unregister an unknown target seeker");
    }

    public void RegisterAttackableAlly(IAttackableAlly attackableAlly) {
        if (m_AttackableAllies.Contains(attackableAlly)) {
            XKLog.Log("Error", "InGameState :: RegisterInterestPoint -> Attempt to register an attackable ally twice");
            return;
        }

        // A newly registered ally starts free, with respite -1, which means no countdown is
        // running.
        attackableAlly.IsFree = true;
        attackableAlly.RespiteTime = -1f;
        m_AttackableAllies.Add(attackableAlly);
    }

    public void UnregisterAttackableAlly(IAttackableAlly attackableAlly) {
        if (!m_AttackableAllies.Remove(attackableAlly))
            XKLog.Log("Error", "InGameState :: UnregisterInterestPoint -> Attempt to unregister an unknown attackable ally");
    }

    public void OnReleasablePrepared(IReleasable releasable) {
        if (!m_ActiveReleasable.Contains(releasable))
            m_ActiveReleasable.Add(releasable);
        else
            XKLog.Log("Error", "InGameState :: OnReleasablePrepared -> a releasable is already registered in InGame");
    }

    public void OnReleasableReleased(IReleasable releasable) {
        // Removing an unknown releasable is silently ignored, unlike the other unregister methods.
        m_ActiveReleasable.Remove(releasable);
    }

    /// <summary>
    /// Each wagon calls this once it starts. On the second call the interface, energy and music
    /// switch to play and the level is initialized, which makes Started true for Update.
    /// </summary>
    public void OnLaserWagonStarted() {
        // Uses a pre-increment, so with 2 wanted wagons the block runs on the second call only; a
        // third call would pass 2 and not run it again.
        if (++m_StartedWagonsCount == c_WantedWagonsCount) {
            m_Layout.OnWagonsStarted();
            m_EnergySystem.OnWagonsStarted();
            m_Owner.PopupI.Activate( false );

            Singleton<SoundManager>.Instance.StopAllSoundsFromGroup(JalbeVio.Sound.Const.EAudioGroup.UI, true, true);
            m_Owner.SoundConfig.PlayMusic(SoundConfig.EAmbient.InGame);

            m_ActiveLevel.Initialize();
        }
    }

    /// <summary>Called when the inventory is opened or closed to adapt the interface accordingly</summary>
    /// <param name="b">true if the inventory is open</param>
    public void OnInventoryOpened(bool b) {
        for (int i = 0; i < m_Rails.Length; i++)
            m_Rails[i].GetWagon(0)
                      .OnInventoryOpened(b);

        m_Layout.OnInventoryOpened(b);
        m_EnergySystem.OnInventoryOpened(b);

        //Slow time while the inventory is open
        Time.timeScale = b ? c_SlowTimeScaleCoef : 1f;

        //Show tutorial
        if (b)
            m_InGameTutorial.Initialize();
        else
            m_InGameTutorial.Shutdown();
    }

    /// <summary>
    /// Counts uses per equipment, starting at 1 for the first use.
    /// </summary>
    public void OnUsedEquipment(Equipment equipment) {
        if (!m_EquipmentUsed.ContainsKey(equipment))
            m_EquipmentUsed.Add(equipment, 1);
        else
            m_EquipmentUsed[equipment]++;

        m_Layout.OnUsedEquipment(equipment);
    }

    public void OnEnergyMax() {
        m_Layout.OnEnergyMax();
    }

    public void OnStopEnergyWarning() {
        m_Layout.OnStopEnergyWarning();
    }

    public void OnEnergyLow() {
        m_Layout.OnEnergyLow();
    }

    public void OnUseNuclearBattery() {
        m_Layout.OnUseNuclearBattery();
        m_NuclearCellUsed++;
    }

    public void OnGiveImpulsion() {
        m_Layout.OnGiveImpulsion();
    }

    public void OnAchieveBoost() {
        m_Layout.OnAchieveBoost();
    }

    public void OnWaveEnded() {
        // The text is only played while its parent is active in the hierarchy.
        if (m_EndOfWaveText.transform.parent.gameObject.activeInHierarchy)
            m_EndOfWaveText.Play();
    }

    public void OnSlotOpen<T>(Slot<T> slot, bool b) where T : Equipment {
        m_Layout.OnSlotOpen(slot, b);
    }

    public void OnSlotSelected<T>(Slot<T> slot) where T : Equipment {
        m_Layout.OnSlotSelected(slot);
    }

    /// <summary>Callback of a successful enemy capture</summary>
    /// <param name="enemyType">Subtype of the enemy. Count if said enemy is BOSS.</param>
    public void OnEnemyCaptured(AI.ESpriteType enemyType) {
        byte credits = c_AlreadyGotEnemyCapturedCredits;

        if (enemyType != AI.ESpriteType.Count) {
            int enemyInt = (int) enemyType;
            if ((m_EnemiesCapturedInLevelMask & 1 << enemyInt) == 0) {
                // Bits are cast back to byte, so only types 0 to 7 can be recorded in these masks.
                m_EnemiesCapturedInLevelMask |= (byte)(1 << enemyInt);

                if ((m_EnemiesCapturedMask & 1 << enemyInt) == 0) {
                    credits += c_NewEnemyCapturedCredits;
                    m_EnemiesCapturedMask |= (byte)(1 << enemyInt);
                } else
                    credits += c_KnownEnemyCapturedCredits;
            }
        }

        //Set the text notification shown for the capture
        if (credits > 0) {
            m_CreditsEarned += credits;
            m_EnemyCapturedAnimator.Text = string.Format(Localization.GetLocalizedText("EnemyCapturedCredits"), credits.ToString());
        } else
            m_EnemyCapturedAnimator.Text = Localization.GetLocalizedText("EnemyCaptured");
    }

    /// <summary>Displays an enemy capture feedback at the given position</summary>
    public void ShowEnemyCapturedFeedback(Vector3 pos) {
        if (m_EnemyCapturedTextMesh.transform.parent.gameObject.activeInHierarchy) {
            if (pos.x > Constants.SCREEN_MIDDLE.x) {
                if (pos.y > Constants.SCREEN_MIDDLE.y) {
                    pos.x -= c_EnemyCapturedOffset;
                    pos.y -= c_EnemyCapturedOffset;
                    m_EnemyCapturedTextMesh.transform.position = pos;
                    m_EnemyCapturedTextMesh.anchor = TextAnchor.UpperRight;
                } else {
                    pos.x -= c_EnemyCapturedOffset;
                    pos.y += c_EnemyCapturedOffset;
                    m_EnemyCapturedTextMesh.transform.position = pos;
                    m_EnemyCapturedTextMesh.anchor = TextAnchor.LowerRight;
                }

            } else if (pos.y > Constants.SCREEN_MIDDLE.y) {
                pos.x += c_EnemyCapturedOffset;
                pos.y -= c_EnemyCapturedOffset;
                m_EnemyCapturedTextMesh.transform.position = pos;
                m_EnemyCapturedTextMesh.anchor = TextAnchor.UpperLeft;
            } else {
                pos.x += c_EnemyCapturedOffset;
                pos.y += c_EnemyCapturedOffset;
                m_EnemyCapturedTextMesh.transform.position = pos;
                m_EnemyCapturedTextMesh.anchor = TextAnchor.LowerLeft;
            }

            m_EnemyCapturedAnimator.Play();
        }
    }
    #endregion

    // CU

    #region [[ Use Case: OnLevelFinished ]]
    public void OnLevelFinished() {
        AskForNewState<EndLevelWinState>();
    }

    #endregion

    #region [[ Map related methods ]]
    /// <summary>
    /// Shows the eaten share as a two-digit whole percentage and switches to the warning colour
    /// within 5 points of the defeat threshold. For example, with 0.47 eaten and a defeat threshold
    /// of 0.5, 47 is above 50 - 5 = 45, so "47" is shown in the warning colour; 0.03 is shown as
    /// "03".
    /// </summary>
    public void UpdateMapEatenText(float mapEatenPercent) {
        int eatenPercentInt = (int)(mapEatenPercent * 100f);
        int maxEatenPercentInt = (int)(m_ActiveLevel.EatenPercentDefeat * 100f);
        Color tmColor = Layout.c_NormalColor;
        if (eatenPercentInt > maxEatenPercentInt - c_MapEatenWarningThreshold)
            tmColor = Layout.c_WarningColor;

        tk2dExtension.SetupTk2dTextMesh(m_MapEatenPercentText, eatenPercentInt.ToString("D2"), tmColor);
        m_Layout.UpdateWarningEatenMapColor(tmColor);
    }
    #endregion

    #region [[ Laser related methods ]]
    /// <summary>
    /// Fills lasers with every registered laser crossing the hitable, then crosses with the
    /// existing southern crosses formed by pairs of those lasers; either output is null when
    /// nothing is hit.
    /// </summary>
    public void CheckIsHit(IHitable hitable, out LaserHitInfo[] lasers, out SouthernCross[] crosses) {
        CheckLaserHit(hitable, out lasers);
        CheckSouthernCrossHit(lasers, out crosses);
    }
    #endregion

    #region [[ TargetSeeker related methods ]]
    /// <summary>
    /// Sums OnTouchEnemy from every target seeker whose threshold circle contains the hitable's
    /// center. Only Enemy hitables are tested, and the result is 0 when none match.
    /// </summary>
    public float CheckTargetSeekerHit(IHitable hitable) {
        float res = 0f;
        int count = m_ActiveTargetSeekers.Count;
        if (count == 0)
            return res;

        if (!(hitable is Enemy))
            return res;

        Vector3 enemyPos = hitable.HitableCenter;
        for (int i = count - 1; i >= 0; i--) {
            ITargetSeeker targetSeeker = m_ActiveTargetSeekers[i];

            if (Matht.SquareDistXY(targetSeeker.Position, enemyPos) <= targetSeeker.SqrThreshold)
                res += targetSeeker.OnTouchEnemy();
            
        }

        return res;
    }
    #endregion

    #region equipments

    /// <summary>
    /// Plays a self-releasing destruction explosion at t and copies t's rotation when the factory
    /// had one available.
    /// </summary>
    public void ExplosionDestructionAt(Transform t, float scale, string clipName) {
        ExplosionDestruction exp = ExplosionInternalAt<ExplosionDestruction>(t.position, scale, clipName, true);
        if (exp != null)
            exp.transform.rotation = t.rotation;
    }

    /// <summary>Lance une explosion à la position d'impact.</summary>
    public void ExplosionAt(Vector3 pos, float radius, float damages, Explosion.EType explosion, float damagesMapCoef) {
        float scale = Matht.LinearInterpolation(damages, m_NuclearMinDamages, m_NuclearMaxDamages, 1f, 2f);
        switch (explosion)
        {
            case Explosion.EType.Nuclear: ExplosionInternalAt<ExplosionNuclear>(pos, 1f, string.Empty, false); break;
            case Explosion.EType.AirStrike: this.ExplosionInternalAt<ExplosionDestruction>(pos, 1f, "ExplosionAirPlane", true); break;
            default: ExplosionInternalAt<ExplosionDestruction>(pos, scale, "SmallFire", true); break;
        }

        RadiusDamages(pos, radius, damages);

        //Si on a des dommages à faire à la map.
        if (damagesMapCoef > 0f || explosion == Explosion.EType.AirStrike) {
            Vector3 convertOut;
            // pos is replaced by the converted position only when the map accepts it; otherwise
            // the raw position is tested.
            if (m_Map.Convert(pos, out convertOut))
                pos = convertOut;

            // A crater is only made on squares that are in the Teleported or Destroyed state, as
            // checked by the map.
            if (m_Map.Is(pos, Map.EGridSquareState.Teleported, Map.EGridSquareState.Destroyed)) {
                CraterAt(pos, scale * damagesMapCoef, damagesMapCoef);
            }
        }
    }

    public void ExplosionCocoonAt(Transform t, float scale) {
        ExplosionCocoon exp = ExplosionInternalAt<ExplosionCocoon>(t.position, scale, "Cocoon", true);
        if (exp != null)
            exp.transform.rotation = t.rotation;
    }

    /// <summary>Créé un cratère visuel là où le missile a tapé en dernier, et raye la map si nécessaire.</summary>
    /// <param name="pos">Position du cratère</param>
    /// <param name="scale">Taille du cratère</param>
    /// <param name="damagesMapCoef">Coefficent multiplicateur de dommages de la map</param>
    public void CraterAt(Vector3 pos, float scale, float damagesMapCoef) {
        // A crater is only shown if the pool has one; map damage is applied regardless.
        Crater crater = Crater.RetrieveInstance();
        if (crater != null) {
            crater.InitializeCrater(pos, scale);
        }

        // Eaten health is the level's per-square base health scaled by damagesMapCoef;
        // coefficients at or under 0.001 skip eating.
        if (damagesMapCoef > 0.001f)
            m_Map.Eat(pos, m_ActiveLevel.HealthBasePerSquare * damagesMapCoef);
    }

    /// <summary>
    /// Marks the map area as Attracted, then makes every movable enemy avoid pos as an obstacle of
    /// the given squared radius, wherever that enemy is.
    /// </summary>
    public void RadiusRepulsive(Vector3 pos, float sqrRadius, float duration) {
        m_Map.SetState(pos, sqrRadius, Map.EGridSquareState.Attracted, true);
        if (m_ActiveEnemies.Count == 0)
            return;

        for (int i = m_ActiveEnemies.Count - 1; i >= 0; i--) {
            if (!m_ActiveEnemies[i].CanMove)
                continue;

            SteerForObstacleAvoidanceLight avoid = m_ActiveEnemies[i].SteerObstacleLight;
            avoid.Active = true;
            avoid.Obstacle = pos;
            avoid.SqrRadiusObstacle = sqrRadius;
        }
    }

    /// <summary>
    /// Marks the area Attracted and poisons movable enemies touching the impact circle. All of them
    /// get the same random XY target from SearchTargetNotToxic, computed once, but keep their own
    /// FinalPosZ.
    /// </summary>
    public void RadiusRepulsiveAtImpact(Vector3 pos, float radius) {
        m_Map.SetState(pos, radius * radius, Map.EGridSquareState.Attracted, true);

        Vector3 targetAttack = SearchTargetNotToxic(pos);

        for (int i = m_ActiveEnemies.Count - 1; i >= 0; i--) {
            Enemy enemy = m_ActiveEnemies[i];
            if (!enemy.CanMove)
                continue;

            Vector3 targetPoisoned = new Vector3(targetAttack.x, targetAttack.y, enemy.FinalPosZ);

            // The test radius is the impact radius plus the enemy's hit radius, squared so it can
            // be compared with the squared distance.
            float checkDist = radius + enemy.HitableRadius;
            checkDist *= checkDist;
            if (Matht.SquareDistXY(pos, enemy.transform.position) < checkDist) {
                enemy.UnreserveTargetPosition();
                enemy.IsPoisoned = true;
                enemy.OldTargetEat = targetPoisoned;
            }
        }
    }

    /// <summary>
    /// Kills every enemy whose hit circle overlaps the circle of the given radius, iterating
    /// backwards in case dying removes the enemy from the list; returns whether any died.
    /// </summary>
    public bool RadiusKill(Vector3 pos, float radius) {
        bool hasBeenKilled = false;
        for (int i = m_ActiveEnemies.Count - 1; i >= 0; i--) {
            Enemy enemy = m_ActiveEnemies[i];
            float checkDist = radius + enemy.HitableRadius;
            checkDist *= checkDist;
            if (Matht.SquareDistXY(pos, enemy.transform.position) < checkDist) {
                enemy.Die(true);
                hasBeenKilled = true;
            }
        }
        return hasBeenKilled;
    }

    /// <summary>
    /// Applies the full damages to each enemy overlapping the circle; there is no falloff with
    /// distance. Returns whether any enemy was touched.
    /// </summary>
    public bool RadiusDamages(Vector3 pos, float radius, float damages) {
        bool hasTouch = false;

        for (int i = m_ActiveEnemies.Count - 1; i >= 0; i--) {
            Enemy enemy = m_ActiveEnemies[i];
            float checkDist = radius + enemy.HitableRadius;
            checkDist *= checkDist;
            if (Matht.SquareDistXY(pos, enemy.transform.position) < checkDist) {
                enemy.TakeDamages(damages);
                hasTouch = true;
            }
        }

        return hasTouch;
    }

    /// <summary>
    /// Lures movable enemies within reach whose PowerFactor does not exceed influence, sets their
    /// lure target to pos, and switches them to LureState unless they are already in it.
    /// </summary>
    public void RadiusLure(Vector3 pos, float radius, short influence) {
        for (int i = m_ActiveEnemies.Count - 1; i >= 0; i--) {
            Enemy enemy = m_ActiveEnemies[i];
            if (!enemy.CanMove)
                continue;

            if (enemy.PowerFactor > influence)
                continue;

            float checkDist = radius + enemy.HitableRadius;
            checkDist *= checkDist;
            if (Matht.SquareDistXY(pos, enemy.transform.position) < checkDist) {
                enemy.TargetLure = pos;
                SimpleFSM<AI> currentState = enemy.GetFSM();
                if (!currentState.IsInState<LureState>())
                    enemy.GetFSM()
                         .ChangeState<LureState>();
            }
        }
    }

    /// <summary>
    /// Damages only the enemy whose squared distance is smallest among those overlapping the
    /// circle. enemyPos is that enemy's position, or zero with a false return when none overlaps.
    /// </summary>
    public bool HitNearestEnemy(Vector3 pos, float radius, float damages, out Vector3 enemyPos) {
        Enemy enemy = null;
        bool hasTouch = false;

        float tempRadius;
        float tempDistance;
        float minDistance = float.MaxValue;
        enemyPos = Vector3.zero;

        for (int i = m_ActiveEnemies.Count - 1; i >= 0; i--) {
            Enemy activeEnemy = m_ActiveEnemies[i];
            tempRadius = radius + activeEnemy.HitableRadius;
            tempRadius *= tempRadius;
            tempDistance = Matht.SquareDistXY(pos, activeEnemy.transform.position);

            if (tempDistance < tempRadius && tempDistance < minDistance) {
                minDistance = tempDistance;
                hasTouch = true;
                enemy = activeEnemy;
            }
        }

        if (enemy != null) {
            enemy.TakeDamages(damages);
            enemyPos = enemy.transform.position;
        }

        return hasTouch;
    }

    /// <summary>
    /// Picks a random point in the half of the screen opposite the target on each axis. The value
    /// SCREEN_WIDTH - x is compared with a third of the width, so a target at x = 0.2 W gives 0.8
    /// W, above W/3, and a new x is drawn in [W/2, W]. An exact tie draws from the first third. The
    /// y axis works the same way, and z is left at 0.
    /// </summary>
    public Vector3 SearchTargetNotToxic(Vector3 targetAttack) {
        Vector3 targetPos = Vector3.zero;
        float distFromTargetLeftEdge = Constants.SCREEN_WIDTH - targetAttack.x;
        float distFromTargetTopEdge = Constants.SCREEN_HEIGHT - targetAttack.y;
        float heightPartition = Constants.SCREEN_HEIGHT / 3.0f;
        float widthPartition = Constants.SCREEN_WIDTH / 3.0f;
        if (distFromTargetLeftEdge > widthPartition)
            targetPos.x = Random.Range(Constants.SCREEN_WIDTH / 2.0f, Constants.SCREEN_WIDTH);
        else if (distFromTargetLeftEdge < widthPartition)
            targetPos.x = Random.Range(0f, Constants.SCREEN_WIDTH / 2.0f);
        else
            targetPos.x = Random.Range(0f, (Constants.SCREEN_WIDTH / 3.0f));

        if (distFromTargetTopEdge > heightPartition)
            targetPos.y = Random.Range(Constants.SCREEN_HEIGHT / 2.0f, Constants.SCREEN_HEIGHT);
        else if (distFromTargetTopEdge < heightPartition)
            targetPos.y = Random.Range(0f, Constants.SCREEN_HEIGHT / 2.0f);
        else
            targetPos.y = Random.Range(0f, (Constants.SCREEN_HEIGHT / 3.0f));

        return targetPos;
    }

    /// <summary>
    /// Turns off the Attracted state in the area but clears obstacle avoidance and poison on every
    /// enemy, not only those near pos.
    /// </summary>
    public void DeactivateRepulsive(Vector3 pos, float sqrRadius) {
        m_Map.SetState(pos, sqrRadius, Map.EGridSquareState.Attracted, false);
        for (int i = m_ActiveEnemies.Count - 1; i >= 0; i--) {
            Enemy enemy = m_ActiveEnemies[i];
            enemy.SteerObstacleLight.Active = false;
            enemy.IsPoisoned = false;
        }
    }
    #endregion

    #region [[ Attack related methods ]]
    /// <summary>
    /// Returns the first free ally in list order whose interest radius plus the enemy's
    /// field-of-view radius reaches the enemy. It is not the nearest one, and null means none
    /// qualifies.
    /// </summary>
    public IAttackableAlly CheckAttackableAllies(Enemy enemy) {
        float fovRadius = enemy.FieldOfViewRadius;
        for (int i = 0; i < m_AttackableAllies.Count; i++) {
            IAttackableAlly attackableAlly = m_AttackableAllies[i];

            if (!attackableAlly.IsFree)
                continue;

            float checkSqrDist = attackableAlly.InteressantRadius + fovRadius;
            checkSqrDist *= checkSqrDist;
            if (Matht.SquareDistXY(attackableAlly.Position, enemy.transform.position)
                < checkSqrDist)
                return attackableAlly;
        }
        return null;
    }

    public void HitAttackableAlly(IAttackableAlly attackableAlly, float damages) {
        attackableAlly.TakeDamages(damages);
        // Starts a 0.01 s respite; CheckAttackableAlliesRespite only counts it down for allies
        // whose IsFree is false.
        attackableAlly.RespiteTime = c_InterestPointRespiteTime;
    }
    #endregion

    #region [[ A few useful methods ]]
    public void TriggerPause() {
        TriggerPause(false);
    }

    /// <summary>
    /// Toggles the InGame pause layer. It does nothing while the quit popup is visible, and
    /// unpausing is refused while a tutorial is displayed. Pausing shows the debug GUI when the
    /// owner is in debug mode, otherwise the quit popup and, on debug builds, the cheat button. A
    /// tutorial pause only toggles the death zone instead.
    /// </summary>
    public void TriggerPause(bool tutoPause) {
        if (m_PopupQuit.IsVisible)
            return;

        PauseManager pm = Singleton<PauseManager>.Instance;

        if (pm.IsLayerPaused(PauseManager.ELayer.InGame)) {
            if(Singleton<TutorialManager>.Instance.TutoDisplayed)
                return;

            pm.ResumeAll(-2);
            m_Owner.ActivateDebugGUI(false);

            if (m_DebugModeBtn.IElement.Obj.activeSelf)
                m_DebugModeBtn.Activate(false);

            m_Layout.OnTriggerPause(true, tutoPause);

            if (tutoPause)
                ActivateDeathZone(true);
            else if (!Started)
                m_Owner.PopupI.Activate(true);
        } else {
            pm.Pause(PauseManager.ELayer.InGame, -2);
            m_Layout.OnTriggerPause(false, tutoPause);

            if (tutoPause)
                ActivateDeathZone(false);
            else if (m_Owner.IsDebug) {
                m_Owner.ActivateDebugGUI(true);
            } else {
                m_PopupQuit.InitializePopup(OnLeaveInGameBtnPressed);

                if (Debug.isDebugBuild)
                    m_DebugModeBtn.Activate(true);

                if (m_Owner.PopupI.IsVisible)
                    m_Owner.PopupI.Activate(false);
            }
        }
    }

    public void BackToMainMenu() {
        // Collections are prepared for freeing before the state change, since Leave will shut the
        // map down.
        if (m_Map != null)
            m_Map.PrepareFreeCollections();

        AskForNewState<MainMenuState>();
    }
    #endregion

    #region [[ Private methods ]]
    /// <summary>
    /// Stretches every batched sprite named DeathZone to the full screen height when activated and
    /// to zero height otherwise, then rebuilds the batcher so the change appears.
    /// </summary>
    private void ActivateDeathZone(bool b) {
        if (m_DeathZone == null)
            return;

        float offsetY = b ? Constants.SCREEN_HEIGHT : 0f;
        foreach (tk2dBatchedSprite bSprite in m_DeathZone.batchedSprites) {
            if (bSprite.name == "DeathZone") {
                Vector2 spriteDim = bSprite.Dimensions;
                spriteDim.y = offsetY;
                bSprite.Dimensions = spriteDim;
            }
        }

        m_DeathZone.Build();
    }

    /// <summary>
    /// Looks at every pair of hit lasers (i before j) that both currently generate a cross and
    /// collects the existing cross for that pair. For example, three lasers give the pairs (0,2),
    /// (0,1) and (1,2). The output stays null with fewer than two lasers, no crosses, or no match.
    /// </summary>
    private void CheckSouthernCrossHit(IList<LaserHitInfo> laserAttackers, out SouthernCross[] crossAttackers) {
        crossAttackers = null;
        if (laserAttackers == null)
            return;

        int laserAttackersCount = laserAttackers.Count;
        if (laserAttackersCount < 2 || m_SouthernCrosses.Count <= 0)
            return;

        int attackCrossesCount = laserAttackersCount - 1;
        List<SouthernCross> resultAttackers = new List<SouthernCross>();
        for (int i = 0; i < attackCrossesCount; i++) {
            Laser l1 = laserAttackers[i].Laser;
            if (!l1.DoesGenerateSC)
                continue;

            for (int j = attackCrossesCount; j > i; j--) {
                Laser l2 = laserAttackers[j].Laser;
                if (!l2.DoesGenerateSC)
                    continue;

                SouthernCross sc = FindSouthernCrossFor(l1, l2);
                if (sc != null)
                    resultAttackers.Add(sc);
            }
        }

        if (resultAttackers.Count > 0)
            crossAttackers = resultAttackers.ToArray();
    }

    /// <summary>
    /// Collects each registered laser having at least one bounds part that intersects the hitable's
    /// circle, with one entry per laser. Lasers the hitable itself generated, and lasers without
    /// bounds, are skipped. The impact is left at zero.
    /// </summary>
    private void CheckLaserHit(IHitable hitable, out LaserHitInfo[] laserHitInfos) {
        // The center is stored in a Vector2, so its z is dropped before the circle test.
        Vector2 enemyPos = hitable.HitableCenter;
        float enemyRadius = hitable.HitableRadius;
        List<LaserHitInfo> res = new List<LaserHitInfo>();
        ILaserGenerator LGHitable = hitable as ILaserGenerator;

        for (int i = 0; i < m_Lasers.Count; i++) {
            //ignore lasers of LG
            Laser laser = m_Lasers[i];
            if (LGHitable != null && LGHitable.CannotHitByLaser(laser))
                continue;

            //get laser's bounds
            SLaserBoundsPart[] bounds = laser.Visual.BoundsParts;
            if (bounds == null || bounds.Length == 0)
                continue;

            for (int j = 0; j < bounds.Length; j++) {
                if (!bounds[j].CircleIntersect(enemyPos, enemyRadius))
                    continue;

                res.Add(new LaserHitInfo(laser, Vector3.zero));
                break;
            }
        }

        laserHitInfos = (res.Count > 0) ? res.ToArray() : null;
    }
    #endregion

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    //
    // SIMILAR CROSS METHODS
    //
    #region [[ Similar Souhtern Cross Methods ]]
    private void UpdateSouthernCrosses() {
        int scCount = m_SouthernCrosses.Count;
        int lasersCount = m_Lasers.Count;
        int lastIndex = lasersCount - 1;
        Laser l1, l2;

        for (int i = 0; i < m_SouthernCrosses.Count; i++) {
            SouthernCross sc = m_SouthernCrosses[i];
            sc.Dirty = true;
            l1 = sc.FirstLaser;
            l2 = sc.SecondLaser;
            l1.DoesGenerateSC = false;
            l2.DoesGenerateSC = false;
            l1.CleanSouthernCross();
            l2.CleanSouthernCross();
        }

        if (lasersCount >= 2) {
            for (int i = 0; i < lastIndex; i++) {
                l1 = m_Lasers[i];
                if (!l1.ShouldGenerateSC)
                    continue;

                for (int j = lastIndex; j > i; j--) {
                    l2 = m_Lasers[j];
                    if (!l2.ShouldGenerateSC)
                        continue;

                    ILaserGenerator lg1 = l1.LaserGenerator;
                    ILaserGenerator lg2 = l2.LaserGenerator;
                    // Skips pairs coming from the same generator, or where one laser's generator
                    // owns the other laser.
                    if ((lg1 != null && lg1 == lg2) || (lg1 != null && lg1.Has(l2)) || (lg2 != null && lg2.Has(l1)))
                        continue;

                    CheckSouthernCrossBetween(l1, l2);
                }
            }
        }

        for (int i = scCount - 1; i >= 0; i--) {
            SouthernCross sc = m_SouthernCrosses[i];
            if (sc.Dirty) {
                m_SouthernCrosses.RemoveAt(i);
                sc.ReleaseSouthernCross();
            }
        }
    }

    /// <summary>
    /// Uses only the first intersection between the two lasers' bounds parts. It reuses the cross
    /// already bound to this pair or takes a new one from the factory, moves it to the
    /// intersection, clears Dirty and links it to both lasers.
    /// </summary>
    private void CheckSouthernCrossBetween(Laser l1, Laser l2) {
        SLaserBoundsPart[] lb1 = l1.Visual.BoundsParts;
        SLaserBoundsPart[] lb2 = l2.Visual.BoundsParts;
        if (lb1 == null || lb2 == null)
            return;

        Transform scParent = Root;
        for (int i = 0; i < lb1.Length; i++)
        for (int j = 0; j < lb2.Length; j++) {
            Vector2 target;
            if (lb1[i].Intersect(lb2[j], out target)) {
                SouthernCross sc = null;
                for (int k = 0; k < m_SouthernCrosses.Count; k++) {
                    SouthernCross sc2 = m_SouthernCrosses[k];
                    if ((sc2.FirstLaser == l1 && sc2.SecondLaser == l2) || (sc2.FirstLaser == l2 && sc2.SecondLaser == l1))
                        sc = sc2;
                    else if (Matht.SquareDistXY(sc2.transform.position, target) < 400f)
                        return;
                }

                if (sc == null) {
                    sc = m_Owner.SouthernCrossFact.GetElement();
                    if (sc != null) {
                        m_SouthernCrosses.Add(sc);
                        sc.InitializeSouthernCross(l1, l2, scParent);
                    }
                }

                if (sc != null) {
                    sc.SetToPos(target.x, target.y);
                    sc.Dirty = false;

                    l1.DoesGenerateSC = true;
                    l2.DoesGenerateSC = true;
                    l1.AddSouthernCross(sc);
                    l2.AddSouthernCross(sc);
                }

                return;
            }
        }
    }

    /// <summary>
    /// Matches a cross to the two lasers in either order; returns null when no cross joins them.
    /// </summary>
    private SouthernCross FindSouthernCrossFor(Laser l1, Laser l2) {
        for (int i = 0; i < m_SouthernCrosses.Count; i++) {
            SouthernCross sc = m_SouthernCrosses[i];
            if ((sc.FirstLaser == l1 && sc.SecondLaser == l2) || (sc.FirstLaser == l2 && sc.SecondLaser == l1))
                return sc;
        }
        return null;
    }
    #endregion

    /// <summary>Empèche les Enemies de venir cibler à plusieurs sur un même Node</summary>
    private void CheckAttackableAlliesRespite() {
        if (m_AttackableAllies.Count == 0)
            return;

        for (int i = 0; i < m_AttackableAllies.Count; i++) {
            IAttackableAlly ia = m_AttackableAllies[i];

            if (ia.IsFree || ia.RespiteTime < 0f)
                continue;

            ia.RespiteTime -= Time.deltaTime;
            if (ia.RespiteTime <= 0f) {
                ia.IsFree = true;
                ia.IsBlinking = false;
                ia.RespiteTime = -1f;
            }
        }
    }

    /// <summary> Lance une explosion de la factory spécifiée. </summary>
    /// <param name="selfRelease"> Si true, l'animation sera stoppée et l'explosion retournera à la factory à la fin du shoot. </param>
    /// <param name="clipName"> Nom du clip de l'explosion. </param>
    private T ExplosionInternalAt<T>(Vector3 pos, float scale, string clipName, bool selfRelease) where T : Explosion {
        // Returns null when the factory for T has no element left; callers must check before
        // touching the result.
        T exp = m_Owner.ExplosionFact.GetFactoryOfType<T>().GetElement();
        if (exp != null) {
            Transform t = exp.transform;
            // Every explosion is drawn at the Explosion depth slot (z = 15), whatever z the caller
            // passed.
            pos.z = (float) EZOrder.Explosion;
            t.position = pos;
            exp.StartAnimation(selfRelease, clipName, scale);
        }
        
        return exp;
    }

    /// <summary>
    /// Hands back the in-game root itself, so equipments, craters and the death zone are all
    /// parented directly to it.
    /// </summary>
    private static Transform CreateRoot(Transform igRoot, string rootName) {
        return igRoot;
    }

    /// <summary>
    /// Handles the quit popup buttons after calling TriggerPause: "Yes" returns to the main menu,
    /// and "HelpButton" opens the inventory and advances the in-game tutorial.
    /// </summary>
    private void OnLeaveInGameBtnPressed(string btnName) {
        TriggerPause();

        if (btnName.Equals("Yes"))
            BackToMainMenu();
        else if (btnName.Equals("HelpButton")) {
            m_Layout.Inventory.Open(true);
            m_InGameTutorial.OnTapped();
        }
    }

    /// <summary>
    /// Swaps between the quit popup and the debug GUI: hiding a visible popup turns the debug GUI
    /// on, and showing it turns the GUI off.
    /// </summary>
    private void OnDebugModeBtnPressed() {
        bool b = m_PopupQuit.IsVisible;
        m_PopupQuit.Activate(!b);
        m_Owner.ActivateDebugGUI(b);
    }
}
