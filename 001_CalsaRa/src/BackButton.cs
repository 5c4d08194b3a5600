using JalbeVio;

/// <summary>
/// Pause/Back buttons for the game interface.
/// </summary>
public sealed class BackButton : XKBehaviour
{
}

/* EOF */
