using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;
using JalbeVio.Sound.Const;
using UnityEngine;
using Xunit;

namespace Tests.Framework
{
	public class MusicTests
	{
		[Fact]
		public void MusicChangesTrackWithFadeOutAndFadeIn()
		{
			TestHost.Fresh();
			SoundManager sound = Singleton<SoundManager>.Instance;
			sound.AddGroup(EAudioGroup.Music, PauseManager.ELayer.Music);
			sound.AddClipPath("A", "Music/A");
			sound.AddClipPath("B", "Music/B");
			MusicManager music = Singleton<MusicManager>.Instance;
			AudioGroup group = sound.GetAudioGroup(EAudioGroup.Music);
			void Frames(int n) { for (int i = 0; i < n; i++) { PlayerLoop.RunFrame(); sound.Update(); music.Update(); } }

			music.PlayMusic("A");
			AudioSource a = group.GetElements()[0].Source;
			Frames(30);
			Assert.True(a.isPlaying);
			Assert.InRange(a.volume, 0.1f, 0.4f);
			Frames(60);
			Assert.Equal(group.Volume, a.volume, 3);

			music.PlayMusicWithDelay("B", 0.5f);
			Frames(20);
			Assert.True(a.isPlaying);
			Assert.InRange(a.volume, 0.1f, 0.45f);
			Frames(20);
			AudioSource b = group.GetElements().Find(e => e.IsPlaying && e.Source != a).Source;
			Assert.Equal("B", b.clip.name);
			Assert.True(a.volume < 0.2f && b.volume < 0.2f);
			Frames(60);
			Assert.False(a.isPlaying);
			Assert.Equal(group.Volume, b.volume, 3);

			music.Stop(true);
			Frames(70);
			Assert.DoesNotContain(group.GetElements(), e => e.IsPlaying);
		}

		[Fact]
		public void SoundsStoppedTwiceOrFadedTwiceStayApart()
		{
			TestHost.Fresh();
			SoundManager sound = Singleton<SoundManager>.Instance;
			sound.AddGroup(EAudioGroup.SFX, null);
			sound.AddClipPath("Shot", "Sounds/Shot");
			AudioElement Shoot() { return sound.Play("Shot", EAudioGroup.SFX, PauseManager.ELayer.Game, 0, 0, false, false, false); }

			// A stopped sound is stopped again when its whole group is stopped.
			AudioElement first = Shoot();
			sound.Stop(first);
			sound.StopAllSoundsFromGroup(EAudioGroup.SFX, false, false);
			AudioElement a = Shoot();
			AudioElement b = Shoot();
			Assert.NotSame(a, b);
			Assert.True(a.IsPlaying && b.IsPlaying);

			// Asked twice, a one-second fade out still takes one second.
			sound.FadeOut(a, 1f);
			sound.FadeOut(a, 1f);
			for (int i = 0; i < 45; i++) { PlayerLoop.RunFrame(); sound.Update(); }
			Assert.True(a.IsPlaying);
			for (int i = 0; i < 20; i++) { PlayerLoop.RunFrame(); sound.Update(); }
			Assert.False(a.IsPlaying);
		}
	}
}
