/*
 * Modifiers component for AI owners; its constructor only passes the owner to the base.
 */
using JalbeVio;

public sealed class AIModifiersComponent : ModifiersComponent<AI>
{
    public AIModifiersComponent(AI owner)
        : base(owner)
    { }
}
