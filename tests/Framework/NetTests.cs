using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using JalbeVio;
using JalbeVio.Net;
using JalbeVio.Net.Chat;
using UnityEngine;
using Xunit;

namespace Tests.Framework
{
	// The framework's LAN play over its UDP transport, on loopback: a host and a client in one process.
	public class NetTests : IDisposable
	{
		private sealed class TestPlayer : INetworkable
		{
			public bool IsLocalPlayer { get; private set; }
			public bool IsServer { get; private set; }
			public PlayerData PlayerDatas { get; set; }
			public int Left;
			public readonly List<string> Received = new List<string>();

			public void OnEnter() { }
			public void OnLeave() { ++Left; }
			public void OnError(string error) { }
			public void SetLocalServer(bool local, bool server) { IsLocalPlayer = local; IsServer = server; }
			public void ReceiveData(string reference, byte[] buffer, INetworkable from) { Received.Add(reference); }
		}

		private readonly float m_TimeOutValue = NetworkManager.s_TimeOutValue;
		private readonly List<TestPlayer> m_Players = new List<TestPlayer>();
		private NetworkControllerUnity m_Host;
		private NetworkControllerUnity m_Client;

		public NetTests()
		{
			NetworkControllerUDP.BroadcastAddress = "127.0.0.1";
		}

		public void Dispose()
		{
			NetworkManager.s_TimeOutValue = m_TimeOutValue;
			NetworkManager.CreatePlayer = null;
			if (m_Client != null) m_Client.Socket.Close();
			if (m_Host != null) m_Host.Socket.Close();
			if (m_Client != null) m_Client.ClientController.StopBroadcastListener();
		}

		// A fresh loop, the NetworkManager with its controller (the host) and a second controller (the client).
		private void StartHostAndClient()
		{
			TestHost.Fresh();
			// Unique per run, so that another run on this machine is not taken for ours.
			NetworkManager.UniqueGameName = "NetTests-" + Guid.NewGuid().ToString("N");
			m_Host = (NetworkControllerUnity)Singleton<NetworkManager>.Instance.NetworkController;
			m_Client = new GameObject("Client").AddComponent<NetworkControllerUnity>();
			PlayerLoop.RunFrame();
			// after the first frame: Uninput, started by then, installs its own players
			NetworkManager.CreatePlayer = (local, server, datas) => { TestPlayer p = new TestPlayer(); m_Players.Add(p); return p; };
		}

