/*
 * A Unity component that caches the sprite and animator of a laser's body and of its end piece.
 * Awake takes both from its own object. It then treats the first child as the end piece, caches
 * that child's sprite and animator, and hides it until something reactivates it. The Color setter
 * paints the body and the end in one call.
 */
using UnityEngine;

using JalbeVio;

public sealed class LaserBehaviour : XKBehaviour {
    private LaserVisual             m_ActiveLaser;
    private DistortingSprite        m_Sprite;
    private tk2dSpriteAnimator      m_SpriteAnimator;

    private tk2dSprite              m_LaserEndSprite;
    private tk2dSpriteAnimator      m_LaserEndSpriteAnimator;

    public LaserBehaviour(){}

    protected override void Awake() {
        base.Awake();

        m_Sprite = GetComponent<DistortingSprite>();
        m_SpriteAnimator = GetComponent<tk2dSpriteAnimator>();
        Assert_IsNotNull(m_Sprite, m_SpriteAnimator);

        // The end piece is always child 0. IsValid guards the lookups, so without it the end
        // sprite fields stay null.
        Transform laserEndTransform = transform.GetChild(0);
        if (laserEndTransform.IsValid()) {
            m_LaserEndSprite = laserEndTransform.GetComponent<tk2dSprite>();
            m_LaserEndSpriteAnimator = laserEndTransform.GetComponent<tk2dSpriteAnimator>();
            Assert_IsNotNull(m_LaserEndSprite, m_LaserEndSpriteAnimator);
            laserEndTransform.gameObject.SetActive(false);
        }
    }

    public LaserVisual ActiveLaser {set { m_ActiveLaser = value; } }
    public DistortingSprite Sprite { get { return m_Sprite; } }
    public tk2dSpriteAnimator SpriteAnimator { get { return m_SpriteAnimator; } }

    public tk2dSprite LaserEndSprite { get { return m_LaserEndSprite; } }
    public tk2dSpriteAnimator LaserEndSpriteAnimator { get { return m_LaserEndSpriteAnimator; } }

    public Color Color {
        get { return m_Sprite.color; }
        // The setter writes the end sprite as well, so it depends on Awake having found the end
        // child; the getter reads only the body colour.
        set { m_Sprite.color = value; m_LaserEndSprite.color = value; }
    }
    
}
