/*
 * Lays a chrysalis of type T on a fixed timer. Spawn starts the countdown, OnUpdate runs it down
 * while the hen is not frozen, and Lay drops an egg behind the body and restarts the countdown.
 */
using UnityEngine;

public abstract class Hen<T> : Enemy where T : Enemy, IChrysalis
{
    /// <summary>
    /// This offset is rotated by the body's rotation, so the egg appears 60 units opposite the
    /// body's up axis.
    /// </summary>
    private static readonly Vector3 c_EggPosDecal = new Vector3(0, -60, 0);

    private float m_TimeBeforeNextLaying;

    #region Enemy Interface

    public override bool Spawn(ref Vector3 position)
    {
        var result = base.Spawn(ref position);
        ResetLayingTime();

        return result;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (IsFrozen)
        {
            return;
        }

        m_TimeBeforeNextLaying -= Time.deltaTime;
        if (m_TimeBeforeNextLaying <= 0)
        {
            Lay();
        }
    }

    #endregion

    private void ResetLayingTime()
    {
        m_TimeBeforeNextLaying = TimeBetweenLaying;
    }

    private void Lay()
    {
        Vector3 eggPos = transform.position + (transform.rotation * c_EggPosDecal);
        if (Map.Contains(eggPos))
        {
            SpawnChrysalisAt<T>(eggPos);
        }

        // The timer is reset even when the egg point is off the map or the spawn fails, so laying
        // just waits another full interval.
        ResetLayingTime();
    }

    protected abstract float TimeBetweenLaying { get; }
}
