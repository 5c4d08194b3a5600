/*
 * Shows a Back button and five home-place slots, and opens one shared ChooseHomeLocationGUI for
 * the slot that is picked. The constructor creates that GUI once under Root. OnGuiLoaded builds
 * the slot buttons and enables only those that match an existing home place. Opening the GUI turns
 * off touch, puts the slots to sleep and hides the background, and the close callback undoes all
 * of that. Entering after a won level or an ad goes straight to the last home place.
 */
#define SHOP_MENU_STATE
#define CONNECT_MENU_STATE
#define NET_PROJECT
using System;
using UnityEngine;
using JalbeVio;
using CalsaRa;

public sealed class ConnectMenuState : GameMenuState
{
	#region Constants
	private const string					c_BackgroundName			= "Background";
	#endregion

	#region Z Order
	public enum								EZOrder : byte
	{
		Invalid,

		Near,
		Background,
		Far
	}
	#endregion

	#region SCG
	public enum								EConnection : byte
	{
		Disconnected,
		Connecting,
		Connected
	}
	#endregion


	private GameObject						m_Background				= null;

	#region GUI
	private readonly ChooseHomeLocationGUI	m_ChooseHomeLocationGUI		= null;
	#endregion

	#region Menu Elements
	/// <summary>
	/// Fixed at five slots; slots past the number of existing home places are shown locked.
	/// </summary>
	private MenuElement<VisualMenuElementText>[] m_ChooseHomeButtons	= new MenuElement<VisualMenuElementText>[5];
	#endregion





	public ConnectMenuState()
	{
		GameObject root				= new GameObject("Home Location GUI");
		root.transform.parent		= Root;
		m_ChooseHomeLocationGUI		= root.AddComponent<ChooseHomeLocationGUI>();
	}





	#region State
	public override void Enter()
	{
		base.Enter();
		RegisterElementsAsTouchable();
		m_Owner.SoundConfig.PlayMusic(SoundConfig.EAmbient.Menu);

		var fsm						= (GameFSM)m_Owner.GetFSM();
		// A player coming back from a won level or from an ad is sent straight to the newest home
		// place, the last index in AllHomePlaces.
		if (fsm.ComesFrom<EndLevelWinState>() == true ||
			fsm.ComesFrom<AdState>() == true)
			OnManageHomePlaceBtnPressed(HomePlace.AllHomePlaces.Count - 1);
	}
	protected override void OnGuiLoaded(GameObject root)
	{
		base.OnGuiLoaded(root);
		root.transform.parent		= Root;
		{
			// Menus
			CreateMenuElement(root, "Back", OnMainMenuBtnPressed);

			// Manage HomePlaces
			m_Owner.CreateDefaultHomePlace();
			var homePlaces			= HomePlace.AllHomePlaces;
			for (int i = 0; i < m_ChooseHomeButtons.Length; ++i)
			{
				bool hp				= i < homePlaces.Count;
				// An existing place shows its own name. Empty slot 0 shows "Home", and the other
				// empty slots show the localized pattern with a 1-based number, so i = 2 gives
				// "3".
				var name			= hp == true ? homePlaces[i].Name : i == 0 ? Localization.GetLocalizedText("Home") : string.Format(Localization.GetLocalizedText("HomePlace"), (i + 1).ToString());
				// Copy the loop variable so that each button's lambda keeps its own slot index.
				int idx				= i;
				var elmt			= CreateMenuElement(root, string.Format("ManageHomePlace{0}", i.ToString()), () => OnManageHomePlaceBtnPressed(idx), 500f);
				elmt.Element.VisualElement.SetupTk2dTextMesh(name);

				m_ChooseHomeButtons[i]	= elmt;
				ActivateMenuElement(elmt, hp);
			}
		}

		// Other
		m_Background				= Finder.FindGameObject(root, c_BackgroundName);
		if (m_Background.IsValid(c_BackgroundName) == true)
			m_Background.transform.position = new Vector3(0f, 0f, 2f);
	}
	public override void Leave()
	{
		base.Leave();
	}

	public override void OnEscape()
	{
		// Escape does nothing while either popup is visible, so it can't leave the menu from under
		// a popup.
		if (m_Owner.PopupYN.IsVisible == true ||
			m_Owner.PopupOK.IsVisible == true)
			return;
		OnMainMenuBtnPressed();
	}
	#endregion

	#region Elements Activation
	private static void							ActivateMenuElement(MenuElement<VisualMenuElementText> elmt, bool b)
	{
		// A disabled slot is put to sleep, and its BG and Highlight sprites take the locked
		// colour.
		elmt.IsSleeping				= !b;
		var bg						= Finder.FindComponent<tk2dBaseSprite>(elmt.Element.VisualElement.transform, "BG", false);
		bg.color					= b == true ? Constants.INTERFACE_GLOW_COLOR_BASE : Constants.COLOR_LOCKED;
		var selection				= Finder.FindComponent<tk2dBaseSprite>(elmt.Element.VisualElement.transform, "Highlight", false);
		selection.color				= b == true ? Constants.INTERFACE_GLOW_COLOR_BASE : Constants.COLOR_LOCKED;
	}
	private void					OnManageHomePlaceBtnPressed(int homePlaceIdx)
	{
		// Set the slot index before activating the GUI so that the GUI opens on the right home
		// place.
		m_ChooseHomeLocationGUI.HomePlaceIdx	= (short)homePlaceIdx;
		OnOpenGUI(m_ChooseHomeLocationGUI);
	}
	private void					OnOpenGUI(MenuGUIBase gui)
	{
		gui.ActivateGUI();
		gui.OnCloseGUIEvent			= () => OnCloseGUI();
		RegisterElementsAsTouchable(false);
		for (int i = 0; i < m_ChooseHomeButtons.Length; ++i)
			m_ChooseHomeButtons[i].IsSleeping	= true;
		m_Background.SetActive(false);
	}
	private void					OnCloseGUI()
	{
		RegisterElementsAsTouchable();
		var homePlaces				= HomePlace.AllHomePlaces;
		// Count the home places again, because the GUI may have created one and that unlocks the
		// next slot.
		for (int i = 0; i < m_ChooseHomeButtons.Length; ++i)
			ActivateMenuElement(m_ChooseHomeButtons[i], i < homePlaces.Count);
		m_Background.SetActive(true);
	}
	#endregion
}
