/*
 * Sets up and drives the game's audio through SoundManager. The static InitSoundManager creates
 * the audio groups, sets their volumes, registers resource paths for the sound keys and preloads
 * some clips. Instance methods then play interface and enemy effects and one ambient track.
 * PlayMusic records the current track and its key, and Update restarts that key whenever the track
 * stops, until StopMusic clears it. Playback is skipped while GameManager reports sound as
 * disabled.
 */
using System;
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;

public class SoundConfig : XKObject
{
	#region Nested Definition
	/// <summary>
	/// Ambient track keys; None marks that no music is current.
	/// </summary>
	public enum EAmbient : byte
	{
		Menu,
		InGame,
		None,
	}
	/// <summary>
	/// Enemy clip keys. Count has no clip path, and InitEnemies preloads only Die; the others are
	/// only given paths.
	/// </summary>
	public enum EEnemySound : byte
	{
		Cricket,
		Die,
		Egg,
		Egg_Open,
		FishStick,
		HornetMother,
		Rot,
		Hornet,
		Count,
	}
	public enum EItemSound : byte
	{
		AirPlane,
		AirPlane_Strike,
		Drone,
		Lure,
		Mirror,
		NuclearStation,
		Prism,
		Turret,
		Turret_Shot,
	}
	/// <summary>
	/// Extra group keys passed to SoundManager in the same places as the library's EAudioGroup
	/// values.
	/// </summary>
	public enum ELCAudioGroup : byte
	{
		InGameMusic = 5,
		EnemyFX,
	}
	public enum ELaserSound : byte
	{
		Laser_Normal,
	}
	public enum EMenuSound : byte
	{
		Bip,
	}
	public enum EVortexSound : byte
	{
		Portal_Open,
		Portal_Close,
	}
	public enum EWeaponSound : byte
	{
		ElectricBow,
		Gas,
		Missile,
		Nuclear,
	}
	#endregion

	private const float c_MusicFadeIn = 0;
	private const float c_MusicFadeOut = 0;
	/// <summary>
	/// With a zero pause, Update restarts a finished track on the first frame it sees it stopped:
	/// the timer starts at 0, and one frame's deltaTime makes it negative.
	/// </summary>
	private const float c_MusicPauseDuration = 0;

	private const float c_MusicVol = 0.75f;
	private const float c_SFXVol = 1;

	private AudioElement m_CurrentMusic;
	private EAmbient m_CurrentAmbiantReference = EAmbient.None;
	/// <summary>
	/// Counts down only while the current track is not playing; PlayMusic resets it.
	/// </summary>
	private float m_MusicPauseTimer = -1;

	public static void InitSoundManager(SoundManager soundManager)
	{
		// init groups
		soundManager.AddGroup(JalbeVio.Sound.Const.EAudioGroup.Music,            null);
		// Groups are created before InitVolumes, which fetches them with GetAudioGroup to set
		// their volumes.
		soundManager.AddGroup(JalbeVio.Sound.Const.EAudioGroup.Interface,        null);
		soundManager.AddGroup(ELCAudioGroup.EnemyFX,      null);

		// init volumes
		InitVolumes(soundManager);

		// load ambiant and SFXs
		InitAmbiant(soundManager);
		// Preloaded in this sequence are the menu ambient, the enemy death clip and every value of
		// the item, laser, menu, vortex and weapon enums. Other keys only receive paths.
		InitEnemies(soundManager);
		InitItem(soundManager);
		InitLaser(soundManager);
		InitMenu(soundManager);
		InitVortex(soundManager);
		InitWeapon(soundManager);
	}

	public override void Update()
	{
		base.Update();

		// A stopped track is restarted once the pause timer runs out. With no current track,
		// because sound was disabled or StopMusic ran, nothing restarts.
		if(m_CurrentMusic != null && !m_CurrentMusic.IsPlaying)
		{
			m_MusicPauseTimer -= Time.deltaTime;
			if(m_MusicPauseTimer < 0)
			{
				PlayMusic(m_CurrentAmbiantReference);
			}
		}
	}

