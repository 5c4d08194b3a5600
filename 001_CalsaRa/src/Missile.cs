/*
 * Base for pooled projectiles. Spawn registers the missile with InGame, parents it under the
 * shared root and puts it and its target on the PosZ plane. Release lets the subclass's
 * ReleaseEntity return the missile to its pool, then unregisters it. By default, reaching the
 * target releases the missile.
 */
using JalbeVio;
using UnityEngine;

public abstract class Missile : DynamicEntity, IReleasable
{
    #region Static

    private static Transform	s_Root;
    private static InGameState s_InGameState;

    public static void SetRoot(Transform root) { s_Root = root; }

    #endregion

    protected Vector3 m_TargetPosition;

    #region Constantes

    private const float c_DefaultMaxForce = 10000f;
    #endregion

    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        CreateSteerArrival(false);
    }

    protected override void OnReachTarget()
    {
        Release();
    }

    #endregion

    #region Public func

    /// <summary>
    /// Both vectors are passed by reference and their z is overwritten with PosZ, so callers see
    /// the flattened values afterwards.
    /// </summary>
    protected virtual void Spawn(ref Vector3 position, ref Vector3 target)
    {
        Spawn();

        InGame.OnReleasablePrepared(this);

        transform.parent = s_Root;
        
        target.z = PosZ;
        m_TargetPosition = target;

        position.z = PosZ;

        transform.position = position;

        PlayAnimation();
    }

    protected virtual float PosZ { get { return 6f; } }

    public void Spawn(Vector3 position, Vector3 target) { Spawn(ref position, ref target); }
    public void Release() {
        ReleaseEntity();
        InGame.OnReleasableReleased(this);
    }
    #endregion
}
