/// <summary>
/// Each update fetches this ally's laser and cross attackers, runs the base update, applies laser
/// effects when CheckApplyLaserEffects agrees (by default, any laser attacker), then clears both.
/// </summary>
public abstract class HitableAlly : Ally, IHitable
{
    protected HitableAlly()
    {
    }

    protected override void OnUpdate()
    {
        DynamicEntity.InGame.CheckIsHit(this, out m_LaserAttackers, out m_CrossAttackers);

        base.OnUpdate();

        if (CheckApplyLaserEffects())
        {
            ApplyLaserEffects();
        }

        m_LaserAttackers = null;
        m_CrossAttackers = null;
    }

    protected virtual bool CheckApplyLaserEffects()
    {
        return m_LaserAttackers != null && m_LaserAttackers.Length > 0;
    }

    protected abstract void ApplyLaserEffects();
}
