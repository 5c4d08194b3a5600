/*
 * A menu button for a consumable item. Its lock color and count label follow the item's state.
 * Activation refreshes both the color and the count. Tapping plays the base sound, passes the item
 * to the consumable callback and then refreshes the count. The button shows its pressed color only
 * while the item is valid.
 */
using System;

using UnityEngine;

using JalbeVio;

public class MenuItemProduction<T> : MenuUnlockableElementBase<T>, IMenuItemProduction where T : class, IVisualMenuElement
{
	#region Members
	readonly Action<Item>	m_ConsumableEvent;
	readonly Item			m_Item;
	readonly tk2dTextMesh	m_TextMesh;
	#endregion
	
	#region Constructor
	public MenuItemProduction (Action<Item> consumableEvent,
	                            T button,
	                            tk2dTextMesh text,
	                            float touchedThreshold,
	                            Item item)
		: this (consumableEvent,
				button,
				text,
				touchedThreshold,
				item,
				Constants.COLOR_PRESSED,
				Constants.COLOR_UNLOCKED,
				Constants.COLOR_LOCKED)
	{}
	
	/// <summary>
	/// The unlockable element passed to the base is the level 1 element for the item's equipment
	/// type and index, taken from the GameManager evolution data.
	/// </summary>
	public MenuItemProduction (Action<Item> consumableEvent,
	                            T button,
	                            tk2dTextMesh text,
	                            float touchedThreshold,
	                            Item item,
					            Color colorPressed,
					            Color colorUnlocked,
					            Color colorLocked)
	: base (button,
	        touchedThreshold,
	        MonoBehaviourPersistantSingleton<GameManager>.Instance.Evolution.GetUnlockableElement(item.EquipmentType, item.EquipmentIdxForType, 1),
	        colorPressed, colorUnlocked, colorLocked)
	{
		m_ConsumableEvent = consumableEvent;
		m_Item = item;
		m_TextMesh = text;
	}
	#endregion

	/// <summary>
	/// Recolors and refreshes the count on deactivation as well as activation, unlike
	/// MenuUnlockableElement.
	/// </summary>
	public override void Activate (bool b)
	{
		base.Activate (b);
		UpdateLocking ();
		UpdateItemCount ();
	}
	
	#region Touch
	public override void OnBeganTouch ()
	{
		if (m_Item.GetEConsumableValidity () == Item.EConsumableValidity.Valid)
		{
			base.OnBeganTouch ();
		}
	}
	
	/// <summary>
	/// The base action is null here, so base.OnTapped only plays the sound. The consumable callback
	/// is then invoked without a null check, so it must be set.
	/// </summary>
	public override void OnTapped ()
	{
		base.OnTapped ();
		m_ConsumableEvent(m_Item);
		UpdateItemCount ();
	}
	#endregion
	
	/// <summary>
	/// Valid items get the unlocked color and every other validity gets the locked color. The value
	/// goes through ColorBase, so releasing a touch restores it.
	/// </summary>
	public void UpdateLocking ()
	{
		ColorBase = (m_Item.GetEConsumableValidity() == Item.EConsumableValidity.Valid) ? m_ColorUnlocked : m_ColorLocked;
	}
	
	/// <summary>
	/// Shows AvailablesCount as plain text and is called again after each tap so the label follows
	/// consumption.
	/// </summary>
	void UpdateItemCount ()
	{
		m_TextMesh.SetupTk2dTextMesh (m_Item.AvailablesCount.ToString ());
	}
}
