/*
 * Provides a debug overlay drawn with immediate-mode GUI in a centred box. It edits equipment and
 * energy upgrade levels through the game's UpgradeSystem and offers shortcut buttons that act on
 * the current InGameState. Levels change one step per click and are clamped before being written
 * back, and the UpgradeSystem is written only when a value actually changes. Activate shows or
 * hides the panel. It releases the inventory's equipment on opening, and on closing it notifies
 * the inventory and reloads energy data. Each action button first calls ResumeGame so an active
 * in-game pause is lifted.
 */
using UnityEngine;

using JalbeVio;

public sealed class DebugGUI : XKBehaviour
{
    /// <summary>
    /// Static readonly, so the size is taken from the screen once, when the class is first used,
    /// and later resolution changes don't resize it.
    /// </summary>
    private static readonly float c_Width = Screen.width * 0.5f;
    private static readonly float c_Height = Screen.height * 0.9f;

    private UpgradeSystem m_UpgradeSystem;

    private Rect m_MainRect;

    private Vector2 m_Scroll;

    protected override void Awake()
    {
        base.Awake();

        m_UpgradeSystem = GameManager.Instance.Upgrades;

        // Centres the box: on 1920x1080 the size is 960x972 at (480, 54).
        m_MainRect = new Rect((Screen.width - c_Width) * 0.5f, (Screen.height - c_Height) * 0.5f, c_Width, c_Height);

        useGUILayout = false;
    }

    protected override void Update()
    {
        base.Update();

        if (Uninput.TouchCount == 0)
        {
            return;
        }

        // Only the first touch drives scrolling, adding its vertical movement to the scroll
        // position.
        m_Scroll.y += Uninput.Touches[0].DeltaPosition.y;
    }

