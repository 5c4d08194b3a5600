/*
 * Adds IP and port keys to the game data for UDP games. Their numbering continues after the base
 * key count, so they never overlap base keys.
 */
using System.Collections;
namespace JalbeVio.Net
{
	public abstract class GameDataUDP : GameData
	{
		public new enum EGameData
		{
			IP = GameData.EGameData.Count,
			Port,
			Count
		}
		
		// Begin GameData implementation
		public string IP
		{
			get { return GetValue<string>((int)EGameData.IP, ""); }
			set { SetValue((int)EGameData.IP, value); }
		}
		
		public int Port
		{
			// Stays InvalidPort until the host writes the port it bound.
			get { return GetValue<int>((int)EGameData.Port, NetworkControllerUDP.InvalidPort); }
		}
		// End GameData implementation

		
		protected GameDataUDP() : base() {}
		protected GameDataUDP(Hashtable table) : base(table) {}
	}
}
