/*
 * Electric laser that draws short-lived LaserBowChild beams from a fixed pool of ten. The pool is
 * built in the constructor. ActivateChild pops a child, or returns null when all ten are out.
 * Update advances every active child and pushes hidden ones back onto the stack. StopLaser stops
 * and returns every active child. Damages are enabled only while the bow itself is fully shown.
 */
using System.Collections.Generic;

public sealed class LaserBow : LaserBowBase
{
    // static
    const short c_ChildrenCount = 10;

    private float m_ElectricDamages;

    private readonly Stack<LaserBowChild> m_LaserChildren = new Stack<LaserBowChild>(c_ChildrenCount);
    private readonly List<LaserBowChild> m_ActivatedLaserChildren = new List<LaserBowChild>(c_ChildrenCount);

    public LaserBow()
        : base(ELaserType.LaserElectric, true)  // dummy-ish ELaserType, have to manage SouthernCross behavior & endClipName
    {
        for (int i = 0; i < c_ChildrenCount; ++i)
        {
            m_LaserChildren.Push(new LaserBowChild());
        }
    }

    #region Overrides
    public override void Update()
    {
        base.Update();
        SetBool(ELaserBools.EnabledDamages, m_ShowState == EShowState.Shown);
        // The loop walks backwards so that ReleaseChild's RemoveAt does not shift children that
        // have not been visited yet.
        for (int i = m_ActivatedLaserChildren.Count - 1; i >= 0; --i)
        {
            var child = m_ActivatedLaserChildren[i];
            child.Update();
            if (child.ShowState == EShowState.Hided)
            {
                // A child is returned as soon as it reaches Hided, so it can be activated again on
                // a later call.
                ReleaseChild(child, i);
            }
        }
    }

    public override void StopLaser()
    {
        base.StopLaser();

        // Every active child is stopped and pushed back, so after this the pool again holds all
        // ten.
        for (int i = m_ActivatedLaserChildren.Count - 1; i >= 0; --i)
        {
            var child = m_ActivatedLaserChildren[i];
            child.StopLaser();
            ReleaseChild(child, i);
        }
    }


    // for Rainbow
    public override bool EnabledLaserEnd { get { return true; } }
    #endregion

    #region externals API
    // null : not enough child, fake activation
    public LaserBowChild ActivateChild()
    {
        // With all ten children active, callers get null and must treat the activation as having
        // no visible effect.
        if (m_LaserChildren.Count == 0)
        {
            return null;    // fake activation
        }
        var child = m_LaserChildren.Pop();

        m_ActivatedLaserChildren.Add(child);

        return child;
    }

    public float ElectricDamages { get { return m_ElectricDamages; } set { m_ElectricDamages = value; } }
    #endregion

    #region Internal
    private void ReleaseChild(LaserBowChild child, int idx)
    {
        // The child goes back on the stack and its entry leaves the active list, so each child
        // sits in exactly one of the two collections.
        m_LaserChildren.Push(child);
        m_ActivatedLaserChildren.RemoveAt(idx);
    }
    #endregion
}
