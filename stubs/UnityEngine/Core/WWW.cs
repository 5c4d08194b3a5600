// Stand-in for Unity's engine: UnityEngine.WWW (an HTTP request over the .NET HttpClient, run on a task; the player loop waits for the requests in flight before each frame) and WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private static HttpClient s_Client;
		private static string s_ClientProxy;
		private static readonly object s_ClientLock = new object();
		private static readonly List<WWW> s_InFlight = new List<WWW>();
		private const int c_WaitMilliseconds = 2000;

		// Set by the host: an HTTP proxy ("http://host:port") every request goes through; null = none.
		public static string ProxyAddress { get; set; }

		private readonly string m_Url;
		private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		private readonly Task m_Task;
		private readonly System.Diagnostics.Stopwatch m_Started = System.Diagnostics.Stopwatch.StartNew();
		private volatile bool m_IsDone;
		private volatile float m_Progress;
		private string m_Error;
		private byte[] m_Bytes = new byte[0];
		private Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
		private Texture2D m_Texture;
		private AssetBundle m_AssetBundle;
		private bool m_AssetBundleRead;

		public WWW(string url) : this(url, null, null, "GET")
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers, "POST")
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null, "POST")
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, "POST")
		{
		}

		private WWW(string url, byte[] postData, Dictionary<string, string> headers, string method)
		{
			m_Url = url;
			m_Task = Task.Run(() => Run(url, postData, headers, method));
			lock (s_InFlight)
			{
				s_InFlight.Add(this);
			}
		}

		// Called by the player loop before each frame: waits for the requests in flight, each for at most 2 s after it started, so that
		// an answer that comes at once is seen on the next frame whatever the machine's load, and a slow one lets the frames run.
		internal static void WaitInFlight()
		{
			WWW[] inFlight;
			lock (s_InFlight)
			{
				s_InFlight.RemoveAll(w => w.m_IsDone || w.m_Started.ElapsedMilliseconds >= c_WaitMilliseconds);
				inFlight = s_InFlight.ToArray();
			}
			foreach (WWW www in inFlight)
			{
				www.m_Task.Wait(Math.Max(0, c_WaitMilliseconds - (int)www.m_Started.ElapsedMilliseconds));
			}
		}

		public string url
		{
			get { return m_Url; }
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_IsDone ? 1f : m_Progress; }
		}

		public string error
		{
			get { return m_IsDone ? m_Error : null; }
		}

		public byte[] bytes
		{
			get { return m_IsDone ? m_Bytes : new byte[0]; }
		}

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return m_IsDone ? m_ResponseHeaders : new Dictionary<string, string>(); }
		}

		// The downloaded image as a texture (its size read from the image).
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null)
				{
					m_Texture = new Texture2D(2, 2);
					m_Texture.LoadImage(bytes);
				}
				return m_Texture;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (!m_AssetBundleRead && m_IsDone)
				{
					m_AssetBundleRead = true;
					m_AssetBundle = AssetBundle.FromBytes(m_Bytes, m_Url);
				}
				return m_AssetBundle;
			}
		}

		public void Dispose()
		{
			if (!m_IsDone)
			{
				m_Cancel.Cancel();
			}
		}

		private static HttpClient Client
		{
			get
			{
				lock (s_ClientLock)
				{
					string proxy = ProxyAddress;
					if (s_Client == null || s_ClientProxy != proxy)
					{
						SocketsHttpHandler handler = new SocketsHttpHandler();
						if (!string.IsNullOrEmpty(proxy))
						{
							handler.Proxy = new WebProxy(proxy);
							handler.UseProxy = true;
						}
						else
						{
							handler.UseProxy = false;
						}
						s_Client = new HttpClient(handler);
						s_Client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
						s_ClientProxy = proxy;
					}
					return s_Client;
				}
			}
		}

		private async Task Run(string url, byte[] postData, Dictionary<string, string> headers, string method)
		{
			try
			{
				if (url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				{
					string path = url.Substring(5);
					while (path.StartsWith("//", StringComparison.Ordinal))
					{
						path = path.Substring(1);
					}
					path = Uri.UnescapeDataString(path);
					if (File.Exists(path))
					{
						m_Bytes = File.ReadAllBytes(path);
					}
					else
					{
						m_Error = "Couldn't open file " + path;
					}
					return;
				}

				using (HttpRequestMessage request = new HttpRequestMessage(method == "POST" ? HttpMethod.Post : HttpMethod.Get, url))
				{
					if (method == "POST")
					{
						request.Content = new ByteArrayContent(postData ?? new byte[0]);
					}
					if (headers != null)
					{
						foreach (KeyValuePair<string, string> h in headers)
						{
							if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
							{
								request.Content.Headers.Remove(h.Key);
								request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
						}
					}
					using (HttpResponseMessage response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
					{
						Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						received["STATUS"] = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
						{
							received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						}
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
						{
							received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						}
						m_ResponseHeaders = received;

						long? length = response.Content.Headers.ContentLength;
						using (Stream stream = await response.Content.ReadAsStreamAsync(m_Cancel.Token))
						using (MemoryStream memory = new MemoryStream())
						{
							byte[] buffer = new byte[16384];
							int read;
							while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, m_Cancel.Token)) > 0)
							{
								memory.Write(buffer, 0, read);
								if (length.HasValue && length.Value > 0)
								{
									m_Progress = Math.Min(0.99f, (float)memory.Length / length.Value);
								}
							}
							m_Bytes = memory.ToArray();
						}
						if (!response.IsSuccessStatusCode)
						{
							m_Error = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				m_Error = "Aborted";
			}
			catch (Exception e)
			{
				m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally
			{
				m_IsDone = true;
			}
		}
	}

	public class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		// The fields URL-encoded, as Unity sends a form without binary data.
		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in m_Fields)
				{
					if (sb.Length > 0)
					{
						sb.Append('&');
					}
					sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}
	}
}
