/*
 * Keeps the list of home places in the static AllHomePlaces and mirrors it to SaveManager under
 * "HomePlaces" as an ArrayList of Hashtables, one per place, matched by index. Save overwrites the
 * stored entries in order and drops any extra. Load does the reverse: it updates existing
 * HomePlace objects in place so references to them stay valid, appends new ones and removes
 * leftovers. Coordinates are only written for located places, and Load treats a present "Latitude"
 * key as located.
 */
namespace CalsaRa
{
	using System.Collections;
	using System.Collections.Generic;
	using JalbeVio;

	public class HomePlace : XKObject
	{
		public static List<HomePlace>	AllHomePlaces;

		public string					Name;
		private double					m_Latitude;
		private double					m_Longitude;
		private	bool					m_Located;

		/// <summary>
		/// A place built from a name alone stays unlocated, with 0 coordinates, until SetPosition
		/// is called.
		/// </summary>
		public HomePlace(string name)
		{
			Name = name;
		}
		public HomePlace(string name, double latitude, double longitude)
		{
			Name = name;
			SetPosition(latitude, longitude);
		}

		public double Latitude		{ get { return m_Latitude; } }
		public double Longitude		{ get { return m_Longitude; } }

		public void SetPosition(double latitude, double longitude)
		{
			m_Latitude	= latitude;
			m_Longitude	= longitude;
			m_Located	= true;
		}

		public bool Located { get { return m_Located; } }

		public static void Save()
		{
			ArrayList	homePlaces = (ArrayList)Singleton<SaveManager>.Instance.GetValue("HomePlaces");
			int			i = 0;

			if(homePlaces == null)
			{
				homePlaces = new ArrayList();
			}

			// When AllHomePlaces is null, i stays 0 and the trim below clears every stored entry.
			if(AllHomePlaces != null)
			{
				for(; i < AllHomePlaces.Count; i++)
				{
					Hashtable	homePlace;

					if(homePlaces.Count > i)
					{
						homePlace = (Hashtable)homePlaces[i];
					}
					else
					{
						homePlace = new Hashtable();
						homePlaces.Add(homePlace);
					}

					homePlace["Name"]		= AllHomePlaces[i].Name;
					if(AllHomePlaces[i].m_Located)
					{
						homePlace["Latitude"]	= AllHomePlaces[i].m_Latitude;
						homePlace["Longitude"]	= AllHomePlaces[i].m_Longitude;
					}
				}
			}

			// Remove remaining
			if(homePlaces.Count > i)
			{
				homePlaces.RemoveRange(i, homePlaces.Count - i);
			}

			Singleton<SaveManager>.Instance.SetValue("HomePlaces", homePlaces);
		}

		public static void Load()
		{
			ArrayList homePlaces = (ArrayList)Singleton<SaveManager>.Instance.GetValue("HomePlaces");
			// A missing or empty record returns early and leaves AllHomePlaces as it was, whether
			// it is non-empty or null.
			if(homePlaces == null || homePlaces.Count == 0)
			{
				return;
			}

			if(AllHomePlaces == null)
			{
				AllHomePlaces = new List<HomePlace>(5);
			}

			int i = 0;
			for(; i < homePlaces.Count; i++)
			{
				Hashtable	homePlace = (Hashtable)homePlaces[i];
				string		name	  = (string)homePlace["Name"];
				bool		located	  = homePlace.ContainsKey("Latitude");
				double		latitude  = located ? (double)homePlace["Latitude"] : 0d;
				double		longitude = located ? (double)homePlace["Longitude"] : 0d;

				if(AllHomePlaces.Count > i)
				{
					// set the HomePlace infos
					HomePlace place = AllHomePlaces[i];
					place.Name		= name;
					place.m_Latitude	= latitude;
					place.m_Longitude	= longitude;
					place.m_Located		= located;
				}
				else
				{
					// Add
					HomePlace newPlace = located ? new HomePlace(name, latitude, longitude) : new HomePlace(name);
					AllHomePlaces.Add(newPlace);
				}
			}

			// Example: 3 stored places and 5 in memory leave the first 3 updated and the last 2
			// removed.
			if(AllHomePlaces.Count > i)
			{
				AllHomePlaces.RemoveRange(i, AllHomePlaces.Count - i);
			}
		}
	}
}
