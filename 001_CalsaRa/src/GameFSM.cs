/*
 * Runs the game's fading state machine from SplashScreenState with a 0.1 s fade. On each change it
 * remembers the state being left, so ComesFrom can report where the current state came from.
 * Between states it writes saves, frees memory, and logs heap figures before and after when the
 * "Memory" log type is on.
 */
#define GAME_FSM
using UnityEngine;
using UnityEngine.Profiling;
using JalbeVio;

public sealed class GameFSM : FadeFSM<GameManager, Fader>
{
	#region Constants
	private const float								c_FadeDuration				= .1f;
	#endregion



	#region Private Fields
	private GameState								m_PreviousState				= null;
	#endregion





	public GameFSM(GameManager owner, Fader fader)
		: base(owner, fader)
	{
		LogMemory("OnStart", string.Empty);
		InitializeFSM<SplashScreenState>(new BaseState<GameManager>[0]);
	}
	public bool ComesFrom<S>() where S : GameState
	{
		// Returns false before the first transition, while no previous state exists yet.
		return (m_PreviousState != null && (m_PreviousState is S));
	}





	#region FSM
	public override void UpdateFSM()
	{
		base.UpdateFSM();
	}
	public void OnPause(bool paused)
	{
		m_CurrentState.OnPause(paused);
	}
	protected override void BetweenState()
	{
		base.BetweenState();
		SaveManager.Instance.WriteSaves();
		LogMemory("BetweenStateBefore");
		Misc.FreeMem();
		LogMemory("BetweenStateAfter");
	}
	protected override void ChangeStateInternal(BaseState<GameManager> newState)
	{
		// Record the outgoing state before base switches, so m_PreviousState holds the state just
		// left and not the new one.
		m_PreviousState				= (GameState)m_CurrentState;
		base.ChangeStateInternal(newState);
	}
	#endregion

	#region Fader
	protected override float FadeDuration
	{
		get
		{
			return (c_FadeDuration);
		}
	}
	#endregion

	#region Logs
	private void LogMemory(string when)
	{
		// The check here stops the state-names string from being built when memory logging is off.
		if (XKLog.IsLogTypeEnabled("Memory") == true)
			LogMemory(when, string.Format("{0} -> {1}", m_PreviousState.GetType(), m_NextState.GetType()));
	}
	private static void	LogMemory(string when, string states)
	{
		if (XKLog.IsLogTypeEnabled("Memory") == true)
		{
			XKLog.Log("Memory", string.Format("{0} {1}\nUsedHeapSize :\t\t\t\t{2}\nMonoHeapSize :\t\t\t\t{3}\nMonoUsedSize :\t\t\t\t{4}\nTotalAllocated :\t\t\t\t{5}\nTotalReserved :\t\t\t\t{6}\nTotalUnusedReserved :\t{7}", when, states,
						ConvertToReadable(Profiler.usedHeapSizeLong),
						ConvertToReadable(Profiler.GetMonoHeapSizeLong()),
						ConvertToReadable(Profiler.GetMonoUsedSizeLong()),
						ConvertToReadable(Profiler.GetTotalAllocatedMemoryLong()),
						ConvertToReadable(Profiler.GetTotalReservedMemoryLong()),
						ConvertToReadable(Profiler.GetTotalUnusedReservedMemoryLong())
						));
			ObjectCounter.DisplayCountersSinceLastCall(when);
		}
	}
	private static string ConvertToReadable(long value)
	{
		// The spaces are literal and the zeros pad the number, so 1234 gives "000 001 234". Values
		// above nine digits put the extra digits in front, so 1234567890 gives "1234 567 890".
		return (value.ToString("000 000 000"));
	}
	#endregion
}
