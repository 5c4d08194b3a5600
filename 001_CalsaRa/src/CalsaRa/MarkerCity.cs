/*
 * City marker: its Go handler runs the base handler, then turns off random levels, and winning its
 * mission resets all bonus missions on the earth map.
 */
namespace CalsaRa
{
	using UnityEngine;

	public class MarkerCity : MarkerLC
	{
		protected override string EnabledAnimation	{ get {return "MarkerCity_Enabled";} }

		public override void OnGoBtnPressed()
		{
			base.OnGoBtnPressed();

			JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.UseRandomLevel = false;
		}
		public override void OnWinMission()
		{
			base.OnWinMission();

			JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<EarthMapState>().ResetAllBonusMissions();
		}
	}
}
