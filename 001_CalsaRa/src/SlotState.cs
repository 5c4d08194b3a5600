// Utilisation d'une machine à états pour visualiser le résultat de la production directement sur un slot.

#region InProduction
public sealed class SlotInProductionState<T> : SlotState<T> where T : Item
{
    private static readonly UnityEngine.Color c_ProgressBarInProductionColor = new UnityEngine.Color32(19, 188, 232, 255);
    private static readonly UnityEngine.Color c_ProgressBarInProductionPausedColor = new UnityEngine.Color(0.4f, 0.2f, 0.1f);
    private static readonly UnityEngine.Color c_HighlightProductionColor = new UnityEngine.Color(1f, 0.6f, 0f);
    /// <summary>
    /// Used as a 0/1 flag. Set when a pause is shown, cleared when production resumes or the state
    /// is left, so that the pause visuals are undone exactly once.
    /// </summary>
    private byte m_WasPaused; // internal state necessary... not so clean but oh well...

    public SlotInProductionState() : base() {}

    public override void Enter()
    {
        base.Enter();
        m_Owner.SetIconAlpha(1f);

        m_Owner.HighlightColorRGB = c_HighlightProductionColor;
        m_Owner.ItemFramePersistentColor = c_HighlightProductionColor;

        // The colours are set before the owner is told that production has started.
        m_Owner.OnProductionStart();
    }

    public override void Update()
    {
        base.Update();

        tk2dSlicedSprite progressBar = m_Owner.ProgressBar;
        #region Only here to see changes and see when we can leave this state
        // While the coefficient keeps updating, this runs every frame: it clears any pause
        // display, then resizes the bar.
        if (m_Owner.Equip.ProductionCoefUpdated)
        { // all right, production ok!
            float coef = m_Owner.Equip.ProductionCoef;
            if(m_WasPaused == 1)
            {
                m_Owner.HighlightColorRGB = c_HighlightProductionColor;

                m_Owner.ItemPauseSprite.gameObject.SetActive(false);
                m_WasPaused = 0;
                m_Owner.OnProductionPause(false);
            }

            m_Owner.IconAlpha = 1f;
            m_Owner.SetProgressBarDimensionsX(coef);
            // A coefficient of 0.999 or more counts as complete. For example, 0.9995 moves to the
            // produced state.
            if (coef >= 0.999f)
            { // It's now 100%!
                base.AskForNewState<SlotProducedState<T>>();
            }
            else if(progressBar.color != c_ProgressBarInProductionColor)
            {
                progressBar.color = c_ProgressBarInProductionColor;

            }
        }
        else if(m_Owner.Equip.ProductionJustPaused)
        {
            progressBar.color = c_ProgressBarInProductionPausedColor;
            m_Owner.HighlightColorRGB = m_Owner.HighlightColorBase;

            m_Owner.ItemPauseSprite.gameObject.SetActive(true);
            m_Owner.SetIconAlpha(0.85f);
            // The one-shot flag is consumed here, so the pause branch runs once per pause.
            m_Owner.Equip.ProductionJustPaused = false;

            m_WasPaused = 1;
            m_Owner.OnProductionPause(true);
        }
        #endregion
    }

    public override void Leave()
    {
        base.Leave();
        m_Owner.HighlightColorRGB = m_Owner.HighlightColorBase;

        m_Owner.ItemFramePersistentColor = UnityEngine.Color.white;
        m_Owner.CurrentItemFrameColor = UnityEngine.Color.white;

        // If the state is left while paused, the pause sprite is hidden so it does not stay over
        // the next state.
        if (m_WasPaused == 1)
        {
            m_Owner.ItemPauseSprite.gameObject.SetActive(false);
            m_WasPaused = 0;
        }
    }
}
#endregion

#region Locked
/// <summary>
/// Locked display: lock icon, dimmed icon, no highlight, white background, half-transparent frame
/// and a sleeping slot. Leave restores the sprite, the frame colour and the interface background,
/// and wakes the slot.
/// </summary>
public sealed class SlotLockedState<T> : SlotState<T> where T : Item
{
    private const string c_ItemLockSpriteName = "ItemLock";
    private static readonly UnityEngine.Color c_ItemFrameLockedColor = new UnityEngine.Color(1f, 1f, 1f, 0.5f);
    private const float c_IconLockedAlpha = 0.7f;
    private const float c_ItemFrameAlpha = 0.5f;

