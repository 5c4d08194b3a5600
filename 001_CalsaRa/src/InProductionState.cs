/// <summary>
/// Runs one production cycle. Enter loads the energy the run needs and starts or resumes
/// consumption, and each Update spends energy at the owner's current use rate and publishes
/// progress as ProductionCoef. When the remaining energy reaches zero, the state hands the stock to
/// the owner and asks for InInventoryState. Too little energy pauses the owner, and touches toggle
/// the pause while this state stays current.
/// </summary>
public sealed class InProductionState : EquipmentState
{
    /// <summary>
    /// Use rates at or below this count as starved and pause production.
    /// </summary>
    private const float                         c_MinUseOfEnergy        = 0.5f;

    // Members
    private                 float               m_EnergyToUse;
    private                 float               m_EnergyToUseReverse;

    public InProductionState()
    {

    }

    public override void    Enter()
    {
        base.Enter();

        // Remaining energy restarts at the full need on every Enter; pausing does not leave this
        // state, so a pause keeps the progress.
        m_EnergyToUse = m_Owner.Datas.EnergyNeeds;
        m_EnergyToUseReverse = 1.0f / m_EnergyToUse;

        // Cleared before resuming, so the OnBeginProduction reached through the setter does not
        // grant the one-time full energy.
        m_Owner.ProductionPausedByEnergyLow = false;

        // A paused owner resumes through the setter, which itself calls OnBeginProduction, and an
        // owner that is not paused is started directly, so OnBeginProduction runs once either way.
        if( m_Owner.ProductionPaused )
        {
            // Resume production
            m_Owner.ProductionPaused = false;
        }
        else
        {
            m_Owner.OnBeginProduction();
        }
    }

    public override void    Update()
    {
        base.Update();

        if( m_Owner.ProductionPaused ) return;

        float useOfEnergy = m_Owner.CurrentUseOfEnergy;
        if( useOfEnergy > c_MinUseOfEnergy )
        {
            // A production has been made
            m_EnergyToUse -= UnityEngine.Time.deltaTime * useOfEnergy;

            if( m_EnergyToUse <= 0.0f )
            {
                // Clamped so the coefficient below is exactly 1 on the finishing frame.
                m_EnergyToUse = 0.0f;
                m_Owner.OnStopProduction();         // Notify inventory for the production count
                AskForNewState<InInventoryState>(); // Will update availableCount
            }

            m_Owner.ProductionCoef = 1.0f - (m_EnergyToUse * m_EnergyToUseReverse);
        }
        else
        {
            // Not enough Energy was given to the equipment
            m_Owner.ProductionPaused = true;
            m_Owner.ProductionPausedByEnergyLow = true;
        }
    }

    public override void    OnTouched()
    {
        base.OnTouched();

        // Pause production
        m_Owner.ProductionPaused = !m_Owner.ProductionPaused;
    }
}
