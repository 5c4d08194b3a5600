/// <summary>
/// Reports how much energy the producer yields per second.
/// </summary>
public interface IEnergyProducer
{
    float EnergyPerSecond {get;}
}
