/*
 * Drives a GPS info panel for a map location, showing a city name, main mission and bonus text,
 * and a horizontal strip of enemy icons. Awake looks up child objects by fixed names and caches
 * their components, so it has to run before any setter, because the setters use those references
 * directly. SetCityName measures the text and, if it is too wide, starts a coroutine that slides
 * it back and forth. The default position, needed scroll and current target are shared between
 * SetCityName, the coroutine and ResetCityNameScrolling. SetEnemies sorts the enemies, then clones
 * a hidden sample item per enemy into the horizontal scroller.
 */
namespace CalsaRa
{
	using static AI;
	using System.Collections;
	using System.Collections.Generic;
	using JalbeVio;
	using UnityEngine;

	public sealed class GPSButton : XKBehaviour
	{
		#region Prefab GameObject Names
		private const string c_GoButtonName            = "ButtonGo";
		private const string c_CityTextMeshName        = "CityName";
		private const string c_VerticalScrollerName    = "ScrollableArea_WindowGPS";
		private const string c_HorizontalScrollerName  = "Content/ScrollableArea_Enemies";
		private const string c_MainMissionName         = "Content/MainMissionItem/Background";
		private const string c_BonusMissionName        = "Content/MissionsBonusItem/Background";
		private const string c_BackgroundContentName   = "ContentText";
		private const string c_BackgroundTitleName     = "Name";
		private const string c_EnemyItemSampleName     = "ItemSample";
		private const string c_EnemyLayoutBaseName     = "GPS_{0}"; // ex: "GPS_HippieWhiteGreen"
		private const string c_UnknownEnemyLayoutName  = "GPS_{0}_Unknown"; // ex: "GPS_HippieWhiteGreen_Unknown"
		#endregion

		/// <summary>
		/// Limit on the city name renderer's half-width (bounds extents x); a name wider than this
		/// scrolls.
		/// </summary>
		private const  float c_MaxCityNameMeshLength = 180f;
		private const  float c_ScrollSpeed           = 35f; // unit: meter/second
		private const  float c_WaitTimeBetweenScrolls = 1f; // unit: second

		tk2dBaseSprite    m_ButtonGoSprite;
		tk2dSpriteAnimator m_ButtonGoAnimator;
		tk2dTextMesh      m_CityNameTextMesh;
		tk2dTextMesh      m_MainMissionTextMesh;
		tk2dTextMesh      m_MissionsBonusTextMesh;
		tk2dUIScrollableArea m_VerticalScroller;
		tk2dUIScrollableArea m_HorizontalScroller;
		GameObject        m_EnemyItemSample;
		Vector3           m_CityNameDefaultLocalPos;
		float             m_NeededScroll;
		float             m_TargetCityNamePosX;

		protected override void Awake()
		{
			base.Awake();

			Transform tr = Finder.FindTransform(transform, c_GoButtonName);
			if(tr.IsValid(c_GoButtonName))
			{
				m_ButtonGoSprite = tr.GetComponent<tk2dBaseSprite>();
				m_ButtonGoSprite.IsValid(c_GoButtonName);
				m_ButtonGoSprite.gameObject.layer = 13;
				m_ButtonGoAnimator = tr.GetComponent<tk2dSpriteAnimator>();
				m_ButtonGoAnimator.IsValid(c_GoButtonName);
			}

			tr = Finder.FindTransform(transform, c_CityTextMeshName);
			if(tr.IsValid(c_CityTextMeshName))
			{
				m_CityNameTextMesh = tr.GetComponent<tk2dTextMesh>();
				m_CityNameTextMesh.IsValid(c_CityTextMeshName);
				m_CityNameDefaultLocalPos = tr.localPosition;
			}
			tr = Finder.FindTransform(transform, c_VerticalScrollerName);
			if(tr.IsValid(c_VerticalScrollerName))
			{
				m_VerticalScroller = tr.GetComponent<tk2dUIScrollableArea>();
				m_VerticalScroller.IsValid(c_VerticalScrollerName);

				m_HorizontalScroller = Finder.FindComponent<tk2dUIScrollableArea>(tr, c_HorizontalScrollerName);
				if(m_HorizontalScroller.IsValid(c_HorizontalScrollerName))
				{
					// The sample is a template: it is hidden here and cloned per enemy in
					// SetEnemies, where each clone is activated again.
					m_EnemyItemSample = Finder.FindGameObject(m_HorizontalScroller.gameObject, c_EnemyItemSampleName);
					if(m_EnemyItemSample.IsValid("GPSButton.EnemyItemSample"))
					{
						m_EnemyItemSample.SetActive(false);
					}
				}

				tk2dTextMesh textMesh;
				// Mission items are searched under the vertical scroller, so they are only set up
				// when that scroller was found.
				Transform itemTr = Finder.FindTransform(tr, c_MainMissionName);
				if(itemTr.IsValid(c_MainMissionName))
				{
					m_MainMissionTextMesh = Finder.FindComponent<tk2dTextMesh>(itemTr, c_BackgroundContentName);
					m_MainMissionTextMesh.IsValid(c_BackgroundContentName);
					textMesh = Finder.FindComponent<tk2dTextMesh>(itemTr, c_BackgroundTitleName);
					if(textMesh.IsValid(c_BackgroundTitleName))
					{
						textMesh.text = string.Format(Localization.GetLocalizedText("MissionTitle"));
					}
				}

				itemTr = Finder.FindTransform(tr, c_BonusMissionName);
				if(itemTr.IsValid(c_BonusMissionName))
				{
					m_MissionsBonusTextMesh = Finder.FindComponent<tk2dTextMesh>(itemTr, c_BackgroundContentName);
					m_MissionsBonusTextMesh.IsValid(c_BackgroundContentName);
					textMesh = Finder.FindComponent<tk2dTextMesh>(itemTr, c_BackgroundTitleName);
					if(textMesh.IsValid(c_BackgroundTitleName))
					{
						textMesh.text = string.Format(Localization.GetLocalizedText("Coins"));
					}
				}
			}
		}

