/*
 * Throttles frame rate, vsync and camera activity to save battery, with all state static and
 * shared by every instance. Five battery profiles each map an EPerfSetting to a vsync count, a
 * frame cap and a no-camera flag. The chosen profile is saved through a JSON SaveFile, while the
 * perf setting is set at runtime, optionally under a reference that can later revert it. Changes
 * are not applied at once: they set s_PendingFrames, and Update applies them when that counter
 * reaches zero. Input reported by Uninput forces the High setting until s_InputTime seconds pass
 * without further input.
 */
using System.Collections.Generic;

using UnityEngine;

namespace JalbeVio.Battery
{
	public class BatterySaver : XKBehaviour
	{
		public const string c_Tag = "Battery";
		private const string c_ProfileTag = "BatteryProfile";

		/// <summary>
		/// s_InputTimer is negative while idle. A non-negative value counts down the seconds of
		/// forced High after input.
		/// </summary>
		private static float s_InputTime = 2.0f;
		private static float s_InputTimer = -1.0f;

		private static BatteryProfile[] s_BatteryProfiles = new BatteryProfile[5];
		private static EBatteryProfile s_BatteryProfile = EBatteryProfile.Typical;

		private static EPerfSetting s_PerfSetting = EPerfSetting.High;
		/// <summary>
		/// Count stands for "nothing applied yet", and GetCurrentPerfSetting returns it until
		/// ApplyBatteryProfile first runs.
		/// </summary>
		private static EPerfSetting s_CurrentPerfSetting = EPerfSetting.Count;
		/// <summary>
		/// Maps each revert reference to the perf setting that was active just before it called
		/// SetPerfSetting.
		/// </summary>
		private static Dictionary<object, EPerfSetting> s_LastPerfSetting = new Dictionary<object, EPerfSetting>();

		/// <summary>
		/// Number of Updates left before ApplyBatteryProfile runs; zero means nothing is pending.
		/// </summary>
		private static int s_PendingFrames = 0;

		private static SaveFile s_SaveFile = null;

		private static List<Camera> s_Cameras = new List<Camera>();
		/// <summary>
		/// Records whether the cameras in s_Cameras are on, so ApplyBatteryProfile toggles them
		/// only when the wanted state differs.
		/// </summary>
		private static bool s_CamerasActive = true;

		protected override void Start()
		{
			base.Start();
			// The save file is static, so only the first instance creates and reads it, and later
			// Starts keep the loaded profile.
			if(s_SaveFile == null)
			{
				s_SaveFile = new SaveFile(c_Tag, SaveFile.EOutputMode.Json);
				RegisterSaveFile();
			}
			// The profiles must exist before ConfigureBatteryProfiles writes into them, and both
			// steps must finish before ApplyBatteryProfile reads them.
			CreateBatteryProfiles();
			ConfigureBatteryProfiles();
			ApplyBatteryProfile();
			Uninput.OnInputEvent = OnUninputEvent;
		}

		protected override void Update()
		{
			base.Update();
			UpdateUninputEvent();
			// Counts down in place. After SetPerfSetting sets the counter to 2, the first Update
			// leaves 1 and the second reaches 0 and applies the profile.
			if(s_PendingFrames > 0 &&
			   --s_PendingFrames == 0)
				ApplyBatteryProfile();
		}

		public static void ConfigureBatteryProfile(EBatteryProfile profile, EPerfSetting setting, int vsync, int framerateCap, bool noCamera)
		{
			// The cast enum indexes the five-slot array filled by CreateBatteryProfiles, so its
			// value must be 0 to 4.
			s_BatteryProfiles[(int)profile].SetSetting(setting, vsync, framerateCap, noCamera);
		}

		public static void ConfigureInputTime(float inputTime)
		{
			s_InputTime = inputTime;
		}

		public static void SetPerfSetting(EPerfSetting setting, object revertReference = null)
		{
			if(setting == EPerfSetting.Count)
			{
				XKLog.Log("Error", "BatterySaver.SetPerfSetting() failed - Unhandled EPerfSetting.Count");
				return;
			}
			// The previous setting is stored before the duplicate check, so a reference is
			// recorded even when the requested setting is already active.
			if(revertReference != null)
				s_LastPerfSetting[revertReference] = s_PerfSetting;
			if(setting == s_PerfSetting)
			{
				XKLog.LBS(c_Tag, new string[] { "BatterySaver.SetPerfSetting() action duplication ", " perfSetting: ", setting.ToString(), " reference: ", revertReference == null ? "null" : revertReference.ToString() });
				return;
			}
			s_PerfSetting = setting;
			s_PendingFrames = 2;
			XKLog.LBS(c_Tag, new string[] { "BatterySaver.SetPerfSetting()", " perfSetting: ", setting.ToString(), " reference: ", revertReference == null ? "null" : revertReference.ToString() });
		}

