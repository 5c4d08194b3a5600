using JalbeVio.Context;
using JalbeVio.Data;
using UnityEngine;

namespace JalbeVio.Net
{
	public class HostController : XKObject
	{
		NetworkControllerUDP			m_NetworkController = null;
		GameDataUDP						m_CurrentGame = null;
		
		
		public HostController(NetworkControllerUDP controller)
		{
			m_NetworkController = controller;
		}

		public bool StartServer(bool LANOnly, GameDataUDP game)
		{
			return false;
		}
		public bool ListenForClients()
		{
			return false;
		}
		
		public void StopListening()
		{
		}
	}
}
