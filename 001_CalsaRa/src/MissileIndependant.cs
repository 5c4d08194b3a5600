/*
 * Launches missiles from the fixed bottom-right screen corner toward a target point and plays the
 * missile launch sound, so callers supply only the target.
 */
using JalbeVio;
using UnityEngine;

public abstract class MissileIndependant : Missile
{
    public void Spawn(Vector3 target) { Spawn(ref target); }
    [System.Obsolete("use Spawn(Vector3 target) instead", true)]
    public new void Spawn(Vector3 position, Vector3 target) { throw new System.ArgumentException("Spawn must be call only with target argument"); }

    protected void Spawn(ref Vector3 target)
    {
        Vector3 position = Constants.SCREEN_BOTTOM_RIGHT;
        Spawn(ref position, ref target);
        
        MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound(SoundConfig.EWeaponSound.Missile);
	}
}