		public static void RevertPerfSetting(object revertReference)
		{
			if(revertReference == null)
			{
				XKLog.Log("Error", "BatterySaver.RevertPerfSetting failed - revertReference is null");
				return;
			}
			if(s_LastPerfSetting.ContainsKey(revertReference))
			{
				XKLog.Log(c_Tag, "BatterySaver.RevertPerfSetting() reference: " + revertReference);
				// No reference is passed here, so reverting does not overwrite the stored entry,
				// and the entry stays in the dictionary.
				SetPerfSetting(s_LastPerfSetting[revertReference]);
			}
			else
				XKLog.Log(c_Tag, "BatterySaver.RevertPerfSetting() failed - unable to revert '" + revertReference + "', it is unknown!");
		}

		public static void SetBatteryProfile(EBatteryProfile profile)
		{
			if(profile == EBatteryProfile.Count)
			{
				XKLog.Log("Error", "BatterySaver.SetBatteryProfile() failed - Unhandled EBatteryProfile.Count");
				return;
			}
			if(profile == s_BatteryProfile)
				return;
			s_BatteryProfile = profile;
			s_PendingFrames = 2;
			// Only the battery profile is saved. The perf setting starts from its static default
			// of High on each run.
			Save();
			XKLog.LB(c_Tag, new object[] { "BatterySaver.SetBatteryProfile()", "profile: ", profile });
		}

		public static EBatteryProfile GetBatteryProfile()
		{
			return s_BatteryProfile;
		}

		public static BatteryProfile GetBatteryProfile(EBatteryProfile profile)
		{
			return s_BatteryProfiles[(int)profile];
		}

		public static EPerfSetting GetNextPerfSetting()
		{
			return s_PerfSetting;
		}

		public static EPerfSetting GetCurrentPerfSetting()
		{
			return s_CurrentPerfSetting;
		}

		public static EPerfSetting GetLastPerfSetting(object revertReference)
		{
			if(revertReference == null)
			{
				XKLog.Log("Error", "BatterySaver.GetLastPerfSetting fail revertReference is null");
				return EPerfSetting.Count;
			}
			if(!s_LastPerfSetting.ContainsKey(revertReference))
			{
				XKLog.Log(c_Tag, "BatterySaver.GetLastPerfSetting fail revertReference unknown");
				return EPerfSetting.Count;
			}
			return s_LastPerfSetting[revertReference];
		}

		public static void OverrideLastPerfSetting(object revertReference, EPerfSetting lastSetting)
		{
			if(revertReference == null)
			{
				XKLog.Log("Error", "BatterySaver.OverrideLastPerfSetting fail revertReference is null");
				return;
			}
			if(!s_LastPerfSetting.ContainsKey(revertReference))
			{
				XKLog.Log(c_Tag, "BatterySaver.OverrideLastPerfSetting fail revertReference unknown");
				return;
			}
			s_LastPerfSetting[revertReference] = lastSetting;
		}

		private static void ApplyBatteryProfile()
		{
			EPerfSetting nextSetting = s_PerfSetting;
			// While the input timer runs, High replaces the requested setting. s_PerfSetting
			// itself is left unchanged, so the requested setting returns when the timer expires.
			if(s_InputTimer >= 0.0f)
				nextSetting = EPerfSetting.High;
			s_CurrentPerfSetting = nextSetting;
			// A vSyncCount of 0 turns vsync off, and a targetFrameRate of -1 uses the platform
			// default; the NoLimit profile relies on both.
			QualitySettings.vSyncCount = s_BatteryProfiles[(int)s_BatteryProfile].GetVSync(nextSetting);
			Application.targetFrameRate = s_BatteryProfiles[(int)s_BatteryProfile].GetFramerate(nextSetting);
			bool noCamera = s_BatteryProfiles[(int)s_BatteryProfile].GetNoCamera(nextSetting);

			// Toggles only on a mismatch: noCamera true with cameras on turns them off, and
			// noCamera false with cameras off turns them back on.
			if(noCamera == s_CamerasActive)
				ToggleCameras();

			XKLog.LBS(c_Tag, new string[] { "BatterySaver.ApplyBatteryProfile()", "perfSetting: ", nextSetting.ToString(), "fps: ", Application.targetFrameRate.ToString(), "vSyncCount: ", QualitySettings.vSyncCount.ToString(), "noCamera: ", noCamera.ToString() });
		}

		private static void ToggleCameras()
		{
			if(s_CamerasActive != Camera.allCamerasCount > 0)
				XKLog.Log("Error", "CameraCount does not match cameras activity - " + s_CamerasActive.ToString() + " - " + Camera.allCamerasCount);
			// Camera.allCameras lists only enabled cameras on active objects, so the list is
			// refreshed only while some are on. When all are off, the earlier list is kept so the
			// same cameras can be reactivated.
			if(Camera.allCamerasCount != 0)
			{
				s_Cameras.Clear();
				s_Cameras.AddRange(Camera.allCameras);
			}
			for(int i=0; i<s_Cameras.Count; ++i)
				s_Cameras[i].gameObject.SetActive(!s_Cameras[i].gameObject.activeInHierarchy);
			s_CamerasActive = !s_CamerasActive;
		}

