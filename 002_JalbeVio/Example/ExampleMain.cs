using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using JalbeVio.GameGeneric;
using JalbeVio.Net;
using JalbeVio.Net.Chat;
using JalbeVio.Samples.Net;

namespace JalbeVio.Example
{
	// The part a game writes: the framework's Main with its managers and the NetworkManager, the LAN lobby
	// (ServerDiscoveryGUIUDP), and the network samples as the players (or, with RemoteInput, Uninput's UninputAvatar).
	// It prints what the samples do, since nothing is drawn.
	public class ExampleMain : Main
	{
		public static bool RemoteInput = false;

		private Camera m_Camera;
		private Color m_ShownColor;
		private int m_ChatShown;
		private readonly Dictionary<SphereAvatar, string> m_ShownSpheres = new Dictionary<SphereAvatar, string>();
		private string m_ShownTouches = "";
		private Texture m_ShownFeedback;
		private int m_FeedbackFrames;

		protected override void OnAwake()
		{
			m_UseUninput = true;	// Uninput and NetworkManager
		}

		protected override void InitializeCameras()
		{
		}

		protected override void InitializeLogger()
		{
			base.InitializeLogger();
			XKLog.EnableLogType("Debug", false);
		}

		protected override void CreateManagers(List<IManager> mgrLst)
		{
			NetworkManager.UniqueGameName = "JalbeVioExample";
			NetworkManager.CreateGUI = ServerDiscoveryGUIUnity.CreateGUI;
			base.CreateManagers(mgrLst);
			// Uninput has installed its UninputAvatar as the created player: keep it for the remote input, else the samples
			if (!RemoteInput)
				NetworkManager.CreatePlayer = SamplePlayer.Create;
		}

		protected override void StartApplication()
		{
			base.StartApplication();
			m_Camera = (Camera)FindObjectOfType(typeof(Camera));
			m_ShownColor = m_Camera.backgroundColor;
			NetworkController.ServerCreated += () => Say("hosting " + m_NetworkManager.NetworkController.CurrentGame);
			NetworkController.JoinedPlayer += player => Say("joined: " + player.PlayerDatas.Name);
			NetworkController.DisconnectedPlayer += player => Say("left: " + (player == null ? "(me)" : player.PlayerDatas.Name + (player.IsLocalPlayer ? " (me)" : "")));
			NetworkManager.NetworkError += message => Say("network: " + message);
			m_NetworkManager.ShowConnector(true, true);
		}

		protected override void Update()
		{
			base.Update();
			NetworkController controller = m_NetworkManager.NetworkController;
			bool inGame = controller.NetState == ENetState.Playing || controller.NetState == ENetState.WaitClient;
			if (inGame && controller.ChatController == null && controller.GetOrdererUsers().Count > 0)
			{
				controller.ActivateChat(null, false);
				m_ChatShown = 0;
			}
			ShowChat(controller.ChatController);
			ShowColor();
			ShowSpheres();
			ShowTouches();
			ShowFeedback();
		}

		protected override void OnApplicationQuit()
		{
			base.OnApplicationQuit();
			if (m_NetworkManager != null && m_NetworkManager.NetworkController != null)
				m_NetworkManager.NetworkController.Disconnect();	// the others see us leave
		}

		// The names of the games the lobby lists (the labels of its join buttons).
		public List<string> LobbyGames()
		{
			List<string> labels = new List<string>();
			IServerDiscoveryGUI lobby = m_NetworkManager != null ? m_NetworkManager.NetworkConnector as IServerDiscoveryGUI : null;	// none before Start
			if (lobby != null)
				foreach (GameData game in lobby.ComputeAvailableGames(ERegion.Worldwide))
					labels.Add(game.ToString());
			return labels;
		}

		public static void Say(string text)
		{
			Console.WriteLine("> " + text);
		}

		private void ShowChat(ChatSubNetController chat)
		{
			ChatMessage[] messages = chat != null && chat.Chat != null ? chat.Chat.GetAllMessages(ChatRoom.c_GeneralChannelId) : null;
			if (messages == null)
				return;
			for (; m_ChatShown < messages.Length; ++m_ChatShown)
				Say("chat " + messages[m_ChatShown].SenderName + ": " + messages[m_ChatShown].Message);
		}

