/*
 * Base for AI states: on entry it routes the owner's AnimationCompleted callback to this state's
 * overridable handler, which does nothing by default.
 */
using JalbeVio;

public abstract class AIState : BaseState<AI>
{
    #region Methods
    public override void Enter()
    {
        base.Enter();

        m_Owner.AnimationCompleted = OnAnimationCompleted;
    }

    protected virtual void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) { }
    #endregion Methods
}