		private static void Save()
		{
			s_SaveFile.SetValue(c_ProfileTag, (int)s_BatteryProfile);
			s_SaveFile.WriteSave();
		}

		private void RegisterSaveFile()
		{
			// The entry is declared with the current profile as its default before Initialize, and
			// the stored value is read back only afterwards.
			s_SaveFile.AddPatternEntry(c_ProfileTag, (int)s_BatteryProfile);
			s_SaveFile.Initialize();
			s_BatteryProfile = (EBatteryProfile)s_SaveFile.GetValue(c_ProfileTag);
		}

		private void CreateBatteryProfiles()
		{
			s_BatteryProfiles[0] = ComponentContainer.AddXKComponent<BatteryProfile>(true);
			s_BatteryProfiles[1] = ComponentContainer.AddXKComponent<BatteryProfile>(true);
			s_BatteryProfiles[2] = ComponentContainer.AddXKComponent<BatteryProfile>(true);
			s_BatteryProfiles[3] = ComponentContainer.AddXKComponent<BatteryProfile>(true);
			s_BatteryProfiles[4] = ComponentContainer.AddXKComponent<BatteryProfile>(true);
		}

		private void ConfigureBatteryProfiles()
		{
			// The arguments are profile, setting, vsync count, frame cap and no-camera flag. In
			// Scrooge, Static runs at 3 fps with cameras off and High reaches 15 fps, while
			// Typical holds 60 fps with vsync for every setting.
			ConfigureBatteryProfile(EBatteryProfile.Scrooge, EPerfSetting.Static, 0, 3, true);
			ConfigureBatteryProfile(EBatteryProfile.Scrooge, EPerfSetting.Low, 0, 8, false);
			ConfigureBatteryProfile(EBatteryProfile.Scrooge, EPerfSetting.High, 0, 15, false);
			ConfigureBatteryProfile(EBatteryProfile.Scrooge, EPerfSetting.Custom1, 0, 15, false);
			ConfigureBatteryProfile(EBatteryProfile.Scrooge, EPerfSetting.Custom2, 0, 15, false);

			ConfigureBatteryProfile(EBatteryProfile.Mild, EPerfSetting.Static, 0, 5, true);
			ConfigureBatteryProfile(EBatteryProfile.Mild, EPerfSetting.Low, 0, 15, false);
			ConfigureBatteryProfile(EBatteryProfile.Mild, EPerfSetting.High, 2, 30, false);
			ConfigureBatteryProfile(EBatteryProfile.Mild, EPerfSetting.Custom1, 2, 30, false);
			ConfigureBatteryProfile(EBatteryProfile.Mild, EPerfSetting.Custom2, 2, 30, false);

			ConfigureBatteryProfile(EBatteryProfile.Typical, EPerfSetting.Static, 1, 60, true);
			ConfigureBatteryProfile(EBatteryProfile.Typical, EPerfSetting.Low, 1, 60, false);
			ConfigureBatteryProfile(EBatteryProfile.Typical, EPerfSetting.High, 1, 60, false);
			ConfigureBatteryProfile(EBatteryProfile.Typical, EPerfSetting.Custom1, 1, 60, false);
			ConfigureBatteryProfile(EBatteryProfile.Typical, EPerfSetting.Custom2, 1, 60, false);

			ConfigureBatteryProfile(EBatteryProfile.NoLimit, EPerfSetting.Static, 0, -1, true);
			ConfigureBatteryProfile(EBatteryProfile.NoLimit, EPerfSetting.Low, 0, -1, false);
			ConfigureBatteryProfile(EBatteryProfile.NoLimit, EPerfSetting.High, 0, -1, false);
			ConfigureBatteryProfile(EBatteryProfile.NoLimit, EPerfSetting.Custom1, 0, -1, false);
			ConfigureBatteryProfile(EBatteryProfile.NoLimit, EPerfSetting.Custom2, 0, -1, false);

			ConfigureBatteryProfile(EBatteryProfile.Custom, EPerfSetting.Static, 1, 60, true);
			ConfigureBatteryProfile(EBatteryProfile.Custom, EPerfSetting.Low, 1, 60, false);
			ConfigureBatteryProfile(EBatteryProfile.Custom, EPerfSetting.High, 1, 60, false);
			ConfigureBatteryProfile(EBatteryProfile.Custom, EPerfSetting.Custom1, 1, 60, false);
			ConfigureBatteryProfile(EBatteryProfile.Custom, EPerfSetting.Custom2, 1, 60, false);
		}

		private void UpdateUninputEvent()
		{
			// Example with the default 2.0 seconds: at 60 fps about 120 frames pass before the
			// timer drops below zero. The next Update then reapplies the profile without the High
			// override.
			if(s_InputTimer >= 0.0f)
				if((s_InputTimer -= Time.deltaTime) < 0.0f)
					s_PendingFrames = 1;
		}

		private void OnUninputEvent()
		{
			// Only the first input after an idle period schedules an apply; later input just
			// restarts the countdown.
			if(s_InputTimer < 0.0f)
				s_PendingFrames = 1;
			s_InputTimer = s_InputTime;
		}
	}
}
