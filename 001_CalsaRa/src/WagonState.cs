/*
 * Base for every wagon state, typing the owner as Wagon.
 */
using UnityEngine;
using JalbeVio;

public class WagonState : BaseState<Wagon>
{
	protected WagonState()
	{
	}
}