		public tk2dBaseSprite ButtonGoSprite
		{
			get { return m_ButtonGoSprite; }
		}
		public tk2dSpriteAnimator ButtonGoAnimator
		{
			get { return m_ButtonGoAnimator; }
		}

		public void SetCityName(string cityName)
		{
			m_CityNameTextMesh.SetupTk2dTextMesh(cityName);
			// Restoring the default position and stopping any earlier scroll runs before a new
			// scroll starts, so a new name never inherits the previous name's motion or target.
			ResetCityNameScrolling();

			// Extents x is half the rendered width. For example, extents 200 gives m_NeededScroll
			// 20; the text starts at default x + 20 and heads for default x - 20, sweeping twice
			// the excess.
			float meshLength = m_CityNameTextMesh.GetComponent<Renderer>().bounds.extents.x;
			if(meshLength > c_MaxCityNameMeshLength)
			{
				m_NeededScroll = meshLength - c_MaxCityNameMeshLength;
				m_TargetCityNamePosX = m_CityNameDefaultLocalPos.x - m_NeededScroll;
				m_CityNameTextMesh.transform.localPosition = new Vector3(m_CityNameDefaultLocalPos.x + m_NeededScroll, m_CityNameTextMesh.transform.localPosition.y, m_CityNameTextMesh.transform.localPosition.z);
				StartCoroutine(ScrollCityName());
			}
		}
		public void SetMission(string mission)
		{
			m_MainMissionTextMesh.SetupTk2dTextMesh(mission);
		}
		public void SetBonus(string bonus)
		{
			m_MissionsBonusTextMesh.SetupTk2dTextMesh(bonus);
		}
		public void SetEnemies(ESpriteType[] enemies)
		{
			m_HorizontalScroller.ClearScrollableArea(true);

			GameManager gm = MonoBehaviourPersistantSingleton<GameManager>.Instance;
			EnemyStatsManager enemyStats = gm.EnemyStats;

			// Enemies are shown sorted: first the Enemies known (in Pixies database) by the player (ordered by ascending power factor), then the unknown ones (ordered by descening power factor)
			int c = enemies.Length;
			List<ESpriteType> sortedEnemies = new List<ESpriteType>(c);
			// Example with powers: known A5, unknown U3, known B2, unknown V7 build [A], then
			// [A,U], then [B,A,U]; V then goes after A, giving [B,A,V,U]. Known enemies end up
			// ascending and unknown ones descending.
			for (int i = 0; i < c; i++)
			{
				ESpriteType enemy           = enemies[i];
				int         enemyPowerFactor= enemyStats.GetPowerFactorOf(enemy);
				int         insertIndex     = sortedEnemies.Count;

				// known enemy
				if(gm.IsEnemyKnown(enemy))
				{
					// A known enemy goes before the first unknown entry or the first known entry
					// with a strictly higher power, so equal powers keep input order; with no such
					// entry it is appended.
					for (int j = 0; j < sortedEnemies.Count; j++)
					{
						ESpriteType sortedEnemy = sortedEnemies[j];
						if(!gm.IsEnemyKnown(sortedEnemy) || enemyPowerFactor < enemyStats.GetPowerFactorOf(sortedEnemy))
						{
							insertIndex = j;
							break;
						}
					}
				}
				// unknown enemy 
				else
				{
					insertIndex = 0;
					// Scanning from the end, an unknown enemy goes right after the last known
					// entry or the last unknown entry at least as strong; if neither exists it
					// goes first.
					for (int j = sortedEnemies.Count-1; j >= 0; j--)
					{
						ESpriteType sortedEnemy = sortedEnemies[j];
						if(gm.IsEnemyKnown(sortedEnemy) || enemyPowerFactor <= enemyStats.GetPowerFactorOf(sortedEnemy))
						{
							insertIndex = j + 1;
							break;
						}
					}
				}

				sortedEnemies.Insert(insertIndex, enemy);
			}

			// Add enemies
			tk2dUILayout        enemyGameObjTk2DUILayout;
			tk2dBaseSprite      enemyBaseSprite;
			for (int i = 0; i < sortedEnemies.Count; i++)
			{
				ESpriteType enemy     = sortedEnemies[i];
				string      enemyName = enemy.ToString();
				GameObject  enemyGameObj = (GameObject)Instantiate(m_EnemyItemSample);

				enemyGameObj.name = enemyName;
				enemyGameObj.SetActive(true);
				enemyGameObjTk2DUILayout = enemyGameObj.GetComponent<tk2dUILayout>();
				if(enemyGameObjTk2DUILayout.IsValid("GPSButton.EnemyItemSample.tk2dUILayout"))
				{
					// update sprite
					enemyBaseSprite = enemyGameObj.GetComponentInChildren<tk2dBaseSprite>();
					if(enemyBaseSprite)
					{
						// Unknown enemies are grayed
						if(!gm.IsEnemyKnown(enemy))
						{
							enemyBaseSprite.SetSprite(string.Format(c_UnknownEnemyLayoutName, enemyName));
						}
						// Known enemies show their sprite
						else
						{
							enemyBaseSprite.SetSprite(string.Format(c_EnemyLayoutBaseName, enemyName));
						}
					}

					// Add
					m_HorizontalScroller.AddUIElementToScrollableArea(enemyGameObjTk2DUILayout, true);
				}
			}
		}
		/// <summary>
		/// Scrolls both areas back to the start without raising their scroll events.
		/// </summary>
		public void Reset()
		{
			m_VerticalScroller.SetScrollPercentWithoutEvent(0);
			m_HorizontalScroller.SetScrollPercentWithoutEvent(0);
		}
		/// <summary>
		/// Stops the Go button animation and the city name scroll, putting the name back at its
		/// default spot.
		/// </summary>
		public void OnClose()
		{
			m_ButtonGoAnimator.Stop();
			ResetCityNameScrolling();
		}

