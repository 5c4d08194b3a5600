/*
 * An unlockable menu button with a level bar and a "Level n / 10" label. These are found as
 * siblings of the button under its parent. On activation outside debug mode, it reads the saved
 * level for the equipment and swaps in the element of the matching level. It then resizes the bar
 * and relabels it. In debug mode a tap keeps stepping the element up while it stays unlocked. The
 * element can be replaced at runtime, so UnlockedElement reflects the current level.
 */
using System;

using UnityEngine;

using JalbeVio;

public sealed class MenuUnlockableElementBar<T> : MenuUnlockableElement<T> where T : class, IVisualMenuElement
{
	#region Members
	/// <summary>
	/// One tenth of the bar per level, so level 10 fills it.
	/// </summary>
	const float		c_MaxLevelReverse	= 0.1f;
	const string	c_BarName			= "Bar";
	const string	c_LevelTextName		= "LevelText";

	readonly tk2dBaseSprite m_Bar;
	readonly tk2dTextMesh	m_LevelText;
	readonly string			m_LevelTxtBase;
	readonly float			m_MaxSizeX;
	#endregion
	
	// Constructor
	public MenuUnlockableElementBar (Action<IUnlockableElement> onPressedAction,
                                     T element,
                                     float touchedThreshold,
	                                 IUnlockableElement unlockableElement)
		: this (onPressedAction,
		        element,
		        touchedThreshold,
		        unlockableElement,
				Constants.COLOR_PRESSED,
				Constants.COLOR_UNLOCKED,
				Constants.COLOR_LOCKED)
	{}
	
	public MenuUnlockableElementBar (Action<IUnlockableElement> onPressedAction,
	                                 T element,
	                                 float touchedThreshold,
	                                 IUnlockableElement unlockableElement,
					                 Color colorPressed,
					                 Color colorUnlocked,
					                 Color colorLocked)
		: base (onPressedAction,
		        element,
		        touchedThreshold,
		        unlockableElement,
				colorPressed,
				colorUnlocked,
				colorLocked)
	{
		Transform parent = element.Obj.transform.parent;
		m_Bar = Finder.FindComponent<tk2dBaseSprite> (parent, c_BarName);
		// The bar's starting x scale is taken as its full length.
		m_MaxSizeX = m_Bar.scale.x;

		m_LevelText = Finder.FindComponent<tk2dTextMesh> (parent, c_LevelTextName);
		m_LevelTxtBase = Localization.GetLocalizedText ("Level");

		UpdateBarAndText ();
	}
	
	public override void Activate(bool b)
	{
		base.Activate (b);

		if (b)
		{
			GameManager gameManager = MonoBehaviourPersistantSingleton<GameManager>.Instance;

			if (!gameManager.IsDebug)
			{
				// The save key joins the equipment type and index with an underscore.
				string uniqueName = string.Format ("{0}_{1}", m_UnlockableElement.EquipmentType.ToString(), m_UnlockableElement.EquipmentIdxForType.ToString());
				var lvl = (byte)Singleton<SaveManager>.Instance.GetValue (uniqueName);
				// Levels below 10 are increased by one, and 10 stays 10. A saved 3 asks for the
				// level 4 element, and a saved 10 asks for level 10.
				if (lvl < 10)
				{
					lvl++;
				}

				// Only a level change fetches a new element. Otherwise the bar and label are just
				// refreshed.
				if (lvl != m_UnlockableElement.Level)
				{
					SetUnlockableElementOfLevel (lvl);
				}
				else
				{
					UpdateBarAndText ();
				}
			}
		}
	}
	
	#region Touch
	public override void OnTapped ()
	{
		base.OnTapped ();

		if (MonoBehaviourPersistantSingleton<GameManager>.Instance.IsDebug)
		{
			// Starting one below the current level makes the loop condition true on the first
			// pass.
			int prevLevel = m_UnlockableElement.Level - 1;
			
			// The loop stops when the element is no longer unlocked, or when
			// SetUnlockableElementOfLevel leaves the level unchanged, which happens past 10.
			while (m_UnlockableElement.IsUnlocked && prevLevel != m_UnlockableElement.Level)
			{
				prevLevel = m_UnlockableElement.Level;
				
				int nextLvl = m_UnlockableElement.Level + 1;
				SetUnlockableElementOfLevel (nextLvl);
			}
		}
	}
	#endregion

	protected override void UpdateColor ()
	{
		if (m_UnlockableElement.IsUnlocked)
		{
			ColorBase = m_ColorLocked;
		}
		else if (m_UnlockableElement.IsUnlockable () )
		{
			ColorBase = m_ColorUnlocked;
		}
		else
		{
			ColorBase = m_ColorLocked;
		}
	}

	/// <summary>
	/// A locked element shows one level less, so locked level 4 gives a bar at 0.3 of full length
	/// and "3 / 10". An unlocked element shows its own level and sets IsSleeping.
	/// </summary>
	void UpdateBarAndText ()
	{
		var level = (int)m_UnlockableElement.Level;
		if (!m_UnlockableElement.IsUnlocked)
		{
			level--;
		}
		else
		{
			IsSleeping = true;
		}
		
		// Update bar
		BarScaleX = m_MaxSizeX * (level * c_MaxLevelReverse);

		// Update text
		string str = string.Format ("{0} {1} / {2}", m_LevelTxtBase, level.ToString (), 10.ToString ());
		m_LevelText.SetupTk2dTextMesh (str);
	}

	/// <summary>
	/// The element is replaced only for a different level of at most 10, but the bar, label and
	/// color are refreshed in every case.
	/// </summary>
	void SetUnlockableElementOfLevel (int lvl)
	{
		if (lvl != m_UnlockableElement.Level &&
		    lvl <= 10)
		{
			m_UnlockableElement = MonoBehaviourPersistantSingleton<GameManager>.Instance.Evolution.GetUnlockableElement (m_UnlockableElement.EquipmentType, m_UnlockableElement.EquipmentIdxForType, lvl);
		}
		UpdateBarAndText ();
		UpdateColor ();
	}
	
	/// <summary>
	/// Changes only the x scale and keeps y and z.
	/// </summary>
	float BarScaleX
	{
		set
		{
			Vector3 scale = m_Bar.scale;
			scale.x = value;
			m_Bar.scale = scale;
		}
	}
}
