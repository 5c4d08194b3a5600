/*
 * On entry, hatches the owner, which must implement IChrysalis, and plays the egg-opening sound.
 */
using UnityEngine;

/// <summary>Hatch state.</summary>
public sealed class HatchState : AIState
{
    #region Methods
    public override void Enter()
    {
        base.Enter();

        IChrysalis chrysalis = (IChrysalis) m_Owner;
        chrysalis.Hatch();
        JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlayEnemySound(SoundConfig.EEnemySound.Egg_Open);
    }
    #endregion Methods
}
