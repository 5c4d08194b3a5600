/*
 * Plays a rewarded video or an image ad after the fade-out finishes, with music stopped, and then
 * runs one of two continuations that the caller supplies. Set YesNextState, NoNextState and AdType
 * before the state is entered, because Leave clears both continuations and unsubscribes from the
 * ad-ended event.
 */
#define AD_STATE
using System;
using JalbeVio;

public sealed class AdState : GameState
{
	#region Constants
	public const int				c_CoinReward		= 1;
	#endregion



	#region Enum
	public enum						EAdType : byte
	{
		Video,
		Image
	}
	#endregion



	private Action					m_YesNextState;
	private Action					m_NoNextState;

	private EAdType					m_AdType			= EAdType.Video;





	#region State
	public override void Enter()
	{
		base.Enter();
		m_Owner.SoundConfig.StopMusic();
		AdsManager.AdEndedEvent	+= OnEndAd;
	}
	public override void Leave()
	{
		base.Leave();
		m_YesNextState		= null;
		m_NoNextState		= null;
		AdsManager.AdEndedEvent	-= OnEndAd;
	}

	public override void OnEndFadeOut()
	{
		base.OnEndFadeOut();

		if (m_AdType == EAdType.Video)
			AdsManager.ShowVideoAd(EAdZone.rewardedVideo);
		else
			AdsManager.ShowImageAd();
	}
	public override void OnEscape()
	{

	}
	#endregion

	#region Set
	public Action					YesNextState
	{
		set
		{
			m_YesNextState			= value;
		}
	}
	public Action					NoNextState
	{
		set
		{
			m_NoNextState			= value;
		}
	}
	public EAdType					AdType
	{
		set
		{
			m_AdType				= value;
		}
	}
	#endregion



	#region Ads CallBacks
	/// <summary>
	/// Only a video with a Reward result adds one coin, counts the watch and takes the yes path;
	/// image ads and unrewarded videos take the no path.
	/// </summary>
	private void OnEndAd(EAdResult result)
	{
		if (m_AdType == EAdType.Video)
		{
			if (result == EAdResult.Reward)
			{
				m_Owner.PlayerCoins++;
				++m_Owner.TotalWatchAdd;
				m_YesNextState();
			}
			else
				m_NoNextState();
		}
		else
		{
			m_NoNextState();
		}
	}
	#endregion
}
