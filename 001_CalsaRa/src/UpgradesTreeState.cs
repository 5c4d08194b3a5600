/*
 * Builds and runs the upgrades menu, where the player buys level unlocks for lasers, weapons,
 * field items and energy bars, buys consumable stock, and buys nuclear battery packs. The
 * constructor creates every sprite and menu element once, under four section roots, and hides all
 * of them. Enter then picks the Lasers section, refreshes the coins text and chooses which back
 * button to show. Each purchase goes through a press handler that either opens an OK popup with a
 * reason or a yes/no popup whose confirm handler applies the change. Every confirm handler then
 * calls UpdateCoinsText and ActivateSelectedSection, so the visible elements pick up the new
 * unlock, stock and coin state.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;
using CalsaRa.Analytics;
public sealed class UpgradesTreeState : GameMenuState
{
	#region Types
	/// <summary>
	/// Bits packed into m_BoolsMask through SetBool and IsBool. ComesFromMainMenu decides which
	/// back button stays visible. IsLevelingMaxByCheat is set only for the length of
	/// OnLevelMaxBtnPressed, so unlock presses skip the yes/no popup and the debug relock while it
	/// runs.
	/// </summary>
	[System.Flags]
	public enum EBools : byte
	{
		None					= 0,
		ComesFromMainMenu		= 1 << 0,
		IsLevelingMaxByCheat	= 1 << 1,
	}
	public enum EZOrder : byte
	{
		Near = 1,
		UI = 2,
		Far = 3,
	}
	#endregion

	#region Constants
	private const string	c_PathToInterfaceSpritePrefab			= "Prefabs/Utilities/InterfaceSprite";
	private const string	c_PathToInterfaceSpriteBarPrefab		= "Prefabs/Utilities/InterfaceSpriteBar";
	private const string	c_PathToUpgradeItemPrefab				= "Prefabs/Interface/UpgradesItem";
	private const string	c_PathToButton5							= "Prefabs/Interface/Button5";
	private const string	c_PathToShopButton						= "Prefabs/Interface/ShopIcon";
	private const string	c_HelpButton							= "Help";
	private const string	c_LevelRootName							= "FrameLine";
	private const string	c_ProductionRootName					= "ProductionRoot";
	private const string	c_BtnName								= "Button";
	private const string	c_LabelName								= "Label";
	/// <summary>
	/// Depth values. Section content sits at z 2 and the GUI buttons at z 3.
	/// </summary>
	private const float 	c_PosZ									= 2.0f;
	private const float		c_GUIPosZ								= 3.0f;
	private const float		c_SectionsButtonsPosX					= 160;
	private const float		c_SectionsButtonsRotZ					= 0;
	private const float		c_LasersButtonPosY						= 80;
	private const float		c_WeaponsButtonPosY						= 170;
	private const float		c_FieldItemsButtonPosY					= 260;
	private const float		c_EnergyButtonPosY						= 350;
	private const float		c_IconPosX								= 380;
	private const float		c_IconPosYMiddle						= 355;
	private const float		c_ConsumablesBtnDecalX					= 405;
	private const float		c_IconDecalY							= 100;
	private const float		c_IconEnergyPosYMiddle					= 400;
	private const float		c_IconEnergyDecalY						= 130;
	/// <summary>
	/// Passed as the touch threshold of each menu element. Section and back buttons take 300, while
	/// help, level, stock and debug buttons take 70.
	/// </summary>
	private const float		c_MenuTouchedThreshold					= 300;
	private const float		c_BtnTouchedThreshold					= 70;
	private const float		c_BtnScale								= 1.5f;
	private const int		c_BackButtonWordWrap					= 220;
	/// <summary>
	/// Coin price of one nuclear battery pack. OnNuclearBatteryPurchaseConfirmed adds five
	/// batteries per purchase.
	/// </summary>
	private const byte		c_NuclearBatteriesPrice					= 2;
	private const int		c_LasersCount							= 7;
	private const int		c_WeaponsCount							= 6;
	private const int		c_FieldItemsCount						= 6;
	private const int		c_EnergyBarsCount						= 2;
	/// <summary>
	/// Each icon shows this many level sprites. The unlockable arrays get one more slot per item
	/// (c_LevelsPerItem + 1) to hold that item's help button.
	/// </summary>
	private const int		c_LevelsPerItem							= 3;
	/// <summary>
	/// Upper bound on an energy bar's level. CreateBar clamps to it, and the cheat loop in
	/// OnLevelMaxBtnPressed stops past it.
	/// </summary>
	private const int		c_MaxUnlockableLevel					= 10;
	/// <summary>
	/// Cap on the nuclear battery stock, enforced both before and after a pack is bought.
	/// </summary>
	private const byte		c_MaxAvailableCount						= 99;

	private static readonly Vector3 c_HelpDecal							= new Vector3(-50, -3, 0);
	private static readonly Vector3 c_MainMenuButtonPos					= new Vector3(160, 688, c_GUIPosZ);
	private static readonly Vector3 c_BackToGameButtonPos				= new Vector3(160, 668, c_GUIPosZ);
	private static readonly Vector3 c_CreditsTxtPos						= new Vector3(160, 530, c_PosZ);
	private static readonly Vector3 c_ShopButtonPos						= new Vector3(160, 470, c_PosZ);
	private static readonly Vector3 c_LevelsTxtPos						= new Vector3(790, 718, c_PosZ);
	private static readonly Vector3 c_StockTxtPos						= new Vector3(970, 718, c_PosZ);
	private static readonly Vector3 c_LevelMaxButtonPos					= new Vector3(160, 595, c_PosZ);
	private static readonly Vector3 c_NuclearBatteriesTxtLocalPos		= new Vector3(60, 0, 0);
	private static readonly Vector3 c_NuclearBatteriesLabelLocalPos		= new Vector3(-30, 60, 0);
	
	private static readonly Vector3 c_SpriteIconScale					= new Vector3(0.85f, 0.85f, 0.85f);
	private static readonly Vector3 c_SpriteHelpScale					= new Vector3(0.6f, 0.6f, 0.6f);
	#endregion

	#region Members
	private readonly GameObject				m_LasersRootGO;
	private readonly GameObject				m_FieldItemsRootGO;
	private readonly GameObject				m_WeaponsRootGO;
	private readonly GameObject				m_EnergyRootGO;

	/// <summary>
	/// Layout for a section with N items: slots 0 to N*3-1 hold the level buttons at idx*3 + level
	/// bit, and the last N slots hold the help buttons in reverse order. For 7 lasers, levels fill
	/// slots 0..20 and the help buttons fill 27 down to 21.
	/// </summary>
	private readonly IMenuElement[]			m_MenuUnlockableLasers;
	private readonly IMenuElement[]			m_MenuUnlockableWeapons;
	private readonly IMenuElement[]			m_MenuUnlockableFieldItems;
	/// <summary>
	/// Six slots. Slots 0 and 1 hold the two energy bar "+" buttons and slot 2 the battery "+"
	/// button. Slots 5, 4 and 3 hold the matching help buttons.
	/// </summary>
	private readonly IMenuElement[]			m_MenuUnlockableEnergies;
	private readonly IMenuItemProduction[]	m_MenuProductionWeapons;
	private readonly IMenuItemProduction[]	m_MenuProductionFieldItems;

	private readonly tk2dTextMesh			m_CreditsTxtMesh;
	private tk2dTextMesh					m_PlayerNuclearBatteriesTxtMesh;
	private tk2dTextMesh					m_NuclearBatteriesLabelTxtMesh;
	private MenuElement<VisualMenuElementSprite>			m_NuclearBatteryButton5;
	private readonly MenuElement<VisualMenuElementText>		m_MainMenuElement;
	private readonly MenuElement<VisualMenuElementText>		m_InGameElement;
	private readonly tk2dBaseSprite			m_BackToGameBG;
	private readonly tk2dBaseSprite			m_BackToGameHighlight;
	private readonly tk2dBaseSprite			m_ShopGlow;
	/// <summary>
	/// Count of m_MenuElements taken just before the LevelMax button is created. Enter deactivates
	/// every element from this index onward when the owner is not in debug mode.
	/// </summary>
	private readonly byte					m_FirstDebugElementIdx;

	/// <summary>
	/// Section shown by ActivateSelectedSection. Enter resets it to Laser, and the four section
	/// buttons change it.
	/// </summary>
	private Equipment.EEquipmentType		m_SelectedSection = Equipment.EEquipmentType.Laser;
	private byte							m_BoolsMask = (byte)EBools.None;
	#endregion

	#region Structors
	/// <summary>
	/// The four section buttons are created first, in the order Lasers, Weapons, FieldItems,
	/// Energy. The Activate*Section methods look these buttons up in m_MenuElements by equipment
	/// enum value, so reordering them breaks that lookup.
	/// </summary>
	public UpgradesTreeState()
	{
		// Create root GOs
		m_LasersRootGO			= CreateRootFor("LasersRoot");
		m_FieldItemsRootGO		= CreateRootFor("FieldItemsRoot");
		m_WeaponsRootGO			= CreateRootFor("WeaponsRoot");
		m_EnergyRootGO			= CreateRootFor("EnergyRoot");
		
		// Lasers button
		IMenuElement tMenuResult = CreateMenuElement("Lasers", new Vector3(c_SectionsButtonsPosX, c_LasersButtonPosY, c_GUIPosZ), Color.white, c_BtnScale, 0, c_MenuTouchedThreshold, OnLasersBtnPressed);
		CreateMenuElementBackground(tMenuResult, EBackground.Little);

		// Weapons Button
		tMenuResult = CreateMenuElement("Weapons", new Vector3(c_SectionsButtonsPosX, c_WeaponsButtonPosY, c_GUIPosZ), Color.white, c_BtnScale, 0, c_MenuTouchedThreshold, OnWeaponsBtnPressed);
		CreateMenuElementBackground(tMenuResult, EBackground.Little);
		
		// Field items button
		tMenuResult = CreateMenuElement("FieldItems", new Vector3(c_SectionsButtonsPosX, c_FieldItemsButtonPosY, c_GUIPosZ), Color.white, c_BtnScale, 0, c_MenuTouchedThreshold, OnFieldItemsBtnPressed);
		CreateMenuElementBackground(tMenuResult, EBackground.Little);
		
		// Energy button
		tMenuResult = CreateMenuElement("Energy", new Vector3(c_SectionsButtonsPosX, c_EnergyButtonPosY, c_GUIPosZ), Color.white, c_BtnScale, 0, c_MenuTouchedThreshold, OnEnergyBtnPressed);
		CreateMenuElementBackground(tMenuResult, EBackground.Little);
		
		// Back button
		m_MainMenuElement = CreateMenuElement("Back", c_MainMenuButtonPos, Color.white, c_BtnScale, 0, c_MenuTouchedThreshold, OnMainMenuBtnPressed);
		CreateMenuElementBackground(m_MainMenuElement, EBackground.Little);
		// The back button text is allowed to wrap at 220 units. The BackToGame button below gets
		// the same setting.
		tk2dTextMesh tBtnTextMesh = m_MainMenuElement.Element.VisualElement;
		tBtnTextMesh.formatting = true;
		tBtnTextMesh.wordWrapWidth = c_BackButtonWordWrap;
		
		// Back To Game button
		m_InGameElement = CreateMenuElement("BackToGame", c_BackToGameButtonPos, Color.white, c_BtnScale, 0, c_MenuTouchedThreshold, OnInGameBtnPressed);
		GameObject tPanel = CreateMenuElementBackground(m_InGameElement, EBackground.Large);
		// BG and Highlight are kept so that UpdateCoinsText can add them to the highlighter when
		// coins run out, and so that Leave can remove them and restore their base color.
		m_BackToGameBG = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(tPanel, "BG");
		m_BackToGameBG.IsValid("BG");
		m_BackToGameHighlight = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(tPanel, "Highlight");
		m_BackToGameHighlight.IsValid("Highlight");
		tBtnTextMesh = m_InGameElement.Element.VisualElement;
		tBtnTextMesh.formatting = true;
		tBtnTextMesh.wordWrapWidth = c_BackButtonWordWrap;
		
		// Shop button
		GameObject tShopSprite = AssetManager.Instance.InstantiatePrefab(c_PathToShopButton, Root);
		SetupMenuElementSprite(tShopSprite.transform, OnShopBtnPressed, c_ShopButtonPos, 90, c_LasersButtonPosY);
		// Shop button glow
		m_ShopGlow = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(tShopSprite, "ShopGlow");
		m_ShopGlow.color = Constants.INTERFACE_GLOW_COLOR_MENU;

		// Debug level max button
		m_FirstDebugElementIdx = (byte)m_MenuElements.Count;
		CreateMenuElement("LevelMax", c_LevelMaxButtonPos, Color.white, 1f, 0, c_BtnTouchedThreshold, OnLevelMaxBtnPressed);

		// Credits
		m_CreditsTxtMesh = tk2dExtension.InstantiateTk2dTextMesh("Credits", Root, c_CreditsTxtPos);
		// Starts empty. UpdateCoinsText fills the text on every Enter and after every purchase.
		m_CreditsTxtMesh.SetupTk2dTextMesh(string.Empty, Color.green, 1.2f);

		// Equip Selection System
		EvolutionSystem tEvolutionSystem = GameManager.Instance.Evolution;
		UpgradeSystem tUpgradeSystem = GameManager.Instance.Upgrades;

		// Lists initialization
		m_MenuUnlockableLasers			= new IMenuElement[c_LasersCount * (c_LevelsPerItem + 1)];
		m_MenuUnlockableWeapons			= new IMenuElement[c_WeaponsCount * (c_LevelsPerItem + 1)];
		m_MenuUnlockableFieldItems		= new IMenuElement[c_FieldItemsCount * (c_LevelsPerItem + 1)];
		m_MenuUnlockableEnergies		= new IMenuElement[(c_EnergyBarsCount + 1) * 2];
		m_MenuProductionWeapons			= new IMenuItemProduction[c_WeaponsCount];
		m_MenuProductionFieldItems		= new IMenuItemProduction[c_FieldItemsCount];

		// Texts
		string tStockTxt = JalbeVio.Localization.GetLocalizedText("Stock");
		string tLevelsTxt = JalbeVio.Localization.GetLocalizedText("Levels");
		
		// Lasers		
		Transform tLasersRootTransform = m_LasersRootGO.transform;
		
		// Levels label
		tk2dTextMesh tLevelsLabel = tk2dExtension.InstantiateTk2dTextMesh("Levels", tLasersRootTransform, c_LevelsTxtPos);
		tLevelsLabel.SetupTk2dTextMesh(tLevelsTxt, Color.white, 1.2f);
		
		// Centers the column of icons on y 355. For 7 lasers the start is 355 + 100*6/2 = 655, so
		// CreateIcon places them at 655, 555, and so on down to 55.
		const float tLasersIconStartY = c_IconPosYMiddle + c_IconDecalY * (c_LasersCount - 1) / 2;
		byte tLaserIdx = 0;
		while (tLaserIdx < c_LasersCount)
		{
			Laser.ELaserType tLaserType = (Laser.ELaserType)tLaserIdx;
			string tElementName = tLaserType.ToString();
			CreateIcon(tEvolutionSystem, m_MenuUnlockableLasers, null, tLasersRootTransform, Equipment.EEquipmentType.Laser, tLaserIdx, tElementName, tLasersIconStartY);
			++tLaserIdx;
		}

		// Weapons		
		Transform tWeaponsRootTransform = m_WeaponsRootGO.transform;
		
		// Levels label
		tLevelsLabel = tk2dExtension.InstantiateTk2dTextMesh("Levels", tWeaponsRootTransform, c_LevelsTxtPos);
		tLevelsLabel.SetupTk2dTextMesh(tLevelsTxt, Color.white, 1.2f);
		
		// Stock label
		tLevelsLabel = tk2dExtension.InstantiateTk2dTextMesh("Stock", tWeaponsRootTransform, c_StockTxtPos);
		tLevelsLabel.SetupTk2dTextMesh(tStockTxt, Color.white, 1.2f);
		
		// With 6 weapons the start is 355 + 100*5/2 = 605, giving rows at 605 down to 105. The
		// field item column below uses the same figures.
		const float tWeaponsIconStartY = c_IconPosYMiddle + c_IconDecalY * (c_WeaponsCount - 1) / 2;
		byte tWeaponIdx = 0;
		while (tWeaponIdx < c_WeaponsCount)
		{
			Weapon.EWeaponType tWeaponType = (Weapon.EWeaponType)tWeaponIdx;
			string tElementName = tWeaponType.ToString();
			CreateIcon(tEvolutionSystem, m_MenuUnlockableWeapons, m_MenuProductionWeapons, tWeaponsRootTransform, Equipment.EEquipmentType.Weapon, tWeaponIdx, tElementName, tWeaponsIconStartY);
			++tWeaponIdx;
		}
		
		// Field items		
		Transform tFieldItemsRootTransform = m_FieldItemsRootGO.transform;
		
		// Levels label
		tLevelsLabel = tk2dExtension.InstantiateTk2dTextMesh("Levels", tFieldItemsRootTransform, c_LevelsTxtPos);
		tLevelsLabel.SetupTk2dTextMesh(tLevelsTxt, Color.white, 1.2f);
		
		// Stock label
		tLevelsLabel = tk2dExtension.InstantiateTk2dTextMesh("Stock", tFieldItemsRootTransform, c_StockTxtPos);
		tLevelsLabel.SetupTk2dTextMesh(tStockTxt, Color.white, 1.2f);
		
		const float tFieldItemsIconStartY = c_IconPosYMiddle + c_IconDecalY * (c_FieldItemsCount - 1) / 2;
		byte tFieldItemIdx = 0;
		while (tFieldItemIdx < c_FieldItemsCount)
		{
			FieldItem.EFieldItemType tFieldItemType = (FieldItem.EFieldItemType)tFieldItemIdx;
			string tElementName = tFieldItemType.ToString();
			CreateIcon(tEvolutionSystem, m_MenuUnlockableFieldItems, m_MenuProductionFieldItems, tFieldItemsRootTransform, Equipment.EEquipmentType.FieldItem, tFieldItemIdx, tElementName, tFieldItemsIconStartY);
			++tFieldItemIdx;
		}
		
		// Energy		
		Transform tEnergyRootTransform = m_EnergyRootGO.transform;
		
		// The start is 400 + 130*2/2 = 530. The bars sit at 530 and 400, and the battery row, at
		// index 2, sits at 270.
		const float tEnergiesIconStartY = c_IconEnergyPosYMiddle + c_IconEnergyDecalY * c_EnergyBarsCount / 2;
		byte tEnergyIdx = 0;
		while (tEnergyIdx < c_EnergyBarsCount)
		{
			EnergySystem.EEnergyValueType tEnergyType = (EnergySystem.EEnergyValueType)tEnergyIdx;
			string tElementName = tEnergyType.ToString();
			CreateBar(tEvolutionSystem, tUpgradeSystem, m_MenuUnlockableEnergies, OnUnlockableElementBtnPressed, tEnergyRootTransform, tEnergyIdx, tElementName, tEnergiesIconStartY);
			++tEnergyIdx;
		}
		// tEnergyIdx equals c_EnergyBarsCount (2) after the loop, so the battery takes slot 2 and
		// its help button takes slot 3.
		CreateConsumable(m_MenuUnlockableEnergies, OnNuclearBatteryBtnPressed, tEnergyRootTransform, tEnergyIdx, "NuclearBattery", tEnergiesIconStartY);

		// Activate default section (none)
		ActivateLasersSection(false);
		ActivateWeaponsSection(false);
		ActivateFieldItemsSection(false);
		ActivateEnergySection(false);
	}
	#endregion

	#region State
	/// <summary>
	/// Sets the highlight alpha, resyncs evolution data, shows the Lasers section and refreshes the
	/// coins. It then hides whichever back button does not match where the player came from.
	/// </summary>
	public override void Enter()
	{
		base.Enter();
		
		// Set menu glow values
		Highlighter tHighlighter = m_Owner.GetHighlighter();
		// Sets the menu glow alpha as both the default and the maximum highlight.
		tHighlighter.DefaultHighlight = tHighlighter.MaxHighlight = Constants.INTERFACE_GLOW_COLOR_MENU.a;
		
		// Refresh equipment and player infos
		m_Owner.Evolution.SyncInfos();

		// Default section to open
		SetSelectedSection(Equipment.EEquipmentType.Laser);
		
		// Refresh the coins field
		UpdateCoinsText();

		// Take into account in game or main menu pages
		GameFSM tFSM = (GameFSM)m_Owner.GetFSM();
		// The flag is changed only when arriving from EarthMapState or MainMenuState. From any
		// other state, such as ShopState, it keeps the value stored on an earlier Enter.
		if (tFSM.ComesFrom<EarthMapState>())
		{
			SetBool(EBools.ComesFromMainMenu, false);
		}
		else if (tFSM.ComesFrom<MainMenuState>())
		{
			SetBool(EBools.ComesFromMainMenu, true);
		}
		// Only one of the two back buttons is left active. Main menu goes with the Back button,
		// and the mission path goes with BackToGame.
		if (!IsBool(EBools.ComesFromMainMenu))
		{
			// Entering from mission
			m_MainMenuElement.Activate(false);
		}
		else
		{
			// Enter from main menu
			m_InGameElement.Activate(false);
		}

		// Check if cheat can be used
		if (!m_Owner.IsDebug)
		{
			// Deactivates the LevelMax button and any element created after it.
			for (int tMenuIdx = m_FirstDebugElementIdx; tMenuIdx < m_MenuElements.Count; ++tMenuIdx)
			{// Disabling debug button
				m_MenuElements[tMenuIdx].Activate(false);
			}
		}

		// Start music
		m_Owner.SoundConfig.PlayMusic(SoundConfig.EAmbient.Menu);
	}

	// Routine per frame call.
	public override void Update()
	{
		base.Update();

		if (m_Owner.PopupOK.IsVisible) return;
	}

	public override void OnEscape()
	{
		// While the OK popup is visible, Escape is ignored. Otherwise it always returns to the
		// main menu, whichever back button is shown.
		if (m_Owner.PopupOK.IsVisible) return;

		AskForNewState<MainMenuState>();
	}
	
	// Exit event handler.
	public override void Leave()
	{
		base.Leave();
		
		// Deactivate current section
		ActivateLasersSection(false);
		ActivateWeaponsSection(false);
		ActivateFieldItemsSection(false);
		ActivateEnergySection(false);

		// Remove glow
		Highlighter tHighlighter = m_Owner.GetHighlighter();
		tHighlighter.Remove(m_ShopGlow);
		tHighlighter.Remove(m_BackToGameBG);
		tHighlighter.Remove(m_BackToGameHighlight);
		
		// Put shop button back to normal color
		m_ShopGlow.color = Constants.INTERFACE_GLOW_COLOR_MENU;
		m_BackToGameBG.color = Constants.INTERFACE_GLOW_COLOR_BASE;
		m_BackToGameHighlight.color = Constants.INTERFACE_GLOW_COLOR_BASE;
	}
	#endregion

	#region Touchable
	/// <summary>
	/// Extends the base registration to every slot of the six section arrays. Those elements are
	/// created by this class rather than through CreateMenuElement.
	/// </summary>
	protected override void RegisterElementsAsTouchable(bool b)
	{
		base.RegisterElementsAsTouchable(b);
		
		for (int tLaserIdx = 0; tLaserIdx < m_MenuUnlockableLasers.Length; ++tLaserIdx)
		{
			m_MenuUnlockableLasers[tLaserIdx].RegisterTouchable(b);
		}
		for (int tWeaponIdx = 0; tWeaponIdx < m_MenuUnlockableWeapons.Length; ++tWeaponIdx)
		{
			m_MenuUnlockableWeapons[tWeaponIdx].RegisterTouchable(b);
		}
		for (int tFieldItemIdx = 0; tFieldItemIdx < m_MenuUnlockableFieldItems.Length; ++tFieldItemIdx)
		{
			m_MenuUnlockableFieldItems[tFieldItemIdx].RegisterTouchable(b);
		}
		for (int tEnergyIdx = 0; tEnergyIdx < m_MenuUnlockableEnergies.Length; ++tEnergyIdx)
		{
			m_MenuUnlockableEnergies[tEnergyIdx].RegisterTouchable(b);
		}
		for (int tWeaponIdx = 0; tWeaponIdx < m_MenuProductionWeapons.Length; ++tWeaponIdx)
		{
			m_MenuProductionWeapons[tWeaponIdx].RegisterTouchable(b);
		}
		for (int tFieldItemIdx = 0; tFieldItemIdx < m_MenuProductionFieldItems.Length; ++tFieldItemIdx)
		{
			m_MenuProductionFieldItems[tFieldItemIdx].RegisterTouchable(b);
		}
	}
	#endregion

	#region GUI
	private GameObject CreateRootFor(string name)
	{
		// The root is placed at world zero before it is parented to Root.
		return new GameObject(name) { transform = {position = Vector3.zero, parent = Root} };
	}

	/// <summary>
	/// Instantiates one upgrade item prefab and wires its parts: icon sprite, help button,
	/// localized name, the c_LevelsPerItem level buttons and, for weapons and field items only, a
	/// stock buy button. Each part is looked up by child name and skipped when IsValid fails.
	/// </summary>
	private void CreateIcon(EvolutionSystem evolutionSystem, IMenuElement[] unlockablesList, IMenuItemProduction[] itemProductionList, Transform root, Equipment.EEquipmentType equipType, int idx, string name, float startY)
	{
		// Icon
		GameObject tIcon = AssetManager.Instance.InstantiatePrefab(c_PathToUpgradeItemPrefab, root);
		// Rows step down by 100 from startY. For example, idx 2 with startY 655 lands at y 455.
		tIcon.transform.position = new Vector3(c_IconPosX, startY - idx * c_IconDecalY, c_PosZ);
		tk2dBaseSprite tIconSprite = tIcon.GetComponent<tk2dBaseSprite>();
		if (tIconSprite.IsValid("tk2dBaseSprite"))
		{
			tIconSprite.scale = c_SpriteIconScale;
			tIconSprite.SetSprite(string.Format("Bonus_{0}", name));
		}
		
		// Help button
		tk2dBaseSprite tHelpSprite = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(tIcon, c_HelpButton);
		if (tHelpSprite.IsValid(c_HelpButton))
		{
			// Help buttons fill the array from the end, so idx 0 goes in the last slot. The
			// delegate captures this call's equipType and idx.
			unlockablesList[unlockablesList.Length - idx - 1] = new MenuElement<VisualMenuElementSprite>(delegate { DisplayEquipmentTuto(equipType, idx); }, new VisualMenuElementSprite(tHelpSprite), c_BtnTouchedThreshold);
		}
		
		// Equipment name
		tk2dTextMesh tLabel = JalbeVio.Finder.FindComponent<tk2dTextMesh>(tIcon, c_LabelName);
		if (tLabel.IsValid(c_LabelName))
		{
			string tStr = Equipment.GetEquipmentName(equipType, idx);
			tLabel.SetupTk2dTextMesh(JalbeVio.Localization.GetLocalizedText(tStr));
		}
		
		// Levels
		GameObject tLevelsRootGO = JalbeVio.Finder.FindGameObject(tIcon, c_LevelRootName);
		if (tLevelsRootGO.IsValid(c_LevelRootName))
		{
			for (int tLevelBitIdx = 0; tLevelBitIdx < c_LevelsPerItem; ++tLevelBitIdx)
			{
				// The level sprites are found as children named Level1, Level2 and Level3.
				string tSearchName = "Level" + (tLevelBitIdx + 1);
				tk2dBaseSprite tLevelSpriteComponent = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(tLevelsRootGO, tSearchName);
				if (tLevelSpriteComponent.IsValid(tSearchName))
				{
					IUnlockableElement tUnlockableElement = evolutionSystem.GetUnlockableElement(equipType, idx, tLevelBitIdx + 1);
					// Level bit 0..2 maps to evolution level 1..3 and to slot idx*3 + bit. For
					// example, weapon 4 level 2 goes to slot 13.
					unlockablesList[idx * c_LevelsPerItem + tLevelBitIdx] = new MenuUnlockableElement<VisualMenuElementSprite>(OnUnlockableElementBtnPressed, new VisualMenuElementSprite(tLevelSpriteComponent), c_BtnTouchedThreshold, tUnlockableElement, Constants.COLOR_PRESSED, Constants.COLOR_UNLOCKED, Color.black);
				}
			}
		}
		
		// Production
		GameObject tProductionRootGO = JalbeVio.Finder.FindGameObject(tIcon, c_ProductionRootName);
		if (tProductionRootGO.IsValid(c_ProductionRootName))
		{
			// Lasers pass a null production list, so their production root is destroyed.
			if (itemProductionList != null)
			{
				// Stock number
				tLabel = JalbeVio.Finder.FindComponent<tk2dTextMesh>(tProductionRootGO, c_LabelName);
				if (tLabel.IsValid(c_LabelName))
				{
					// Placeholder stock text. The label is passed to MenuItemProduction.
					tLabel.SetupTk2dTextMesh("0");
				}
				
				// Stock Button
				tk2dBaseSprite tStockSprite = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(tProductionRootGO, c_BtnName);
				if (tStockSprite.IsValid(c_BtnName))
				{
					// The production slot index equals the item index, matching
					// EquipmentIdxForType in OnUnlockableElementPurchaseConfirmed.
					itemProductionList[idx] = new MenuItemProduction<VisualMenuElementSprite>(OnItemProductionBtnPressed, new VisualMenuElementSprite(tStockSprite), tLabel, c_BtnTouchedThreshold, GameManager.Instance.Equipments.GetItem(equipType, idx), Constants.COLOR_PRESSED, Constants.INTERFACE_GLOW_COLOR_MENU, Color.black);
				}
			}
			else
			{
				Object.Destroy(tProductionRootGO);
			}
		}
	}
	
	/// <summary>
	/// Builds one energy bar row: the bar sprite, a help sprite offset to its left, a "+" button
	/// tied to the bar's next unlock level, and a localized name.
	/// </summary>
	private static void CreateBar(EvolutionSystem evolutionSystem, UpgradeSystem upgradeSystem, IMenuElement[] unlockablesList, System.Action<IUnlockableElement> onPressedEvent, Transform root, int idx, string name, float startY)
	{
		AssetManager tAssetManager = AssetManager.Instance;
		
		// Bar
		tk2dBaseSprite tBarSprite = tAssetManager.InstantiateResource<tk2dBaseSprite>(c_PathToInterfaceSpriteBarPrefab);
		tBarSprite.transform.parent = root;
		tBarSprite.transform.position = new Vector3(c_IconPosX, startY - idx * c_IconEnergyDecalY, c_PosZ);
		tBarSprite.scale = c_SpriteIconScale;
		tBarSprite.SetSprite(string.Format("Bonus_{0}", name));
		
		// Help button
		tk2dBaseSprite tHelpSprite = tAssetManager.InstantiateResource<tk2dBaseSprite>(c_PathToInterfaceSpritePrefab);
		tHelpSprite.transform.parent = root;
		// Offset by (-50, -3) from the bar, so the help button sits to the left of the bar and
		// slightly lower.
		tHelpSprite.transform.position = tBarSprite.transform.position + c_HelpDecal;
		tHelpSprite.scale = c_SpriteHelpScale;
		tHelpSprite.SetSprite(c_HelpButton);
		unlockablesList[unlockablesList.Length - idx - 1] = new MenuElement<VisualMenuElementSprite>(DisplayEnergyTuto, new VisualMenuElementSprite(tHelpSprite), c_BtnTouchedThreshold);
		
		// Get bar current level
		int tLevel = upgradeSystem.GetLevelOfEnergy(idx) + 1;
		if (tLevel > c_MaxUnlockableLevel) --tLevel;
		
		// +
		tk2dBaseSprite tBtnSprite = JalbeVio.Finder.FindComponent<tk2dBaseSprite>(tBarSprite.transform, c_BtnName);
		if (tBtnSprite.IsValid(c_BtnName))
		{
			IUnlockableElement tUnlockablElement = evolutionSystem.GetUnlockableElement(Equipment.EEquipmentType.Energy, idx, tLevel);
			// The bar's "+" button goes in slot idx, and its help button sits in the mirrored slot
			// from the end.
			unlockablesList[idx] = new MenuUnlockableElementBar<VisualMenuElementSprite>(onPressedEvent, new VisualMenuElementSprite(tBtnSprite), c_BtnTouchedThreshold, tUnlockablElement, Constants.COLOR_PRESSED, Constants.INTERFACE_GLOW_COLOR_MENU, Color.black);
		}
		
		// Energy name
		tk2dTextMesh tLabel = JalbeVio.Finder.FindComponent<tk2dTextMesh>(tBarSprite.transform, c_LabelName);
		if (tLabel.IsValid(c_LabelName))
		{
			tLabel.SetupTk2dTextMesh(JalbeVio.Localization.GetLocalizedText(name));
		}
	}
	
	/// <summary>
	/// Builds the nuclear battery row: the icon, a help button, the stock count and name texts, and
	/// a buy button. The two texts and the button are also kept in fields so the Energy section can
	/// refresh them.
	/// </summary>
	private void CreateConsumable(IMenuElement[] unlockablesList, System.Action onPressedEvent, Transform root, int idx, string name, float startY)
	{
		AssetManager tAssetManager = AssetManager.Instance;
		
		// Bar
		tk2dBaseSprite tBarSprite = tAssetManager.InstantiateResource<tk2dBaseSprite>(c_PathToInterfaceSpritePrefab);
		tBarSprite.transform.parent = root;
		Vector3 tBarPos = new Vector3(c_IconPosX, startY - idx * c_IconEnergyDecalY, c_PosZ);
		tBarSprite.transform.position = tBarPos;
		tBarSprite.SetSprite(name);
		
		// Help button
		tk2dBaseSprite tHelpSprite = tAssetManager.InstantiateResource<tk2dBaseSprite>(c_PathToInterfaceSpritePrefab);
		tHelpSprite.transform.parent = root;
		tHelpSprite.transform.position = tBarSprite.transform.position + c_HelpDecal;
		tHelpSprite.scale = c_SpriteHelpScale;
		tHelpSprite.SetSprite(c_HelpButton);
		unlockablesList[unlockablesList.Length - idx - 1] = new MenuElement<VisualMenuElementSprite>(DisplayNuclearBatteryTuto, new VisualMenuElementSprite(tHelpSprite), c_BtnTouchedThreshold);
		
		// Stock number
		m_PlayerNuclearBatteriesTxtMesh = tk2dExtension.InstantiateTk2dTextMesh("NuclearBatteries", tBarSprite.transform, tBarSprite.transform.position);
		m_PlayerNuclearBatteriesTxtMesh.SetupTk2dTextMesh("00", Color.white, 1f, TextAnchor.MiddleLeft);
		m_PlayerNuclearBatteriesTxtMesh.transform.localPosition = c_NuclearBatteriesTxtLocalPos;
		
		// Stock name
		m_NuclearBatteriesLabelTxtMesh = tk2dExtension.InstantiateTk2dTextMesh("NuclearBatteriesLabel", tBarSprite.transform, tBarSprite.transform.position);
		m_NuclearBatteriesLabelTxtMesh.SetupTk2dTextMesh(JalbeVio.Localization.GetLocalizedText(name), Color.white, 1f, TextAnchor.MiddleLeft);
		m_NuclearBatteriesLabelTxtMesh.transform.localPosition = c_NuclearBatteriesLabelLocalPos;
		
		// +
		tk2dBaseSprite tBtnSprite = tAssetManager.InstantiateResource<tk2dBaseSprite>(c_PathToButton5);
		tBtnSprite.transform.parent = tBarSprite.transform;
		// The buy button sits 405 units right of the battery icon, on the same row.
		tBtnSprite.transform.position = new Vector3(tBarPos.x + c_ConsumablesBtnDecalX, tBarPos.y, tBarPos.z);
		m_NuclearBatteryButton5 = new MenuElement<VisualMenuElementSprite>(onPressedEvent, new VisualMenuElementSprite(tBtnSprite), c_BtnTouchedThreshold, Constants.COLOR_PRESSED);
		unlockablesList[idx] = m_NuclearBatteryButton5;
	}
	
	/// <summary>
	/// Shows the coin count in green, or in red at zero.
	/// </summary>
	private void UpdateCoinsText()
	{
		byte tCoins = m_Owner.PlayerCoins;
		Color tColor = tCoins == 0 ? Color.red : Color.green;
		string tStr = string.Format("{0} : {1}", JalbeVio.Localization.GetLocalizedText("Coins"), tCoins.ToString());
		m_CreditsTxtMesh.SetupTk2dTextMesh(tStr, tColor);

		// Check if some interface glow should be applied
		if (m_Owner.PlayerCoins == 0)
		{
			Highlighter tHighlighter = m_Owner.GetHighlighter();
			tHighlighter.Add(m_ShopGlow);
			if (m_InGameElement.Element.Activated)
			{
				tHighlighter.Add(m_BackToGameBG);
				tHighlighter.Add(m_BackToGameHighlight);
			}
		}
	}
	
	/// <summary>
	/// Exactly one section is shown. The others are deactivated, and their section buttons get
	/// their selection children shown again.
	/// </summary>
	private void ActivateSelectedSection()
	{
		ActivateLasersSection(m_SelectedSection == Equipment.EEquipmentType.Laser);
		ActivateWeaponsSection(m_SelectedSection == Equipment.EEquipmentType.Weapon);
		ActivateFieldItemsSection(m_SelectedSection == Equipment.EEquipmentType.FieldItem);
		ActivateEnergySection(m_SelectedSection == Equipment.EEquipmentType.Energy);
	}

	/// <summary>
	/// Returns true only when every bit of b is set.
	/// </summary>
	private bool IsBool(EBools b)
	{
		return (m_BoolsMask & (byte)b) == (byte)b;
	}

	private void SetBool(EBools b, bool value)
	{
		if (value)
		{// Add
			m_BoolsMask |= (byte)b;
		}
		else
		{// Remove
			// Clears only the bits of b and leaves the other flags as they were.
			m_BoolsMask &= (byte)(~(byte)b);
		}
	}
	
	/// <summary>
	/// Toggles every child of the element object's first child. Callers pass !b, so these children
	/// are hidden while the section is open.
	/// </summary>
	private static void ColorSelection(IMenuElement elmt, bool b)
	{
		Transform tChildrenContainer = elmt.IElement.Obj.transform.GetChild(0);
		foreach (Transform tChild in tChildrenContainer)
		{
			tChild.gameObject.SetActive(b);
		}
	}
	
	private void ActivateLasersSection(bool b)
	{
		m_LasersRootGO.SetActive(b);

		// Disable selection
		IMenuElement tMenuElement = m_MenuElements[(int)Equipment.EEquipmentType.Laser];
		ColorSelection(tMenuElement, !b);

		for (int tIdx = 0; tIdx < m_MenuUnlockableLasers.Length; ++tIdx)
		{
			m_MenuUnlockableLasers[tIdx].Activate(b);
		}
	}
	
	private void ActivateWeaponsSection(bool b)
	{
		m_WeaponsRootGO.SetActive(b);
		
		// Disable selection
		IMenuElement tMenuElement = m_MenuElements[(int)Equipment.EEquipmentType.Weapon];
		ColorSelection(tMenuElement, !b);
		
		for (int tIdx = 0; tIdx < m_MenuProductionWeapons.Length; ++tIdx)
		{
			m_MenuProductionWeapons[tIdx].Activate(b);
		}
		for (int tIdx = 0; tIdx < m_MenuUnlockableWeapons.Length; ++tIdx)
		{
			m_MenuUnlockableWeapons[tIdx].Activate(b);
		}
	}
	
	private void ActivateFieldItemsSection(bool b)
	{
		m_FieldItemsRootGO.SetActive(b);
		
		// Disable selection
		IMenuElement tMenuElement = m_MenuElements[(int)Equipment.EEquipmentType.FieldItem];
		ColorSelection(tMenuElement, !b);
		
		for (int tIdx = 0; tIdx < m_MenuProductionFieldItems.Length; ++tIdx)
		{
			m_MenuProductionFieldItems[tIdx].Activate(b);
		}
		for (int tIdx = 0; tIdx < m_MenuUnlockableFieldItems.Length; ++tIdx)
		{
			m_MenuUnlockableFieldItems[tIdx].Activate(b);
		}
	}
	
	private void ActivateEnergySection(bool b)
	{
		m_EnergyRootGO.SetActive(b);
		
		// Disable selection
		IMenuElement tMenuElement = m_MenuElements[(int)Equipment.EEquipmentType.Energy - 1]; // the fourth section button: Energy follows EquipmentsCount in the enum
		ColorSelection(tMenuElement, !b);
		
		for (int tIdx = 0; tIdx < m_MenuUnlockableEnergies.Length; ++tIdx)
		{
			m_MenuUnlockableEnergies[tIdx].Activate(b);
		}
		
		// Nuclear battery stock
		if (b)
		{
			// Nuclear battery stock
			m_PlayerNuclearBatteriesTxtMesh.SetupTk2dTextMesh(m_Owner.NuclearBatteriesCount.ToString("D2"));
			// The buy button base color is set to black when coins are below the price of 2.
			m_NuclearBatteryButton5.ColorBase = m_Owner.PlayerCoins >= c_NuclearBatteriesPrice ? Constants.INTERFACE_GLOW_COLOR_MENU : Color.black;
		}
	}

	/// <summary>
	/// Stores the section and immediately reshows the sections, so every selection change refreshes
	/// element states.
	/// </summary>
	private void SetSelectedSection(Equipment.EEquipmentType selection)
	{
		m_SelectedSection = selection;
		ActivateSelectedSection();
	}
	
	private void OnLasersBtnPressed()
	{
		SetSelectedSection(Equipment.EEquipmentType.Laser);
	}
	
	private void OnWeaponsBtnPressed()
	{
		SetSelectedSection(Equipment.EEquipmentType.Weapon);
	}
	
	private void OnFieldItemsBtnPressed()
	{
		SetSelectedSection(Equipment.EEquipmentType.FieldItem);
	}
	
	private void OnEnergyBtnPressed()
	{
		SetSelectedSection(Equipment.EEquipmentType.Energy);
	}
	
	/// <summary>
	/// Debug cheat that taps every level button in the three equipment sections, then repeatedly
	/// taps each energy bar. The flag makes each tap unlock without a popup.
	/// </summary>
	private void OnLevelMaxBtnPressed()
	{
		SetBool(EBools.IsLevelingMaxByCheat, true);
		// Lasers
		for (int tIdx = 0; tIdx < m_MenuUnlockableLasers.Length - c_LasersCount; ++tIdx)
		{
			m_MenuUnlockableLasers[tIdx].OnTapped();
		}
		
		// Weapons
		for (int tIdx = 0; tIdx < m_MenuUnlockableWeapons.Length - c_WeaponsCount; ++tIdx)
		{
			m_MenuUnlockableWeapons[tIdx].OnTapped();
		}

		// Field items
		for (int tIdx = 0; tIdx < m_MenuUnlockableFieldItems.Length - c_FieldItemsCount; ++tIdx)
		{
			m_MenuUnlockableFieldItems[tIdx].OnTapped();
		}

		// Energy
		for (int tIdx = 0; tIdx < c_EnergyBarsCount; ++tIdx)
		{
			IMenuUnlockableElement tIElement = (IMenuUnlockableElement)m_MenuUnlockableEnergies[tIdx];
			IUnlockableElement tUnlockedElement = tIElement.UnlockedElement;
			while (tUnlockedElement.Level <= c_MaxUnlockableLevel && !tUnlockedElement.IsUnlocked)
			{
				tIElement.OnTapped();
			}
		}

		// Refresh menu interface to take new values into account
		ActivateSelectedSection();
		SetBool(EBools.IsLevelingMaxByCheat, false);
	}
	
	// Event handler for button 'BuyLab/Upgrade'
	private void OnUnlockableElementBtnPressed(IUnlockableElement element)
	{
		if (element.IsUnlocked)
		{
			if (m_Owner.IsDebug && !IsBool(EBools.IsLevelingMaxByCheat))
			{
				this.OnDebugLockElement(element);
			}
		}
		else if (!element.IsUnlockable())
		{// Prerequisites -> warning
			OpenPopupOk(element.GetPrerequisitesStr());
		}
		else
		{// Unlock equipment feature etc..., for real currency or temporarily if debug
			if (IsBool(EBools.IsLevelingMaxByCheat))
			{
				OnUnlockableElementPurchaseConfirmed(element);
			}
			else
			{
				// The element is passed as the popup parameter and comes back as parameters[0] in
				// the confirm handler.
				OpenPopupYN(element.GetPurchaseStr(), OnUnlockableElementPurchaseConfirmed, element);
			}
		}
	}
	// Event handler for a confirmed unlock
	private void OnUnlockableElementPurchaseConfirmed(params object[] parameters)
	{
		if (parameters == null || parameters.Length == 0)
		{
			XKLog.Log("Error", "UpgradeTreeState::OnUnlockableElementPurchaseConfirmed: no parmeters provided!");
			return;
		}
		IUnlockableElement tElement = parameters[0] as IUnlockableElement;
		if (tElement == null)
		{
			XKLog.Log("Error", "UpgradeTreeState::OnUnlockableElementPurchaseConfirmed: the provided parmeter is null or of invalid type!");
			return;
		}
		
		// Unlock
		tElement.Unlock();

		// Update data
		UpdateCoinsText();
		
		// Inform the sections that it should activate menu items according to unlock status
		ActivateSelectedSection();

		// If the element was a weapon or a field item, inform the production array that it should activate/desactivate available stock
		if (tElement.Level == 0)
		{// A new weapon or field item has been unlocked, inform production item that they can now be displayed
			if (tElement.EquipmentType == Equipment.EEquipmentType.Weapon)
			{
				m_MenuProductionWeapons[tElement.EquipmentIdxForType].UpdateLocking();
			}
			else if (tElement.EquipmentType == Equipment.EEquipmentType.FieldItem)
			{
				m_MenuProductionFieldItems[tElement.EquipmentIdxForType].UpdateLocking();
			}
		}
	}
	
	/// <summary>
	/// Builds the name "Tuto_" followed by the equipment name for the item.
	/// </summary>
	private static void DisplayEquipmentTuto(Equipment.EEquipmentType equipType, int idx)
	{
		string tutoName = string.Format("{0}{1}", "Tuto_", Equipment.GetEquipmentName(equipType, idx));
		DisplayTuto(tutoName);
	}
	
	private static void DisplayEnergyTuto()
	{
		string tutoName = "Tuto_EnergyBars";
		DisplayTuto(tutoName);
	}
	
	private static void DisplayNuclearBatteryTuto()
	{
		string tutoName = "Tuto_NuclearBattery";
		DisplayTuto(tutoName);
	}
	
	private static void DisplayTuto(string tutoName)
	{
		TutorialManager.Instance.DisplayTutorialFor(tutoName, false);
	}
	
	/// <summary>
	/// Relocks the element, then refreshes the sections so the button shows it as locked.
	/// </summary>
	private void OnDebugLockElement(IUnlockableElement element)
	{
		element.DebugLock();
		ActivateSelectedSection();
	}

	private void OnItemProductionBtnPressed(Item item)
	{
		// The OK popups cover a level that is still locked, a full stock and a lack of coins. Any
		// other validity opens the purchase prompt.
		switch (item.GetEConsumableValidity())
		{
			case Item.EConsumableValidity.LevelRequired:
				OpenPopupOk(JalbeVio.Localization.GetLocalizedText("LockedItem"));
				break;
			case Item.EConsumableValidity.FullStock:
				OpenPopupOk(JalbeVio.Localization.GetLocalizedText("FullStock"));
				break;
			case Item.EConsumableValidity.CoinsRequired:
				OpenPopupOk(string.Format(JalbeVio.Localization.GetLocalizedText("NotEnoughCoins"), item.Price.ToString()));
				break;
			// The prompt is the localized BuyFor format filled with "Stock <item name>" and the
			// price.
			default:
				string tStockTxt = JalbeVio.Localization.GetLocalizedText("Stock");
				string tItemTxt = JalbeVio.Localization.GetLocalizedText(Equipment.GetEquipmentName(item.EquipmentType, item.EquipmentIdxForType));
				string tItemStockStr = string.Format("{0} {1}", tStockTxt, tItemTxt);
				string tBuyForTxt = JalbeVio.Localization.GetLocalizedText("BuyFor");
				string tPromptStr = string.Format(tBuyForTxt, tItemStockStr, item.Price.ToString());
				OpenPopupYN(tPromptStr, OnItemProductionPurchaseConfirmed, item);
				break;
		}
	}
	
	// Event handler for a confirmed item purchase
	private void OnItemProductionPurchaseConfirmed(object[] parameters)
	{
		if (parameters == null || parameters.Length == 0)
		{
			XKLog.Log("Error", "UpgradeTreeState::OnItemProductionPurchaseConfirmed: no parmeters provided!");
			return;
		}
		Item tItem = parameters[0] as Item;
		if (tItem == null)
		{
			XKLog.Log("Error", "UpgradeTreeState::OnItemProductionPurchaseConfirmed: the provided parmeter is null or of invalid type!");
			return;
		}
		
		// Decrease money if not in debug mode
		if (!m_Owner.IsDebug)
		{
			m_Owner.PlayerCoins -= tItem.Price;
		}
		
		// Buy item
		tItem.OnConsumableItemBought();
		
		string tItemName = Equipment.GetEquipmentName(tItem.EquipmentType, tItem.EquipmentIdxForType);

		//Disptach design & buisness events
		Dictionary<string, object> eventParameters = AnalyticsManager.Instance.DataBuffer;
		eventParameters.Add("ItemName", tItemName);
		eventParameters.Add("ItemLevel", tItem.Datas.CurrentLevel);
		AnalyticsManager.Instance.NewEvent("ItemBought", eventParameters);
		CalsaRaAnalytics.NewDesignEvent("ItemBought:" + tItemName);
		
		// Save to give to player later on if he leaves without playing a level, or leaves it without using more than one
		// Note that the saved value is kept if the player replays the level
		SaveManager.Instance.SetValue(string.Format("ItemStock_{0}", tItemName), tItem.AvailablesCount);
		
		// Update data
		UpdateCoinsText();
		
		// Inform the sections that it should activate menu items according to new stock
		ActivateSelectedSection();
	}
	
	private void OnNuclearBatteryBtnPressed()
	{
		// Test coins amout to buy the item
		if (m_Owner.PlayerCoins < c_NuclearBatteriesPrice)
		{
			string tNotEnoughCoinsTxt = JalbeVio.Localization.GetLocalizedText("NotEnoughCoins");
			OpenPopupOk(string.Format(tNotEnoughCoinsTxt, c_NuclearBatteriesPrice.ToString()));
			return;
		}
		
		// Check also stock
		byte tStock = m_Owner.NuclearBatteriesCount;
		// Only a stock of exactly 99 is refused. The confirm handler clamps anything over 99.
		if (tStock == c_MaxAvailableCount)
		{
			OpenPopupOk("Too much nuclear batteries");
			return;
		}
		
		string tBuyForTxt = JalbeVio.Localization.GetLocalizedText("BuyFor");
		string tNuclearBatteriesTxt = JalbeVio.Localization.GetLocalizedText("NuclearBatteries");
		// No parameter is passed. The confirm handler does not read its parameters.
		OpenPopupYN(string.Format(tBuyForTxt, tNuclearBatteriesTxt, c_NuclearBatteriesPrice.ToString()), OnNuclearBatteryPurchaseConfirmed);
	}
	
	/// <summary>
	/// Adds a pack of five batteries capped at 99, charges the price unless in debug mode, sends
	/// analytics and refreshes the displays.
	/// </summary>
	private void OnNuclearBatteryPurchaseConfirmed(object[] parameters)
	{
		// Increase player nuclear battery count
		byte tPackCount = 5;
		// The sum is computed in int before the byte cast, so a stock of 97 gives 102, which the
		// next check clamps to 99.
		byte tTotalCount = (byte)(m_Owner.NuclearBatteriesCount + tPackCount);
		if (tTotalCount > c_MaxAvailableCount) tTotalCount = c_MaxAvailableCount;
		m_Owner.NuclearBatteriesCount = tTotalCount;
		
		// Decrease money if not in debug mode
		if (!m_Owner.IsDebug)
		{
			m_Owner.PlayerCoins -= c_NuclearBatteriesPrice;
		}
		
		//Dispatch design & buisness events
		Dictionary<string, object> eventDatas = AnalyticsManager.Instance.DataBuffer;
		eventDatas.Add("Count", tPackCount);
		AnalyticsManager.Instance.NewEvent("NuclearCellBought",eventDatas);
		CalsaRaAnalytics.NewDesignEvent("NuclearCellBought:Count", tPackCount);
		
		// Update data
		UpdateCoinsText();
		
		// Inform the sections that it should activate menu items according to new stock
		ActivateSelectedSection();
		
		// Also update the nuclear batteries stock directly
		m_PlayerNuclearBatteriesTxtMesh.SetupTk2dTextMesh(tTotalCount.ToString("D2"));
	}

	private void OnInGameBtnPressed()
	{
		// Goes to InGameState, passing the localized "PleaseWait" text and true to AskForNewState.
		AskForNewState<InGameState>(JalbeVio.Localization.GetLocalizedText("PleaseWait"), true);
	}
	
	private void OnShopBtnPressed()
	{
		AskForNewState<ShopState>();
	}
	#endregion
}
