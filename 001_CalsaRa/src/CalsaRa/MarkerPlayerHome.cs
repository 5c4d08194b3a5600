/*
 * Player home marker identified by a byte Key; after the MarkerHome win handling, it has
 * EarthMapState apply and save the player's home bonus missions.
 */
namespace CalsaRa
{
	using UnityEngine;
	using UnitySlippyMap;
	using JalbeVio;

	public sealed class MarkerPlayerHome : MarkerHome, IMarkerKey<byte>
	{
		private byte	m_Key; // The key of home place in GameManager.HomePlaces records

		#region Superclasses overloads

		public override void OnWinMission()
		{
			base.OnWinMission();
			MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<EarthMapState>().ApplyAndSaveHomePlayerBonusMissions();
		}

		#endregion

		#region IMarkerKey implementation

		public byte Key
		{
			get { return m_Key;}
			set { m_Key = value;}
		}

		#endregion
	}
}