    private void OnGUI()
    {
        Equipment.SEquipmentData data;
        bool bChanged = false;
        GUILayout.BeginArea(m_MainRect, GUI.skin.box);
        m_Scroll = GUILayout.BeginScrollView(m_Scroll, false, false);

        if (GUIStaticHelper.Button("Back to Main Menu"))
        {
            ResumeGame();

            InGameState inGameState = GameManager.Instance.GetState<InGameState>();
            inGameState.BackToMainMenu();
        }

        GUILayout.Space(30f);

        GUIStaticHelper.Title("Upgrades", true);

        GUILayout.Space(30f);
        GUIStaticHelper.Subtitle("Lasers", true);

        // Seven laser entries, indexed 0 to 6 and named through the laser type enum.
        for (byte i = 0; i < 7; ++i)
        {
            Laser.ELaserType currentType = (Laser.ELaserType)i;

            data = m_UpgradeSystem.GetEquipmentDataOf(Equipment.EEquipmentType.Laser, (int)i);

            byte currentLevel = data.CurrentLevel;

            // ChangeLevelZone doesn't clamp; here 0 minus one becomes -1 and is clamped back to 0,
            // and the byte cast is done only after clamping.
            currentLevel = (byte)Mathf.Clamp(GUIStaticHelper.ChangeLevelZone(currentType.ToString(), currentLevel), 0,
                data.LevelMax);

            // Writes back only when a button changed the level, not on every GUI pass.
            if (currentLevel != data.CurrentLevel)
            {
                m_UpgradeSystem.UpdateEquipmentDatas(Equipment.EEquipmentType.Laser, i, currentLevel);
            }
        }

        GUILayout.Space(30f);
        GUIStaticHelper.Subtitle("Weapons", true);

        // Weapons and field items each show six entries, indexed 0 to 5.
        for (byte i = 0; i < 6; ++i)
        {
            Weapon.EWeaponType currentType = (Weapon.EWeaponType)i;

            data = m_UpgradeSystem.GetEquipmentDataOf(Equipment.EEquipmentType.Weapon, i);

            byte currentLevel = data.CurrentLevel;

            currentLevel = (byte)Mathf.Clamp(GUIStaticHelper.ChangeLevelZone(currentType.ToString(), currentLevel), 0,
                data.LevelMax);

            if (currentLevel != data.CurrentLevel)
            {
                m_UpgradeSystem.UpdateEquipmentDatas(Equipment.EEquipmentType.Weapon, i, currentLevel);
            }
        }

        GUILayout.Space(30f);
        GUIStaticHelper.Subtitle("FieldItems", true);

        for (byte i = 0; i < 6; ++i)
        {
            FieldItem.EFieldItemType currentType = (FieldItem.EFieldItemType)i;

            data = m_UpgradeSystem.GetEquipmentDataOf(Equipment.EEquipmentType.FieldItem, i);

            byte currentLevel = data.CurrentLevel;

            currentLevel = (byte)Mathf.Clamp(GUIStaticHelper.ChangeLevelZone(currentType.ToString(), currentLevel), 0,
                data.LevelMax);

            if (currentLevel != data.CurrentLevel)
            {
                m_UpgradeSystem.UpdateEquipmentDatas(Equipment.EEquipmentType.FieldItem, i, currentLevel);
            }
        }

        GUILayout.Space(30f);
        GUIStaticHelper.Subtitle("Energy", true);

        bChanged = false;

        var energyDatas = m_UpgradeSystem.GetEnergyDatas();

        // [0] Energy Stock Max
        byte oldStockMax = energyDatas.EnergyLevels[0];
        byte stockMaxLevel = oldStockMax;

        // Both energy levels are kept in 0 to 10.
        stockMaxLevel = (byte)Mathf.Clamp(GUIStaticHelper.ChangeLevelZone("Energy Stock Max", stockMaxLevel),
            0, 10);

        if (stockMaxLevel != oldStockMax)
        {
            bChanged = true;
        }

        // [1] Default Energy Produced
        byte oldEnergyProduced = energyDatas.EnergyLevels[1];
        byte energyProducedLevel = oldEnergyProduced;

        energyProducedLevel = (byte)Mathf.Clamp(
            GUIStaticHelper.ChangeLevelZone("Default Energy Produced", energyProducedLevel), 0,
            10);

        if (energyProducedLevel != oldEnergyProduced)
        {
            bChanged = true;
        }

        // One call writes both energy levels, even when only one of them changed.
        if (bChanged)
        {
            m_UpgradeSystem.UpdateEnergyDatas(stockMaxLevel, energyProducedLevel);
        }

        GUILayout.Space(30f);

        GUIStaticHelper.Title("Gameplay utilities", true);

        if (GUIStaticHelper.Button("Set all upgrades to max"))
        {
            GameManager.Instance.Upgrades.CheatUpgradeMax();
        }

        if (GUIStaticHelper.Button("Produce all items"))
        {
            ResumeGame();

            GameManager.Instance.GetState<InGameState>().OnUseNuclearBattery();
        }

        if (GUIStaticHelper.Button("Finish the level"))
        {
            ResumeGame();

            InGameState gameState = GameManager.Instance.GetState<InGameState>();

            gameState.OnLevelFinished();
        }

        if (GUIStaticHelper.Button("Clear the map"))
        {
            ResumeGame();
            GameManager.Instance.GetState<InGameState>().MapInGame.RepairAll();
        }

        if (GUIStaticHelper.Button("Restart the level"))
        {
            ResumeGame();

            InGameState gameState = GameManager.Instance.GetState<InGameState>();
            // A float.MaxValue radius around the screen centre reaches every enemy.
            gameState.RadiusKill(Constants.SCREEN_MIDDLE, float.MaxValue); // Kill everything
            gameState.ActiveLevel.ReleaseCurrentSequence();
            // The current sequence is released before the level is initialized again, and the map
            // is repaired afterwards.
            gameState.ActiveLevel.Initialize();
            gameState.MapInGame.RepairAll();
        }

        if (GUIStaticHelper.Button("Kill all the remaining enemies"))
        {
            ResumeGame();

            InGameState gameState = GameManager.Instance.GetState<InGameState>();
            gameState.RadiusKill(Constants.SCREEN_MIDDLE, float.MaxValue); // Kill everything
        }

        if (GUIStaticHelper.Button("Back to Main Menu"))
        {
            ResumeGame();

            InGameState inGameState = GameManager.Instance.GetState<InGameState>();
            inGameState.BackToMainMenu();
        }

        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    public void Activate(bool b)
    {
        // Already in good state?
        if (gameObject.activeSelf == b)
        {
            return;
        }

        gameObject.SetActive(b);
        useGUILayout = b;

        InGameState gameState = GameManager.Instance.GetState<InGameState>();
        Inventory inventory = gameState.Layout.Inventory;

        if (b)
        {
            // Equipment is released when the panel opens; on closing, the inventory is told and
            // energy data is reloaded, since the panel can change energy levels.
            inventory.ReleaseEquipments();
        }
        else
        {
            inventory.OnDebugInterfaceClosed();
            EnergySystem energySystem = gameState.Energy;
            energySystem.LoadEnergyDatas();
        }
    }

    private void ResumeGame()
    {
        // Toggles the pause only when the in-game layer is paused, so this call can unpause but
        // never pause.
        if (Singleton<JalbeVio.Pause.PauseManager>.Instance.IsLayerPaused(JalbeVio.Pause.PauseManager.ELayer.InGame))
        {
            GameManager.Instance.GetState<InGameState>().TriggerPause();
        }
    }
}
