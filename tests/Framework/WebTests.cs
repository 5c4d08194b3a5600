using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using JalbeVio;
using UnityEngine;
using Xunit;

namespace Tests.Framework
{
	public class WebTests
	{
		private class Runner : MonoBehaviour
		{
		}

		private static string Body(HttpListenerContext c)
		{
			return new StreamReader(c.Request.InputStream).ReadToEnd();
		}

		[Fact]
		public void WWWCoroutineGetsPostsRetriesAndTimesOut()
		{
			TestHost.Fresh();
			int flaky = 0;
			using LocalServer server = new LocalServer((c, n) =>
			{
				string path = c.Request.Url.AbsolutePath;
				if (path == "/slow") Thread.Sleep(5000);
				if (path == "/flaky" && Interlocked.Increment(ref flaky) < 3) { LocalServer.Reply(c, "busy", 500); return; }
				LocalServer.Reply(c, c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery + " " + c.Request.ContentType + " " + c.Request.Headers["X-Key"] + " " + Body(c));
			});
			List<string> results = new List<string>();
			Web.CallBackWWWSucceed ok = (www, p) => results.Add(p[0] + ": " + www.text);
			Web.CallBackWWWFailed ko = (e, p) => results.Add(p[0] + ": " + e);
			WWWForm form = new WWWForm();
			form.AddField("name", "Ada Lovelace");
			Runner runner = new GameObject("Web").AddComponent<Runner>();
			foreach (Web.WWWData data in new Web.WWWData[] {
				new Web.WWWDataUrl(server.Url + "echo?x=1", ok, ko, new object[] { "get" }, 0, 0f),
				new Web.WWWDataForm(server.Url + "echo", form, ok, ko, new object[] { "form" }, 0, 0f),
				new Web.WWWDataHeader(server.Url + "echo", Encoding.UTF8.GetBytes("{}"), new Hashtable { { "X-Key", "k1" }, { "Content-Type", "application/json" } }, ok, ko, new object[] { "header" }, 0, 0f),
				new Web.WWWDataUrl(server.Url + "flaky", ok, ko, new object[] { "flaky" }, 2, 0f),
				new Web.WWWDataUrl(server.Url + "slow", ok, ko, new object[] { "slow" }, 0, 0.5f) })
			{
				runner.StartCoroutine(Web.WWWCoroutine(runner, data));
			}

			Assert.True(FrameworkHost.RunUntil(() => results.Count == 5));

			Assert.Contains("get: GET /echo?x=1   ", results);
			Assert.Contains("form: POST /echo application/x-www-form-urlencoded  name=Ada%20Lovelace", results);
			Assert.Contains("header: POST /echo application/json k1 {}", results);
			Assert.Contains("flaky: GET /flaky   ", results);
			Assert.Equal(3, flaky);
			Assert.Contains("slow: " + Web.EError.ErrorTimeOut, results);
		}

		[Fact]
		public void RequestManagerPostsThePendingRequestsItLoads()
		{
			TestHost.Fresh();
			string received = null;
			using LocalServer server = new LocalServer((c, n) => { received = c.Request.Url.AbsolutePath + " " + c.Request.ContentType + " " + Body(c); LocalServer.Reply(c, "ok"); });
			SaveFile Pending()
			{
				SaveFile file = new SaveFile("PendingRequests", SaveFile.EOutputMode.Json, 3);
				file.AddPatternEntry("PendingZone", new ArrayList(), 0);
				file.Initialize();
				return file;
			}
			SaveFile pending = Pending();
			pending.SetValue("PendingZone", new ArrayList { new Hashtable { { "Ref", "score" }, { "Url", server.Url + "scores" }, { "Data", new Hashtable { { "points", 42 } } } } });
			pending.WriteSave();

			Assert.NotNull(Singleton<RequestManager>.Instance);

			Assert.True(FrameworkHost.RunUntil(() => received != null && ((ArrayList)Pending().GetValue("PendingZone")).Count == 0));
			Assert.Matches("^/scores application/json \\{\\s*\"points\"\\s*:\\s*42\\s*\\}$", received);
		}
	}
}
