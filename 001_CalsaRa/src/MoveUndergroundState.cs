/*
 * State class with no behaviour of its own beyond the AIState base.
 */
using UnityEngine;
using JalbeVio;

public sealed class MoveUndergroundState : AIState
{
	public MoveUndergroundState() { }
	
}
