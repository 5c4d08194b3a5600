/*
 * A minimal energy producer whose per-second output is set from outside and which keeps no other
 * state.
 */
using JalbeVio;

public sealed class DefaultEnergyProducer : XKObject, IEnergyProducer
{
//= Instance ======================================================================================

	public DefaultEnergyProducer() {}

//= IEnergyProducer Implementation ================================================================

	public float EnergyPerSecond { get; set; }
}
