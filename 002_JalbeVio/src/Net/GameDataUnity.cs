using JalbeVio.Data;
using System.Collections;
namespace JalbeVio.Net
{
	/// <summary>
	/// Game data unity.
	/// 
	/// This child class of GameData is aimed to handle UDP/UPnP connections.
	/// </summary>
	public class GameDataUnity : GameDataUDP
	{
		public GameDataUnity() : base() {}
		public GameDataUnity(Hashtable table) : base(table) {}
		
		public override string ToString()
		{
			return (Locked?"[locked] ":"")+ base.ToString() + " @ "+IP+":"+Port;
		}
	}
}