		private void ResetCityNameScrolling()
		{
			m_CityNameTextMesh.transform.localPosition = m_CityNameDefaultLocalPos;
			m_NeededScroll = -1f;
			// StopAllCoroutines ends ScrollCityName along with any other coroutine running on this
			// behaviour.
			StopAllCoroutines();
		}
		/// <summary>
		/// Sweeps the name between default x - m_NeededScroll and default x + m_NeededScroll at
		/// c_ScrollSpeed, pausing c_WaitTimeBetweenScrolls at each end. It stops once the object is
		/// no longer active in the hierarchy.
		/// </summary>
		private IEnumerator ScrollCityName()
		{
			yield return new WaitForSeconds(c_WaitTimeBetweenScrolls);

			while(gameObject.activeInHierarchy)
			{
				float coef = 1f;
				// go left
				if(m_TargetCityNamePosX < m_CityNameTextMesh.transform.localPosition.x)
				{
					coef = -1f;
				}

				// Each frame moves c_ScrollSpeed * deltaTime toward the target; a 40-unit sweep at
				// 35 per second takes about 1.14 seconds.
				m_CityNameTextMesh.transform.Translate(c_ScrollSpeed * Time.deltaTime * coef, 0, 0);

				// Check if target is reached and then wait
				if((m_CityNameTextMesh.transform.localPosition.x < m_TargetCityNamePosX && coef < 0.0f) || (m_CityNameTextMesh.transform.localPosition.x > m_TargetCityNamePosX && coef > 0.0f))
				{
					// Passing the target flips it to the opposite end. After moving left (coef -1)
					// it becomes default x + m_NeededScroll; after moving right it becomes default
					// x - m_NeededScroll.
					m_TargetCityNamePosX = m_CityNameDefaultLocalPos.x - (m_NeededScroll * coef);
					yield return new WaitForSeconds(c_WaitTimeBetweenScrolls);
				}
				else
				{
					yield return null;
				}
			}
		}
	}
}
