/*
 * Supplies a UI delta time that ignores Time.timeScale. Init seeds the real-clock baseline, and
 * Update must run once per frame to refresh the value and store the clock for the next call.
 */
using UnityEngine;

public static class tk2dUITime
{
	static double lastRealTime = 0;
	
	/// <summary>
	/// Provides consistent delta time that is consistent in the editor, even when time manipulation is used.
	/// </summary>
	static float _deltaTime = 1.0f / 60.0f;
	public static float deltaTime
	{
		get { return _deltaTime; }
	}
	
	public static void Init()
	{
		lastRealTime = Time.realtimeSinceStartup;
		_deltaTime = Time.maximumDeltaTime;
	}
	
	public static void Update()
	{
		double realtimeSinceStartup = Time.realtimeSinceStartup;
		if (Time.timeScale < 0.001f)
		{
			// A scale near zero would divide by almost nothing, so real elapsed time is used
			// instead, capped at 1/15 s.
			_deltaTime = Mathf.Min (1.0f / 15.0f, (float)(realtimeSinceStartup - lastRealTime));
		}
		else
		{
			_deltaTime = Time.deltaTime / Time.timeScale;
		}
		lastRealTime = realtimeSinceStartup;
	}
}