		private void ShowColor()
		{
			if (m_Camera != null && m_Camera.backgroundColor != m_ShownColor)
			{
				m_ShownColor = m_Camera.backgroundColor;
				Say("background colour " + m_ShownColor);
			}
		}

		private void ShowSpheres()
		{
			foreach (SphereAvatar sphere in FindObjectsOfType(typeof(SphereAvatar)))
			{
				Vector3 p = sphere.transform.position;
				string state = sphere.GetComponent<Renderer>().enabled ? string.Format(CultureInfo.InvariantCulture, "shown at ({0:0.00}, {1:0.00})", p.x, p.y) : "hidden";
				string shown;
				if (!m_ShownSpheres.TryGetValue(sphere, out shown))
					shown = "hidden";
				if (state != shown)
					Say("sphere of " + sphere.PlayerDatas.Name + " " + state);
				m_ShownSpheres[sphere] = state;
			}
		}

		private void ShowTouches()
		{
			if (!RemoteInput)
				return;
			string touches = "";
			for (int i = 0; i < Uninput.TouchCount; ++i)
				touches += string.Format(CultureInfo.InvariantCulture, " touch {0} at ({1:0}, {2:0})", Uninput.Touches[i].Phase, Uninput.Touches[i].Position.x, Uninput.Touches[i].Position.y);
			foreach (KeyCode key in Uninput.PressedKeys)
				touches += " key " + key;
			if (touches != m_ShownTouches && touches.Length > 0)
				Say("Uninput" + touches);
			m_ShownTouches = touches;
		}

		private void ShowFeedback()
		{
			// on the device (the client): the host's own copy of its frames is not shown
			GameObject plane = RemoteInput && m_NetworkManager.NetworkController.NetState == ENetState.Playing ? Uninput.NetworkFeedback : null;
			Texture texture = plane != null ? plane.GetComponent<Renderer>().material.mainTexture : null;
			if (texture != null && texture != m_ShownFeedback)
			{
				m_ShownFeedback = texture;
				if (m_FeedbackFrames++ % 50 == 0)
					Say("screenshot frame " + m_FeedbackFrames + " from the host: " + texture.width + "x" + texture.height);
			}
		}
	}

	// One player of the samples: the sphere that follows its touches, and the background colour that key C sets.
	// (The network layer creates one INetworkable a player; the two samples share it.)
	public class SamplePlayer : INetworkable
	{
		private readonly INetworkable m_Sphere;
		private readonly INetworkable m_Color;

		private SamplePlayer(bool isLocalPlayer, bool isServer, PlayerData playerDatas)
		{
			m_Sphere = SphereAvatar.CreateTestObject(isLocalPlayer, isServer, playerDatas);
			m_Color = NetworkColorAvatar.CreateTestObject(isLocalPlayer, isServer, playerDatas);
		}

		public static INetworkable Create(bool isLocalPlayer, bool isServer, PlayerData playerDatas)
		{
			return new SamplePlayer(isLocalPlayer, isServer, playerDatas);
		}

		public bool IsLocalPlayer { get { return m_Sphere.IsLocalPlayer; } }
		public bool IsServer { get { return m_Sphere.IsServer; } }

		public PlayerData PlayerDatas
		{
			get { return m_Sphere.PlayerDatas; }
			set { m_Sphere.PlayerDatas = value; m_Color.PlayerDatas = value; }
		}

		public void OnEnter() { m_Sphere.OnEnter(); m_Color.OnEnter(); }
		public void OnLeave() { m_Sphere.OnLeave(); m_Color.OnLeave(); }
		public void OnError(string error) { m_Sphere.OnError(error); m_Color.OnError(error); }
		public void SetLocalServer(bool local, bool server) { m_Sphere.SetLocalServer(local, server); m_Color.SetLocalServer(local, server); }

		public void ReceiveData(string reference, byte[] buffer, INetworkable from)
		{
			(reference == "BackGroundColor" ? m_Color : m_Sphere).ReceiveData(reference, buffer, from);
		}
	}
}