    public SlotLockedState() : base() {}

    public override void Enter()
    {
        base.Enter();

        m_Owner.SetLockIcon();
        m_Owner.SetIconAlpha(c_IconLockedAlpha);
        m_Owner.SetHighlightAlpha(0f);

        m_Owner.BGColorRGB = UnityEngine.Color.white;

        m_Owner.ItemFramePersistentColor = c_ItemFrameLockedColor;

        m_Owner.IsSleeping = true;
    }

    public override void Leave()
    {
        base.Leave();
        m_Owner.RestoreSprite();
        m_Owner.ItemFramePersistentColor = UnityEngine.Color.white;

        m_Owner.BGColorRGB = Constants.INTERFACE_COLOR_BASE;

        m_Owner.IsSleeping = false;
    }
}
#endregion

#region Produced
/// <summary>
/// Completed production: a full green bar with a reduced highlight. The state falls back to
/// unavailable when the coefficient updates to below 0.001.
/// </summary>
public sealed class SlotProducedState<T> : SlotState<T> where T : Item
{
    private const float c_HighlightProducedAlpha = 0.6f;
    private static readonly UnityEngine.Color c_ProducedColor = new UnityEngine.Color(0.1f,0.8f,0f);

    public SlotProducedState() : base() {}

    public override void Enter()
    {
        base.Enter();
        m_Owner.SetIconAlpha(1f);
        m_Owner.SetHighlightAlpha(c_HighlightProducedAlpha);
        m_Owner.ProgressBar.color = c_ProducedColor;
        // The bar is forced to full width because entry can happen at coefficients from 0.999
        // upward.
        m_Owner.SetProgressBarDimensionsX(1f); // we want full production progress

        m_Owner.OnProductionEnded();

    }

    public override void Update()
    {
        base.Update();
        #region To see if we see an interruption of production
        if (m_Owner.Equip.ProductionCoefUpdated)
        {
            // Only a drop to near zero leaves this state. A partial value such as 0.5 keeps the
            // produced display.
            if (m_Owner.Equip.ProductionCoef < 0.001f)
            {
                // interruption in production...
                base.AskForNewState<SlotUnavailableState<T>>();
            }
        }
        #endregion
    }
}
#endregion

#region Unavailable / Produce failed
// It can differ from a locked state because we can still see the already produced items on this slot, but with extra owner info, i.e. this slot shows a locked item or is set to an impossible recipe.
public sealed class SlotUnavailableState<T> : SlotState<T> where T : Item
{
    public const float c_IconUnavailableAlpha = 0.85f;
    private const float c_HighlightUnavailableAlpha = 0.2f;

    public SlotUnavailableState() : base() {}

    public override void Enter()
    {
        base.Enter();
        m_Owner.SetIconAlpha(c_IconUnavailableAlpha);
        m_Owner.SetHighlightAlpha(c_HighlightUnavailableAlpha);
        m_Owner.BGColorRGB = UnityEngine.Color.white;
        m_Owner.SetProgressBarDimensionsX(0f);
    }

    public override void Update()
    {
        base.Update();

        float prodCoef = m_Owner.Equip.ProductionCoef;
        // Both conditions are needed: an updated coefficient of 0.0005 keeps the slot unavailable.
        if (m_Owner.Equip.ProductionCoefUpdated && prodCoef > 0.001f)
        { // all right, production ok!
            // This check is strict. An exact 0.999 goes to the in-production state here, while
            // that state's own check uses >= and treats 0.999 as complete. For example, 0.5 leads
            // to in-production and 1.0 to produced.
            if (prodCoef > 0.999f)
            { // 100% prod!
                base.AskForNewState<SlotProducedState<T>>();
            }
            else
            { // hmm, <100%, partial production
                base.AskForNewState<SlotInProductionState<T>>();
            }
        }
    }

    public override void Leave()
    {
        base.Leave();

        // Restores only the background colour. The icon and highlight alphas are left for the next
        // state's Enter to set.
        m_Owner.BGColorRGB = Constants.INTERFACE_COLOR_BASE;
    }
}
#endregion

#region base
/// <summary>
/// Common base that fixes each slot state's owner type to SlotEquipment&lt;T&gt;, so the states can
/// read Equip, ProgressBar and the colour properties through m_Owner.
/// </summary>
public abstract class SlotState<T> : BaseState<SlotEquipment<T>> where T : Item
{
    protected SlotState() : base(){}
}
#endregion