	public void PlaySound(object clipRef)
	{
		// Interface-group effects; when sound is disabled they are dropped, not queued.
		PlaySound(clipRef, JalbeVio.Sound.Const.EAudioGroup.Interface);
	}
	public void PlayEnemySound(object clipRef)
	{
		PlaySound(clipRef, ELCAudioGroup.EnemyFX);
	}
	public void PlayMusic(EAmbient clipRef)
	{
		// no new music if already playing
		if((m_CurrentMusic != null) && m_CurrentMusic.IsPlaying && (m_CurrentAmbiantReference == clipRef))
		{
			XKLog.Log("Sound", clipRef + " already playing");
			return;
		}

		// The same key is replayed only after its track has stopped, which is how Update loops it;
		// a different key always replaces the current track.
		m_MusicPauseTimer = c_MusicPauseDuration;

		SoundManager soundManager = Singleton<SoundManager>.Instance;

		// stop current music
		if(m_CurrentMusic != null)
		{
			// This runs before the sound-enabled check, so calling PlayMusic with sound disabled
			// silences the current music.
			soundManager.Stop(m_CurrentMusic);
		}

		if(MonoBehaviourPersistantSingleton<GameManager>.Instance.IsSoundEnabled)
		{
			// play new music
			m_CurrentAmbiantReference = clipRef;
			// The in-game ambient plays in the InGameMusic group; every other key plays in the
			// library Music group.
			m_CurrentMusic = soundManager.Play(clipRef,
																				clipRef == EAmbient.InGame ? (object)ELCAudioGroup.InGameMusic : (object)JalbeVio.Sound.Const.EAudioGroup.Music,
																				PauseManager.ELayer.Game,
																				c_MusicFadeIn,
																				c_MusicFadeOut,
																				false,
																				false,
																				false);
		}
		else
		{
			// Clearing both fields keeps Update from retrying while sound is off.
			m_CurrentAmbiantReference = EAmbient.None;
			m_CurrentMusic = null;
		}
	}
	public void StopMusic()
	{
		if(m_CurrentMusic != null)
		{
			SoundManager soundManager = Singleton<SoundManager>.Instance;
			soundManager.Stop(m_CurrentMusic);
			// With the track cleared, Update stops restarting music until the next PlayMusic.
			m_CurrentMusic = null;
			m_CurrentAmbiantReference = EAmbient.None;
		}
	}

	private void PlaySound(object clipRef, object groupRef)
	{
		if(MonoBehaviourPersistantSingleton<GameManager>.Instance.IsSoundEnabled)
		{
			Singleton<SoundManager>.Instance.Play(clipRef,
																						groupRef,
																						PauseManager.ELayer.Game,
																						0,
																						0,
																						c_SFXVol,
																						64,
																						false,
																						false,
																						false);
		}
	}

	private static void InitVolumes(SoundManager soundMgr)
	{
		soundMgr.MasterVolume = 1f;
		AudioGroup audioGroup = soundMgr.GetAudioGroup(JalbeVio.Sound.Const.EAudioGroup.Music);
		// Music sits at 0.75, while interface and enemy effects share the full SFX volume.
		audioGroup.Volume = c_MusicVol;

		audioGroup = soundMgr.GetAudioGroup(JalbeVio.Sound.Const.EAudioGroup.Interface);
		audioGroup.Volume = c_SFXVol;

		audioGroup = soundMgr.GetAudioGroup(ELCAudioGroup.EnemyFX);
		audioGroup.Volume = c_SFXVol;
	}

