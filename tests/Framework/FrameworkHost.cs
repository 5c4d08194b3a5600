using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Tests.Framework
{
	public static class FrameworkHost
	{
		// Runs frames until done(), at most 600.
		public static bool RunUntil(Func<bool> done)
		{
			Game.GameBoot.RunUntil(done, 600);
			return done();
		}
	}

	// An HTTP server on 127.0.0.1 (a free port) that answers each request with handle(context, request number).
	public sealed class LocalServer : IDisposable
	{
		private readonly HttpListener m_Listener = new HttpListener();
		private int m_Count;
		public readonly string Url;

		public LocalServer(Action<HttpListenerContext, int> handle)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			m_Listener.Prefixes.Add(Url);
			m_Listener.Start();
			Task.Run(async () =>
			{
				while (m_Listener.IsListening)
				{
					HttpListenerContext context = await m_Listener.GetContextAsync();
					_ = Task.Run(() =>
					{
						try { handle(context, Interlocked.Increment(ref m_Count)); context.Response.Close(); }
						catch (Exception) { }
					});
				}
			});
		}

		public int Count { get { return m_Count; } }

		public static void Reply(HttpListenerContext context, string text, int status = 200)
		{
			context.Response.StatusCode = status;
			byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
			context.Response.OutputStream.Write(data, 0, data.Length);
		}

		public void Dispose()
		{
			m_Listener.Close();
		}
	}
}
