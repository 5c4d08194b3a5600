/// <summary>
/// States an energy need per second and receives a supplied amount as a coefficient.
/// </summary>
public interface IEnergyConsumer
{
    float EnergyRequirementPerSecond { get; }
    void ReceiveEnergy(float amountCoef);
}
