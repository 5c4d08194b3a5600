/*
 * Keeps, for each EPerfSetting value, a vertical-sync count, a framerate cap and a no-camera flag
 * in three parallel arrays indexed by the enum's integer value. Initialize fills in defaults,
 * SetSetting overwrites one setting's three values, and the getters read them back. Shutdown
 * releases the arrays, so no getter, SetSetting or second Initialize may run after it.
 */
using UnityEngine;

namespace JalbeVio.Battery
{
    public class BatteryProfile : XKObject
    {
        public override void Initialize()
        {
            base.Initialize();

            SetDefaultValues();
        }

        public override void Shutdown()
        {
            base.Shutdown();

            m_VerticalSync = null;
            m_FramerateCap = null;
            m_NoCamera = null;
        }

        
        public void SetSetting(EPerfSetting setting, int vsync, int framerateCap, bool noCamera)
        {
            m_VerticalSync[(int)setting] = vsync;
            m_FramerateCap[(int)setting] = framerateCap;
            // The requested flag is ANDed with AuthorizeNoCamera, so a refused request stores
            // false and does not keep the earlier value. An index outside 0..Count-1 throws.
            m_NoCamera[(int)setting]     = noCamera && AuthorizeNoCamera(setting);
        }

        public int  GetVSync(EPerfSetting setting)      { return m_VerticalSync[(int)setting];  }
        public int  GetFramerate(EPerfSetting setting)  { return m_FramerateCap[(int)setting];  }
        public bool GetNoCamera(EPerfSetting setting)   { return m_NoCamera[(int)setting];      }

        private void SetDefaultValues()
        {
            for (int setting = 0; setting < (int)EPerfSetting.Count; setting++)
            {
                m_VerticalSync[setting] = 1;
                m_FramerateCap[setting] = -1;
                m_NoCamera[setting] = false;
            }
        }

        /// <summary>
        /// The flag is allowed only for setting 0 on a platform other than WebGL; each refusal is
        /// logged with its reason.
        /// </summary>
        private bool AuthorizeNoCamera(EPerfSetting setting)
        {
            // For testing, prevent nocamera with setting != 0, cause then PS doesn't hibernate the app on screen lock
            if (setting > 0)
            {
                XKLog.Log("Error", "BatterProfile.SetSetting() failed - noCamera is prohibited with: " + setting);
                return false;
            }
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                XKLog.Log("Info", "BatterProfile.SetSetting() failed - noCamera is prohibited on WebGL");
                return false;
            }
            return true;
        }


        private int[]  m_VerticalSync = new int[(int)EPerfSetting.Count];
        private int[]  m_FramerateCap = new int[(int)EPerfSetting.Count];
        private bool[] m_NoCamera     = new bool[(int)EPerfSetting.Count];
    }
}
