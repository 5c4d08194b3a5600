/*
 * Base for sprite-animated explosions: StartAnimation plays the named clip and applies a uniform
 * scale to the sprite. When the clip finishes, the explosion releases itself only if its
 * auto-release mode is OnAnimationEnd. Releasing also disables the component.
 */
using UnityEngine;
using JalbeVio;

public abstract class ExplosionAnimation : Explosion
{
    private tk2dSpriteAnimator m_SpriteAnimator;

    protected override void Awake()
    {
        base.Awake();
        m_SpriteAnimator = GetComponent<tk2dSpriteAnimator>();
        // The completion callback is hooked only when the animator passes IsValid; otherwise a
        // clip ending never triggers the auto-release.
        if (m_SpriteAnimator.IsValid())
        {
            m_SpriteAnimator.AnimationCompleted = OnAnimationCompleted;
        }
    }

    protected override void SelfRelease()
    {
        base.SelfRelease();
        enabled = false;
    }

    public override void StartAnimation(bool selfRelease, string clipName, float scale = 1.0f)
    {
        base.StartAnimation(selfRelease, clipName, scale);
        m_SpriteAnimator.Play(clipName);
        m_Sprite.scale = new Vector3(scale, scale, scale);
    }

    private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if(m_AutoRelease == (byte) EAutoRelease.OnAnimationEnd)
            SelfRelease();
    }
}
