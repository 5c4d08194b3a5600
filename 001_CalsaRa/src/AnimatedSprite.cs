/*
 * Looks up the tk2d sprite and sprite animator on its own GameObject when it wakes, exposes them
 * read-only, and turns off its own per-frame updates.
 */
using JalbeVio;

public sealed class AnimatedSprite : XKBehaviour
{
    private tk2dBaseSprite m_Sprite = null;
    private tk2dSpriteAnimator m_SpriteAnimator = null;

    protected override void Awake()
    {
        base.Awake();

        m_Sprite = GetComponent<tk2dBaseSprite>();
        m_SpriteAnimator = GetComponent<tk2dSpriteAnimator>();

        m_Sprite.IsValid();
        m_SpriteAnimator.IsValid();

        enabled = false;
    }

    public tk2dBaseSprite Sprite { get { return m_Sprite; } }

    public tk2dSpriteAnimator SpriteAnimator { get { return m_SpriteAnimator; } }
}
