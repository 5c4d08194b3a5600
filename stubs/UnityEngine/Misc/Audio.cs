// Stand-in for Unity's engine: audio. No sound is output; a source keeps its settings and "plays" its clip in game time
// (isPlaying stays true until the clip's length has elapsed, or for ever when looping).
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Seconds. Clips loaded as blank placeholders are 10 s of silence.
		public float length { get; } = 10f;
	}

	public class AudioSource : Behaviour
	{
		private bool m_Playing;
		private bool m_Paused;
		private float m_StartTime;
		private float m_StartPosition;
		private float m_PausedPosition;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float dopplerLevel { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }
		public bool ignoreListenerVolume { get; set; }

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused || clip == null)
					return false;
				if (loop)
					return true;
				return Position < clip.length;
			}
		}

		// Playback position in seconds.
		public float time
		{
			get
			{
				float p = m_Paused ? m_PausedPosition : (m_Playing ? Position : m_StartPosition);
				if (clip != null && clip.length > 0f)
					p = loop ? p % clip.length : Math.Min(p, clip.length);
				return p;
			}
			set
			{
				m_StartPosition = Math.Max(0f, value);
				m_PausedPosition = m_StartPosition;
				m_StartTime = Time.time;
			}
		}

		public void Play()
		{
			m_Playing = true;
			m_Paused = false;
			m_StartTime = Time.time;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_StartPosition = 0f;
		}

		public void Pause()
		{
			if (!m_Playing || m_Paused)
				return;
			m_PausedPosition = Position;
			m_Paused = true;
		}

		public void UnPause()
		{
			if (!m_Paused)
				return;
			m_Paused = false;
			m_StartPosition = m_PausedPosition;
			m_StartTime = Time.time;
		}

		private float Position { get { return m_StartPosition + (Time.time - m_StartTime) * Math.Abs(pitch); } }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }

		public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
	}
}
