using System.Collections.Generic;
using System.Reflection;
using JalbeVio;
using JalbeVio.Battery;
using JalbeVio.Graphics;
using JalbeVio.Pause;
using JalbeVio.Stats;
using JalbeVio.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Framework
{
	public class SystemTests
	{
		[Fact]
		public void BatterySaverAppliesProfilesAndPerfSettingsAndKeepsTheProfile()
		{
			TestHost.Fresh();
			new GameObject("Battery").AddComponent<BatterySaver>();
			PlayerLoop.RunFrame();
			Assert.Equal((60, 1), (Application.targetFrameRate, QualitySettings.vSyncCount));

			BatterySaver.SetBatteryProfile(EBatteryProfile.Mild);
			BatterySaver.SetPerfSetting(EPerfSetting.Low, "menu");
			PlayerLoop.RunFrames(2);
			Assert.Equal((15, 0), (Application.targetFrameRate, QualitySettings.vSyncCount));
			BatterySaver.RevertPerfSetting("menu");
			PlayerLoop.RunFrames(2);
			Assert.Equal((30, 2), (Application.targetFrameRate, QualitySettings.vSyncCount));

			// A new run: the profile comes back from Battery.json.
			foreach ((string field, object value) in new (string, object)[] { ("s_SaveFile", null), ("s_BatteryProfile", EBatteryProfile.Typical) })
				typeof(BatterySaver).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
			new GameObject("Battery").AddComponent<BatterySaver>();
			PlayerLoop.RunFrame();
			Assert.Equal(EBatteryProfile.Mild, BatterySaver.GetBatteryProfile());
		}

		[Fact]
		public void PhysicPauseMakesBodiesKinematicAndResumeRestoresThem()
		{
			TestHost.Fresh();
			Singleton<PhysicManager>.GetInstance(out PhysicManager physic);
			Rigidbody moving = new GameObject("Ball").AddComponent<Rigidbody>();
			moving.velocity = new Vector3(1f, 2f, 3f);
			Rigidbody still = new GameObject("Wall").AddComponent<Rigidbody>();
			still.isKinematic = true;

			PauseManager.Instance.Pause(PauseManager.ELayer.Physic, 0);
			Assert.True(moving.isKinematic);
			moving.velocity = Vector3.zero;
			PauseManager.Instance.Resume(PauseManager.ELayer.Physic, 0);

			Assert.False(moving.isKinematic);
			Assert.Equal(new Vector3(1f, 2f, 3f), moving.velocity);
			Assert.True(still.isKinematic);
		}

		[Fact]
		public void ScreenshotIsAPngOfTheGivenSize()
		{
			TestHost.Fresh();
			new GameObject("Camera").AddComponent<Camera>();

			Assert.True(Singleton<ScreenshotManager>.Instance.TakeScreenshot(64, 32, 1));
			byte[] png = Singleton<ScreenshotManager>.Instance.GetPNG();

			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[0..4]);
			Assert.Equal(new byte[] { 0, 0, 0, 64, 0, 0, 0, 32 }, png[16..24]);
		}

		[Fact]
		public void StatsOverAListAndADictionary()
		{
			List<int> values = new List<int> { 2, 4, 4, 4, 5, 5, 7, 9 };
			Dictionary<string, float> scores = new Dictionary<string, float> { { "ann", 1.5f }, { "bob", 4.5f }, { "cid", 3f } };

			Assert.Equal((9, 2, 5.0, 2.0), (StatsProcessor.Max(values), StatsProcessor.Min(values), StatsProcessor.Avg(values), StatsProcessor.StdDev(values)));
			Assert.Equal("bob", StatsProcessor.Max(scores).Key);
			Assert.Equal("ann", StatsProcessor.Min(scores).Key);
			Assert.Equal(3.0, StatsProcessor.Avg(scores), 5);
			Assert.Equal(1.5, StatsProcessor.Var(scores, v => v), 5);
		}

		[Fact]
		public void MeshScalerStretchesAQuadInXAndZ()
		{
			TestHost.Fresh();
			GameObject quad = new GameObject("Quad");
			quad.AddComponent<MeshFilter>().mesh.vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f), new Vector3(-0.5f, 0f, 0.5f), new Vector3(0.5f, 0f, 0.5f) };

			MeshScaler.ScaleMesh(quad.transform, new Vector3(3f, 1f, 2f));

			Mesh mesh = quad.GetComponent<MeshFilter>().mesh;
			Assert.Equal(new Vector3(-1.5f, 0f, -1f), mesh.vertices[0]);
			Assert.Equal(new Vector3(1.5f, 0f, 1f), mesh.vertices[3]);
			Assert.Equal(new Vector3(3f, 0f, 2f), mesh.bounds.size);
		}

		[Fact]
		public void DropdownOpenedBeforeItsFirstFrameOpensAndThenClosesFully()
		{
			TestHost.Fresh();
			GameObject menu = new GameObject("Menu");
			GameObject list = new GameObject("List");
			list.transform.SetParent(menu.transform);
			list.AddComponent<VerticalLayoutGroup>();
			XKDropdown dropdown = menu.AddComponent<XKDropdown>();
			dropdown.Open();
			PlayerLoop.RunFrame();

			Assert.True(FrameworkHost.RunUntil(() => list.transform.localScale.y == 1f));
			Assert.True(list.activeSelf);
			dropdown.Close();
			Assert.True(FrameworkHost.RunUntil(() => !list.activeSelf));
			Assert.Equal(0f, list.transform.localScale.y);
		}
	}
}
