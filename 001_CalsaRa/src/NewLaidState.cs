/*
 * On entering, requests a switch to EvolvingState, then plays the enemy egg sound through the
 * GameManager singleton's sound config.
 */
using UnityEngine;

/// <summary>Chrysalis State : NewLaid evolving.</summary>
public sealed class NewLaidState : AIState
{
    #region Methods
    public override void Enter()
    {
        base.Enter();

        AskForNewState<EvolvingState>();
        JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlayEnemySound(SoundConfig.EEnemySound.Egg);
    }
    #endregion Methods
}