	static private void InitAmbiant(SoundManager soundManager)
	{
		soundManager.AddClipPath(EAmbient.Menu, "Sounds/Ambient/Ambient_Menu");
		// Several paths are registered under one key, here two in-game tracks.
		soundManager.AddClipPath(EAmbient.InGame, "Sounds/Ambient/Ambient_InGame_1", "Sounds/Ambient/Ambient_InGame_2");
		soundManager.LoadClip(EAmbient.Menu);
	}
	static private void InitEnemies(SoundManager soundManager)
	{
		soundManager.AddClipPath(EEnemySound.Cricket,      "Sounds/Enemy/Cricket");
		soundManager.AddClipPath(EEnemySound.Die,          "Sounds/Enemy/Die");
		soundManager.AddClipPath(EEnemySound.Egg,          "Sounds/Enemy/Egg");
		soundManager.AddClipPath(EEnemySound.Egg_Open,     "Sounds/Enemy/Egg_Open_1", "Sounds/Enemy/Egg_Open_2", "Sounds/Enemy/Egg_Open_3");
		soundManager.AddClipPath(EEnemySound.FishStick,    "Sounds/Enemy/FishStick");
		soundManager.AddClipPath(EEnemySound.HornetMother, "Sounds/Enemy/HornetMother");
		soundManager.AddClipPath(EEnemySound.Rot,          "Sounds/Enemy/Rot");
		soundManager.AddClipPath(EEnemySound.Hornet,       "Sounds/Enemy/SimpleHornet_1", "Sounds/Enemy/SimpleHornet_2", "Sounds/Enemy/SimpleHornet_3");

		soundManager.LoadClip(EEnemySound.Die);
	}
	static private void InitVortex(SoundManager soundManager)
	{
		soundManager.AddClipPath(EVortexSound.Portal_Open,  "Sounds/Vortex/Portal_Open");
		soundManager.AddClipPath(EVortexSound.Portal_Close, "Sounds/Vortex/Portal_Close");
		// Loads every value of the enum, which here are exactly the keys registered above.
		LoadAllClipFromEnum(soundManager, typeof(EVortexSound));
	}
	static private void InitLaser(SoundManager soundManager)
	{
		soundManager.AddClipPath(ELaserSound.Laser_Normal, "Sounds/Laser/Laser_Normal");
		LoadAllClipFromEnum(soundManager, typeof(ELaserSound));
	}
	static private void InitWeapon(SoundManager soundManager)
	{
		soundManager.AddClipPath(EWeaponSound.ElectricBow, "Sounds/Weapon/ElectricBow");
		soundManager.AddClipPath(EWeaponSound.Gas,         "Sounds/Weapon/Gas");
		soundManager.AddClipPath(EWeaponSound.Missile,     "Sounds/Weapon/Missile");
		soundManager.AddClipPath(EWeaponSound.Nuclear,     "Sounds/Weapon/Nuclear");

		LoadAllClipFromEnum(soundManager, typeof(EWeaponSound));
	}
	static private void InitItem(SoundManager soundManager)
	{
		soundManager.AddClipPath(EItemSound.AirPlane,         "Sounds/Item/AirPlane");
		soundManager.AddClipPath(EItemSound.AirPlane_Strike,  "Sounds/Item/AirPlane_Strike");
		soundManager.AddClipPath(EItemSound.Drone,            "Sounds/Item/Drone");
		soundManager.AddClipPath(EItemSound.Lure,             "Sounds/Item/Lure");
		soundManager.AddClipPath(EItemSound.Mirror,           "Sounds/Item/Mirror");
		soundManager.AddClipPath(EItemSound.NuclearStation,   "Sounds/Item/NuclearStation");
		soundManager.AddClipPath(EItemSound.Prism,            "Sounds/Item/Prism");
		soundManager.AddClipPath(EItemSound.Turret,           "Sounds/Item/Turret");
		soundManager.AddClipPath(EItemSound.Turret_Shot,      "Sounds/Item/Turret_Shot");

		LoadAllClipFromEnum(soundManager, typeof(EItemSound));
	}
	static private void InitMenu(SoundManager soundManager)
	{
		soundManager.AddClipPath(EMenuSound.Bip, "Sounds/Menu/Bip");
		LoadAllClipFromEnum(soundManager, typeof(EMenuSound));
	}
	static private void LoadAllClipFromEnum(SoundManager soundManager, Type enumType)
	{
		// Enum.GetValues yields values of the enum type itself, so LoadClip receives the same kind
		// of key that AddClipPath did.
		Array enumValues = Enum.GetValues(enumType);
		for(int i = 0; i < enumValues.Length; i++) {
			soundManager.LoadClip(enumValues.GetValue(i));
		}
	}
}