		// Runs frames (real time passes too, for the sockets) until the condition holds, at most a few seconds.
		private static bool RunUntil(Func<bool> condition, double seconds = 5)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed.TotalSeconds > seconds)
					return false;
				PlayerLoop.RunFrame();
				Thread.Sleep(1);
			}
			return true;
		}

		private void HostAndJoin()
		{
			StartHostAndClient();
			m_Host.CreateServer(true, "Lima", "Host");
			Assert.Equal(ENetState.WaitClient, m_Host.NetState);
			Assert.Equal(1, m_Host.PlayerCount);

			m_Client.ClientController.ListenServer();
			m_Client.ClientController.FindServer();
			Assert.True(RunUntil(() => m_Client.ClientController.Games.Count > 0), "the client found no game");
			GameDataUnity game = (GameDataUnity)m_Client.ClientController.Games[0];
			Assert.Equal("Lima", game.Name);
			Assert.Equal(m_Host.Socket.Port, game.Port);

			m_Client.CurrentGame = game;
			PlayerData datas = new PlayerData();
			datas.Name = "Client";
			m_Client.ConnectToServer(game, datas);
			Assert.True(RunUntil(() => m_Host.PlayerCount == 2 && m_Client.PlayerCount == 2 && m_Client.NetState == ENetState.Playing), "the client did not join");
		}

		[Fact]
		public void HostAndClientJoinAndExchangeChatMessage()
		{
			HostAndJoin();
			Assert.Equal(new[] { "Host", "Client" }, m_Host.GetOrdererUsers().Select(u => u.PlayerDatas.Name));
			Assert.Equal(new[] { "Host", "Client" }, m_Client.GetOrdererUsers().Select(u => u.PlayerDatas.Name));

			ChatRoom hostChat = m_Host.ActivateChat(null, false).Chat;
			ChatRoom clientChat = m_Client.ActivateChat(null, false).Chat;
			Assert.True(RunUntil(() => clientChat.GetAllMessages(ChatRoom.c_GeneralChannelId) != null), "the client's chat is not ready");

			m_Client.ChatController.SendChatMessage("hello host", ChatRoom.c_GeneralChannelId);
			Assert.True(RunUntil(() => hostChat.GetAllMessages(ChatRoom.c_GeneralChannelId).Length > 0), "the host got no chat message");
			ChatMessage message = hostChat.GetAllMessages(ChatRoom.c_GeneralChannelId)[0];
			Assert.Equal("hello host", message.Message);
			Assert.Equal("Client", message.SenderName);

			// a sample's message, to every player: both get it (the sender too, as an RPC to all)
			m_Host.SendNetData(new NetData("Hello", ERPCMode.All));
			Assert.True(RunUntil(() => m_Players.Count(p => p.Received.Contains("Hello")) == 2), "the message did not reach both: " + string.Join(" / ", m_Players.Select(p => p.PlayerDatas.Name + (p.IsLocalPlayer ? "*" : "") + ":" + string.Join(",", p.Received))));

			// the client leaves: the host sees it go
			m_Client.Disconnect();
			Assert.True(RunUntil(() => m_Host.PlayerCount == 1), "the host did not see the client leave");
			Assert.Equal(ENetState.MainMenu, m_Client.NetState);
		}

		[Fact]
		public void CheckPlayerCanJoinRules()
		{
			StartHostAndClient();
			GameDataUnity game = new GameDataUnity();
			int v = NetworkManager.c_InternalVersion, e = NetworkManager.s_ExternalVersion;
			Assert.Equal(EDisconnectionReason.None, m_Host.CheckPlayerCanJoin("a", "a", v, e, game, false, false));
			// version
			Assert.Equal(EDisconnectionReason.BadVersion, m_Host.CheckPlayerCanJoin("a", "a", v - 1, e, game, false, false));
			Assert.Equal(EDisconnectionReason.BadVersion, m_Host.CheckPlayerCanJoin("a", "a", v, e + 1, game, false, false));
			// banned
			game.AddBannedGuid("b");
			Assert.Equal(EDisconnectionReason.Banned, m_Host.CheckPlayerCanJoin("b", "b", v, e, game, false, false));
			Assert.Equal(EDisconnectionReason.None, m_Host.CheckPlayerCanJoin("a", "a", v, e, game, false, false));
			// locked (unless locked games are shown)
			game.Locked = true;
			Assert.Equal(EDisconnectionReason.ConnectionFailed_GameStarted, m_Host.CheckPlayerCanJoin("a", "a", v, e, game, false, false));
			m_Host.ShowLockedGames = true;
			Assert.Equal(EDisconnectionReason.None, m_Host.CheckPlayerCanJoin("a", "a", v, e, game, false, false));
			m_Host.ShowLockedGames = false;
			game.Locked = false;
			// slots
			game.MaxPlayers = 2;
			game.ConnectedPlayers = 2;
			Assert.Equal(EDisconnectionReason.Full, m_Host.CheckPlayerCanJoin("a", "a", v, e, game, false, false));
			game.ConnectedPlayers = 1;
			Assert.Equal(EDisconnectionReason.None, m_Host.CheckPlayerCanJoin("a", "a", v, e, game, false, false));
		}

		[Fact]
		public void ServerRefusesJoinToFullGame()
		{
			HostAndJoin();
			m_Client.Disconnect();
			Assert.True(RunUntil(() => m_Host.PlayerCount == 1));
			m_Host.CurrentGame.MaxPlayers = 1;

			List<string> errors = new List<string>();
			NetworkManager.NetworkError += errors.Add;
			try
			{
				PlayerData datas = new PlayerData();
				datas.Name = "Late";
				m_Client.ConnectToServer((GameDataUnity)m_Host.CurrentGame, datas);
				Assert.True(RunUntil(() => errors.Count > 0), "the client was not told");
				Assert.Contains("Full", errors[0]);
				Assert.Equal(1, m_Host.PlayerCount);
				Assert.Equal(ENetState.MainMenu, m_Client.NetState);
			}
			finally
			{
				NetworkManager.NetworkError -= errors.Add;
			}
		}

		[Fact]
		public void PingIsAveragedOverTheLastThree()
		{
			PlayerData datas = new PlayerData();
			datas.SetPing(10);
			Assert.Equal(10, datas.PingAsMilliseconds);
			datas.SetPing(20);
			datas.SetPing(30);
			Assert.Equal(20, datas.PingAsMilliseconds);
			Assert.True(datas.ReachLastPingCount);
			datas.SetPing(70);
			Assert.Equal(40, datas.PingAsMilliseconds);
			datas.SetPing(0);
			Assert.Equal((30 + 70 + 1) / 3, datas.PingAsMilliseconds);
		}

		[Fact]
		public void PingsAreMeasuredBetweenHostAndClient()
		{
			HostAndJoin();
			INetworkable clientOnHost = m_Host.GetOrdererUsers()[1];
			INetworkable clientOnClient = m_Client.GetOrdererUsers()[1];
			Assert.True(RunUntil(() => clientOnHost.PlayerDatas.ReachLastPingCount && clientOnClient.PlayerDatas.ReachLastPingCount), "no pings");
			Assert.InRange(clientOnHost.PlayerDatas.PingAsMilliseconds, 1, 1000);
		}

		[Fact]
		public void SilentClientTimesOut()
		{
			NetworkManager.s_TimeOutValue = 1f;
			HostAndJoin();
			List<INetworkable> left = new List<INetworkable>();
			NetworkController.PlayerConnectionDlg onLeft = left.Add;
			NetworkController.DisconnectedPlayer += onLeft;
			try
			{
				// the client stops answering (as a program that was killed)
				m_Client.Socket.Close();
				m_Client.enabled = false;
				// 1 s of silence, checked every 0.5 s, on the loop's clock (1/60 s a frame)
				Assert.True(RunUntil(() => m_Host.PlayerCount == 1, 10), "the host did not time the client out");
				Assert.Single(left);
				Assert.Equal("Client", left[0].PlayerDatas.Name);
			}
			finally
			{
				NetworkController.DisconnectedPlayer -= onLeft;
			}
		}

		[Fact]
		public void OtherClientStaysWhenAClientTimesOut()
		{
			NetworkManager.s_TimeOutValue = 2f;
			HostAndJoin();
			NetworkControllerUnity second = new GameObject("Client2").AddComponent<NetworkControllerUnity>();
			try
			{
				PlayerData datas = new PlayerData();
				datas.Name = "Second";
				second.ConnectToServer((GameDataUnity)m_Host.CurrentGame, datas);
				Assert.True(RunUntil(() => m_Host.PlayerCount == 3 && m_Client.PlayerCount == 3 && second.NetState == ENetState.Playing), "the second client did not join");

				// the second client stops answering: the host times it out and tells the first client
				second.Socket.Close();
				second.enabled = false;
				Assert.True(RunUntil(() => m_Host.PlayerCount == 2 && m_Client.PlayerCount == 2, 10), "the silent client was not dropped");
				Assert.Equal(ENetState.Playing, m_Client.NetState);
				Assert.Equal(new[] { "Host", "Client" }, m_Client.GetOrdererUsers().Select(u => u.PlayerDatas.Name));
			}
			finally
			{
				second.Socket.Close();
			}
		}
	}
}
