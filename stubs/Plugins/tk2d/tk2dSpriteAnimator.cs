// Stand-in for 2D Toolkit's sprite animation (tk2dSpriteAnimator, tk2dSpriteAnimation, clips and frames): clips advance by their fps and wrap mode, and a finished one-shot clip raises AnimationCompleted.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	/// <summary> The sprite shown on this frame; below 0 the sprite is left as it is. </summary>
	public int spriteId = -1;
}

[Serializable]
public class tk2dSpriteAnimationClip
{
	public enum WrapMode
	{
		Loop,
		Once
	}

	/// <summary> Frame rate of a clip whose data is missing. </summary>
	public const float c_DefaultFps = 30f;

	public string name = string.Empty;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = c_DefaultFps;
	public WrapMode wrapMode = WrapMode.Loop;

	/// <summary>
	/// A clip that stands for one the library does not hold: one frame that leaves the sprite as it is, at the default fps.
	/// </summary>
	internal static tk2dSpriteAnimationClip Placeholder(string name, WrapMode wrapMode)
	{
		tk2dSpriteAnimationClip clip = new tk2dSpriteAnimationClip();
		clip.name = name ?? string.Empty;
		clip.frames = new tk2dSpriteAnimationFrame[] { new tk2dSpriteAnimationFrame() };
		clip.wrapMode = wrapMode;
		return clip;
	}
}

/// <summary>
/// A library of clips.
/// </summary>
public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	internal tk2dSpriteAnimationClip GetClipByName(string name)
	{
		if(clips == null)
			return null;
		for(int i = 0; i < clips.Length; ++i)
		{
			if(clips[i] != null && clips[i].name == name)
				return clips[i];
		}
		return null;
	}
}

/// <summary>
/// Plays the clips of its library on the sprite of its GameObject, advancing in LateUpdate.
/// A clip the library does not hold (its data is missing art) is a placeholder: one frame at the default fps,
/// played once (so that what waits on its end goes on); the default clip's placeholder loops.
/// Play(name), Play() and Play(clip) go on with a clip already playing; Play(clip, startTime, fps) always restarts.
/// Serialized fields a prefab may set: library, defaultClipId.
/// </summary>
public class tk2dSpriteAnimator : MonoBehaviour
{
	private const string c_DefaultClipName = "Default";

	[SerializeField] private tk2dSpriteAnimation library;
	[SerializeField] private int defaultClipId = 0;

	/// <summary>
	/// Called when a clip that plays once reaches its end.
	/// </summary>
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	private Dictionary<string, tk2dSpriteAnimationClip> m_PlaceholderClips;
	private tk2dSpriteAnimationClip m_CurrentClip;
	private float m_ClipTime;      // in frames
	private float m_ClipFps;
	private int m_Frame = -1;
	private bool m_Playing;

	public tk2dSpriteAnimationClip CurrentClip
	{
		get { return m_CurrentClip; }
	}

	public tk2dSpriteAnimationClip DefaultClip
	{
		get
		{
			if(library != null && library.clips != null && defaultClipId >= 0 && defaultClipId < library.clips.Length && library.clips[defaultClipId] != null)
				return library.clips[defaultClipId];
			return GetPlaceholder(c_DefaultClipName, tk2dSpriteAnimationClip.WrapMode.Loop);
		}
	}

	public bool Playing
	{
		get { return m_Playing; }
	}

	public bool IsPlaying(string name)
	{
		return m_Playing && m_CurrentClip != null && m_CurrentClip.name == name;
	}

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		tk2dSpriteAnimationClip clip = library != null ? library.GetClipByName(name) : null;
		return clip ?? GetPlaceholder(name, tk2dSpriteAnimationClip.WrapMode.Once);
	}

	public void Play()
	{
		Play(m_CurrentClip ?? DefaultClip);
	}

	public void Play(string name)
	{
		Play(GetClipByName(name));
	}

	public void Play(tk2dSpriteAnimationClip clip)
	{
		if(clip == null || (clip == m_CurrentClip && m_Playing))
			return;
		Play(clip, 0f, 0f);
	}

	/// <summary>
	/// Plays the clip from clipStartTime (seconds) at overrideFps frames a second, or at the clip's fps when it is 0.
	/// </summary>
	public void Play(tk2dSpriteAnimationClip clip, float clipStartTime, float overrideFps)
	{
		if(clip == null)
			return;
		m_CurrentClip = clip;
		m_ClipFps = overrideFps > 0f ? overrideFps : clip.fps;
		m_ClipTime = clipStartTime * m_ClipFps;
		m_Frame = -1;
		m_Playing = true;
		UpdateAnimation(0f);
	}

	public void Stop()
	{
		m_Playing = false;
	}

	public virtual void LateUpdate()
	{
		UpdateAnimation(Time.deltaTime);
	}

	/// <summary>
	/// Advances the clip by deltaTime seconds and shows its frame; a clip that plays once stops on its last frame
	/// and raises AnimationCompleted.
	/// </summary>
	public void UpdateAnimation(float deltaTime)
	{
		if(!m_Playing || m_CurrentClip == null)
			return;

		m_ClipTime += deltaTime * m_ClipFps;
		int frameCount = m_CurrentClip.frames != null && m_CurrentClip.frames.Length > 0 ? m_CurrentClip.frames.Length : 1;
		int frame = (int)m_ClipTime;
		if(m_CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop)
		{
			ShowFrame(((frame % frameCount) + frameCount) % frameCount);
			return;
		}

		if(frame < frameCount)
		{
			ShowFrame(Mathf.Max(0, frame));
			return;
		}

		ShowFrame(frameCount - 1);
		m_Playing = false;
		if(AnimationCompleted != null)
			AnimationCompleted(this, m_CurrentClip);
	}

	private void ShowFrame(int frame)
	{
		if(frame == m_Frame)
			return;
		m_Frame = frame;
		tk2dSpriteAnimationFrame[] frames = m_CurrentClip.frames;
		if(frames == null || frame >= frames.Length || frames[frame] == null || frames[frame].spriteId < 0)
			return;
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if(sprite == null)
			return;
		if(frames[frame].spriteCollection != null && frames[frame].spriteCollection != sprite.Collection)
			sprite.SetSprite(frames[frame].spriteCollection.Definition(frames[frame].spriteId).name);
		else
			sprite.SetSprite(frames[frame].spriteId);
	}

	private tk2dSpriteAnimationClip GetPlaceholder(string name, tk2dSpriteAnimationClip.WrapMode wrapMode)
	{
		string key = name ?? string.Empty;
		tk2dSpriteAnimationClip clip;
		if(m_PlaceholderClips == null)
			m_PlaceholderClips = new Dictionary<string, tk2dSpriteAnimationClip>();
		if(!m_PlaceholderClips.TryGetValue(key, out clip))
		{
			clip = tk2dSpriteAnimationClip.Placeholder(key, wrapMode);
			m_PlaceholderClips.Add(key, clip);
		}
		return clip;
	}
}
