/*
 * Runs the timed hand-over from the wagon's previous laser to its next laser while the wagon keeps
 * moving on its rail. One shared timer drives both sides: the previous laser fades out after its
 * own waiting duration, and the next laser fades in after its waiting duration, optionally pushed
 * back until the fade-out is over. Bits in a mask record activation and the end of each side. Once
 * both sides have ended, the owner finalizes the transition and the state asks for MoveToState.
 */
using UnityEngine;
using JalbeVio;

public sealed class StartFireState : WagonState
{
	/// <summary>
	/// Flags are single bits so several can be set, cleared or tested together in one call.
	/// </summary>
	public enum EBools : byte
	{
		None							= 0,
		NextLaserActivated				= 1 << 0,
		PreviousLaserTransitionEnded	= 1 << 1,
		NextLaserTransitionEnded		= 1 << 2,
	}

	/// <summary>
	/// Fade-out progress, in seconds counted after the previous laser's waiting duration.
	/// </summary>
	private float						m_ActiveLaserTransitionTimer;
	private float						m_NextLaserTransitionTimer;
	/// <summary>
	/// Time since Enter or the last restart; both waiting durations are measured against it.
	/// </summary>
	private float						m_TransitionTimer;

	/// <summary>
	/// Cached at Enter so Update can tell when the owner's next laser appears or goes away.
	/// </summary>
	private Laser						m_NextLaser;

	private EBools						m_BoolsMask;

	public StartFireState()
	{
	}

	public override void Enter()
	{
		base.Enter();

		Reset();

		m_NextLaser	= m_Owner.NextLaser;
	}

	public override void Update()
	{
		base.Update();

		m_Owner.MoveOnRail();

		// If one of the two is set and the other is not, Enter runs again, which resets all timers
		// and flags and starts the hand-over over.
		if ((bool)m_NextLaser != (bool)m_Owner.NextLaser)
		{
			Enter();
			return;
		}

		m_TransitionTimer += Time.deltaTime;

		if (!IsBool(EBools.PreviousLaserTransitionEnded))
		{
			UpdatePreviousLaser();
		}

		if (!IsBool(EBools.NextLaserTransitionEnded))
		{
			UpdateNextLaser();
		}

		// IsBool needs every bit passed, so this is true only once both sides have ended.
		if (IsBool(EBools.PreviousLaserTransitionEnded | EBools.NextLaserTransitionEnded))
		{
			m_Owner.FinalizeLaserTransition();
			AskForNewState<MoveToState>();
		}
	}

	public override void Reset()
	{
		m_ActiveLaserTransitionTimer	= 0f;
		m_NextLaserTransitionTimer		= 0f;
		m_TransitionTimer				= 0f;

		SetBool(EBools.NextLaserActivated | EBools.PreviousLaserTransitionEnded | EBools.NextLaserTransitionEnded, false);
	}

	private void UpdatePreviousLaser()
	{
		Laser currentLaser = m_Owner.PreviousLaser;

		if ((object)currentLaser == null)
		{
			SetBool(EBools.PreviousLaserTransitionEnded, true);
			return;
		}

		LaserVisual visual = currentLaser.Visual;

		float waitingDurationToStartTransitionOut = visual.WaitingDurationToStartTransitionOut;

		if (m_TransitionTimer < waitingDurationToStartTransitionOut)
			return;

		float timerDifference = m_TransitionTimer - waitingDurationToStartTransitionOut;

		float delta = Time.deltaTime;

		// Only the time past the wait counts. With a wait of 1.0, a timer going from 0.98 to 1.03
		// and a delta of 0.05, this adds 0.03; later frames add the full delta.
		m_ActiveLaserTransitionTimer += (timerDifference > delta)
			? delta
			: timerDifference;

		float transitionOutDuration = visual.TransitionOutDuration;

		// Past the end, the fade-out is driven with exactly its duration before the laser is
		// deactivated, so the last value never overshoots.
		if (m_ActiveLaserTransitionTimer > transitionOutDuration)
		{
			m_Owner.UpdateTransitionOut(transitionOutDuration);

			m_Owner.DeactivatePreviousLaser();

			SetBool(EBools.PreviousLaserTransitionEnded, true);
		}
		else
		{
			m_Owner.UpdateTransitionOut(m_ActiveLaserTransitionTimer);
		}
	}

	private void UpdateNextLaser()
	{
		Laser previousLaser = m_Owner.PreviousLaser;
		Laser nextLaser		= m_Owner.NextLaser;

		if ((object)nextLaser == null)
		{
			SetBool(EBools.NextLaserTransitionEnded, true);
			return;
		}

		LaserVisual nextLaserVisual = nextLaser.Visual;

		float waitingDurationToStartTransitionIn = nextLaserVisual.WaitingDurationToStartTransitionIn;

		// Delays the fade-in until the fade-out is over. With an in-wait of 0.2, an out-wait of
		// 0.5 and an out-duration of 1, the fade-in starts at 1.7.
		if ((object)previousLaser != null && nextLaserVisual.StartingTransitionInAfterTransitionOut)
		{
			LaserVisual previousLaserVisual = previousLaser.Visual;

			float waitingDurationToStartTransitionOut = previousLaserVisual.WaitingDurationToStartTransitionOut;

			waitingDurationToStartTransitionIn += waitingDurationToStartTransitionOut +
				previousLaserVisual.TransitionOutDuration;
		}

		if (m_TransitionTimer < waitingDurationToStartTransitionIn)
			return;

		float timerDifference = m_TransitionTimer - waitingDurationToStartTransitionIn;

		float delta = Time.deltaTime;

		m_NextLaserTransitionTimer += (timerDifference > delta) ? delta : timerDifference;

		// The flag makes sure ActivateNextLaser is called once, on the first frame past the wait.
		if (!IsBool(EBools.NextLaserActivated))
		{
			SetBool(EBools.NextLaserActivated, true);

			m_Owner.ActivateNextLaser();
		}

		float transitionInDuration = nextLaserVisual.TransitionInDuration;

		if (m_NextLaserTransitionTimer > transitionInDuration)
		{
			m_Owner.UpdateTransitionIn(transitionInDuration);

			SetBool(EBools.NextLaserTransitionEnded, true);
		}
		else
		{
			m_Owner.UpdateTransitionIn(m_NextLaserTransitionTimer);
		}
	}

	private bool IsBool(EBools value)
	{
		return (m_BoolsMask & value) == value;
	}

	private void SetBool(EBools refEnum, bool value)
	{
		if (value)
		{
			m_BoolsMask |= refEnum;
		}
		else
		{
			m_BoolsMask &= ~refEnum;
		}
	}
}
