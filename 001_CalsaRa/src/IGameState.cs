/*
 * Marks the states of the game's FSM (GameState and its subclasses).
 */
public interface IGameState
{
}
