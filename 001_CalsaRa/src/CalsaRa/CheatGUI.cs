/*
 * Cheat menu panel that lets the player pick a level and toggle showing all cities, then writes
 * those choices to GameManager when the panel shuts down. OnActivation loads the current level and
 * resets the flags, and DrawGUI edits them each frame. ShutdownGUI commits them only while
 * SaveLevel is set; the deactivate button clears SaveLevel first, so shutting down that way
 * discards the edits.
 */
namespace CalsaRa
{
	using UnityEngine;
	using JalbeVio;

	public sealed class CheatGUI : MenuGUIBase
	{
		/// <summary>
		/// Flags are single bits stored in the inherited m_BoolsMask: SaveLevel is 8 and
		/// ShowAllCities is 16, both above ParentCount's 4.
		/// </summary>
		public enum ECheatGUIBools : byte
		{
			None = 0,
			ParentCount = 4, // To be always counted as a child of "MenuGUIBase"
			SaveLevel = ParentCount << 1,
			ShowAllCities = SaveLevel << 1,
		}

		private byte m_LevelsCount;
		private byte m_CurrentLevel;

		protected override void Awake()
		{
			base.Awake();

			// Cached vars
			m_LevelsCount	= (byte)MonoBehaviourPersistantSingleton<GameManager>.Instance.LevelsCount;
		}

		protected override void OnActivation()
		{
			m_CurrentLevel = MonoBehaviourPersistantSingleton<GameManager>.Instance.PlayerLevel;

			SetBool(ECheatGUIBools.SaveLevel, true);
			SetBool(ECheatGUIBools.ShowAllCities, false);
		}

		protected override void DrawGUI()
		{
			GUIStaticHelper.Title("CHEAT", true);

			if(Button("DEACTIVATE CHEAT"))
			{
				DeactivateCheat();
			}

			// Clamping keeps the level in 1..m_LevelsCount; with 10 levels, a returned 0 becomes 1
			// and 12 becomes 10.
			m_CurrentLevel = (byte)Mathf.Clamp(ChangeLevelZone("Set Level Difficulty", m_CurrentLevel), 1, m_LevelsCount);
			bool showAllCities = ToggleBox("Show all cities in world map", IsBool(ECheatGUIBools.ShowAllCities));
			SetBool(ECheatGUIBools.ShowAllCities, showAllCities);
		}

		protected override void ShutdownGUI()
		{
			base.ShutdownGUI();

			if(IsBool(ECheatGUIBools.SaveLevel))
			{
				GameManager gm = MonoBehaviourPersistantSingleton<GameManager>.Instance;

				gm.PlayerLevel			= m_CurrentLevel;
				// The next level id is one less than the chosen level: level 3 gives 2.
				gm.CheatSetNextLevelId(m_CurrentLevel - 1);

				gm.DebugShowAllCities = IsBool(ECheatGUIBools.ShowAllCities);
			}
		}

		protected override float AreaHeight
		{
			get { return 200;}
		}


		private void DeactivateCheat()
		{
			SetBool(ECheatGUIBools.SaveLevel, false);

			ShutdownGUI();

			OptionsMenuState om = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<OptionsMenuState>();
			if(om != null)
			{
				om.ActivateCheatStuff(false);
			}
		}

		private bool IsBool(ECheatGUIBools b)
		{
			return (byte)(m_BoolsMask & (byte)b) == (byte)b;
		}
		private void SetBool(ECheatGUIBools b, bool value)
		{
			if(value)
			{
				m_BoolsMask |= (byte)b;
			}
			else
			{
				m_BoolsMask &= (byte)(~(byte)b);
			}
		}
	}
}
