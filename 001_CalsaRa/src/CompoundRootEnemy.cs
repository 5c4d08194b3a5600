/// <summary>
/// Specializes the compound root for enemies: constructors defer to the base, and manual sprites
/// come from and return to Enemy.SliceFactory.
/// </summary>
public sealed class CompoundRootEnemy: CompoundRoot
{
    public CompoundRootEnemy(Enemy compoundable)
        : base(compoundable)
    {
    }

    public CompoundRootEnemy(Enemy compoundable, tk2dBaseSprite sprite, tk2dSpriteAnimator spriteAnimator, tk2dBaseSprite shadow, tk2dSpriteAnimator shadowAnimator)
        : base(compoundable, sprite, spriteAnimator, shadow, shadowAnimator)
    {
    }

    protected override ManualSprite CreateManualSprite()
    {
        return Enemy.SliceFactory.GetElement();
    }

    protected override void DestroyManualSprite(ManualSprite sprite)
    {
        // Pairs with CreateManualSprite, so each slice returns to the factory it came from.
        Enemy.SliceFactory.ReleaseElement(sprite);
    }
}
