/*
 * Swarm<T> reserves up to count pooled enemies of type T and releases them one per Spawn call for
 * Spawner. It also hands its enemies a shared chain of path curves. Each curve is built from a
 * random PathEnemies curve that starts where the previous one ended, with points reflected back
 * near the screen. Per-curve enemy counters let curves no enemy still needs be dropped from the
 * front of the list. SwarmGizmo draws such curves as wire spheres.
 */
using System;
using JalbeVio;
using UnityEngine;
using System.Collections.Generic;
public sealed class Swarm<T> : XKObject, ISpawnable, ISwarm
    where T : Enemy
{
    /// <summary>
    /// Stays null when the factory is missing, count is invalid or no elements are free; the
    /// ISpawnable methods then treat the swarm as already finished.
    /// </summary>
    private readonly T[] m_ToBeSpawnElements;
    private readonly List<EnemyCurve> m_Curves = new List<EnemyCurve>();
    /// <summary>
    /// Index of the next element to spawn; it equals the array length once all have spawned.
    /// </summary>
    private byte m_NextSpawnedId = 0;
    private byte m_CurrentCurve = 0;
    private Vector3 m_OriginPath;
    /// <summary>
    /// Points per generated curve; the last point (index 97) becomes the origin of the following
    /// curve.
    /// </summary>
    private const int c_EndOfPath = 98;
    private const float c_DifferenceOutGrid = 100f;
    private const float c_DifferenceOutGridAcc = 50f;
    private const float c_NewScreenHeight = 868f;
    private const float c_NewScreenWidth = 1124f;
    private const float c_NewHeightOutAccel = 818f;
    private const float c_NewWidthOutAccel = 1074f;
    private const float c_TwiceNewScreenHeight = 1736f;
    private const float c_TwiceNewScreenWidth = 2248f;
    private Vector3 m_TargetSwarmToEat;
    private const float c_TwoPi = 6.28318548f;
    private readonly GameObject m_Gizmos;
    #region Constructor
    /// <summary>
    /// Reduces count to the pool's free elements, picks a random target within 384 units of the
    /// screen middle, and takes the spawner position as the start of the first curve.
    /// </summary>
    public Swarm(Vector3 spawnerPos, int count)
    {
        AIFactory gameplay = MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact;
        FactoryBase<T> factory = gameplay.GetFactoryOfType<T>();
        if (factory == null)
        {
            XKLog.Log("Error", "Swarm :: Ctor -> Unknown type of Swarm: " + typeof(T));
        }
        else if (count <= 0)
        {
            XKLog.Log("Error", "Swarm :: Ctor -> invalid argument \"count\": " + count);
        }
        else
        {
            count = factory.GetFreeElementsCount(count);
            if (count > 0)
            {
                m_ToBeSpawnElements = new T[count];
                float angle = UnityEngine.Random.Range(0f, c_TwoPi);
                float radius = UnityEngine.Random.Range(0f, 384f);
                float x = UnityEngine.Mathf.Cos(angle) * radius + Constants.SCREEN_MIDDLE.x;
                float y = UnityEngine.Mathf.Sin(angle) * radius + Constants.SCREEN_MIDDLE.y;
                m_TargetSwarmToEat = new Vector3(x, y, 0);
                m_OriginPath = spawnerPos;
                T val;
                for (int i = 0; i < count; i++)
                {
                    val = factory.GetElement();
                    if (val != null)
                    {
                        m_ToBeSpawnElements[i] = val;
                    }
                }
            }
        }
    }
    #endregion
    #region ISpawnable
    /// <summary>
    /// Resets the spawn index and gives every reserved element this swarm as its ISwarm.
    /// </summary>
    public void InitializeSpawnable(ISwarm swarm)
    {
        m_NextSpawnedId = 0;
        if (m_ToBeSpawnElements != null)
        {
            int i = 0;
            int length = m_ToBeSpawnElements.Length;
            while (i < length)
            {
                m_ToBeSpawnElements[i].InitializeSpawnable(this);
                i++;
            }
        }
    }
    /// <summary>
    /// Returning true tells Spawner.ComputeSpawn to drop this swarm; an empty swarm returns true on
    /// the first attempt.
    /// </summary>
    public bool Spawn(ref Vector3 position)
    {
        if (m_ToBeSpawnElements == null)
        {
            return true;
        }
        m_ToBeSpawnElements[m_NextSpawnedId++].Spawn(ref position);
        return AllElmtAreSpawned;
    }
    /// <summary>
    /// Reads the delay from the element about to spawn next; Spawner calls it only after Spawn
    /// returned false, so the index is in range.
    /// </summary>
    public float GetSpawnTime()
    {
        if (m_ToBeSpawnElements == null)
        {
            return 0f;
        }
        return m_ToBeSpawnElements[m_NextSpawnedId].GetSpawnTime();
    }
    /// <summary>
    /// Only elements not yet spawned are killed.
    /// </summary>
    public void Die()
    {
        if (m_ToBeSpawnElements != null)
        {
            int i = m_NextSpawnedId;
            int length = m_ToBeSpawnElements.Length;
            while (i < length)
            {
                m_ToBeSpawnElements[i].Die();
                i++;
            }
        }
    }
    public bool IsAlive()
    {
        return true;
    }
    public Vector3 TargetSwarmToEat
    {
        get
        {
            return m_TargetSwarmToEat;
        }
        set
        {
            m_TargetSwarmToEat = value;
        }
    }
    #endregion
    #region ISwarm
    /// <summary>
    /// Finds the enquirer's current curve, giving -1 for null or not found. If that is the last
    /// stored curve (or the list is empty), a new curve is generated and appended. Otherwise the
    /// next stored curve is reused and its counter raised. Example: with curves [A, B], an enemy on
    /// A gets B, while one on B triggers a new C. The old curve's counter is then lowered.
    /// </summary>
    public Vector3[] GetNextCurve(Transform enquirer, Vector3[] currentCurve, float scale)
    {
        Vector3[] curve;
        int curveIdx = -1;
        if (currentCurve != null)
        {
            curveIdx = LookingForCurveIdx(currentCurve);
            if (curveIdx < 0)
            {
                XKLog.Log("Error", "Swarm :: GetNextCurve -> Curve not found");
            }
        }
        if (m_Curves.Count - 1 == curveIdx)
        {
            curve = CreateTabPointForPath(enquirer, scale);
            m_Curves.Add(new EnemyCurve(curve));
        }
        else
        {
            EnemyCurve enemyCurve = m_Curves[curveIdx + 1];
            curve = enemyCurve.Points;
            enemyCurve.EnemyCpt++;
        }
        RemoveEnemyAt(curveIdx);
        return curve;
    }
    public void OnEnemyDie(Vector3[] currentCurve)
    {
        int id = LookingForCurveIdx(currentCurve);
        RemoveEnemyAt(id);
    }
    #endregion
    #region private methods
    private bool AllElmtAreSpawned
    {
        get
        {
            return m_NextSpawnedId == m_ToBeSpawnElements.Length;
        }
    }
    private int LookingForCurveIdx(Vector3[] currentCurve)
    {
        int idx = m_Curves.Count - 1;
        while (idx >= 0 && m_Curves[idx].Points != currentCurve)
        {
            idx--;
        }
        return idx;
    }
    /// <summary>
    /// Lowers the curve's enemy count. Once it reaches 0 and every element has spawned, the leading
    /// run of empty curves up to id is removed; counts [0, 0, 2] with id 1 remove two curves. The
    /// first curve is kept while elements remain unspawned, because GetNextCurve(null) hands them
    /// m_Curves[0].
    /// </summary>
    private void RemoveEnemyAt(int id)
    {
        if (id < 0)
        {
            return;
        }
        EnemyCurve enemyCurve = m_Curves[id];
        byte enemyCpt = enemyCurve.EnemyCpt;
        if (enemyCpt <= 0)
        {
            XKLog.Log("Error", "Swarm :: RemoveEnemyAt -> No enemies on curve");
        }
        else
        {
            enemyCpt--;
            enemyCurve.EnemyCpt = enemyCpt;
        }
        if (enemyCpt <= 0 && AllElmtAreSpawned)
        {
            int emptyCount = 0;
            while (emptyCount <= id && m_Curves[emptyCount].EnemyCpt <= 0)
            {
                emptyCount++;
            }
            if (emptyCount > 0)
            {
                m_Curves.RemoveRange(0, emptyCount);
            }
        }
    }
    /// <summary>
    /// Flips y, scales and transforms the points through the enquirer, then shifts them by
    /// m_OriginPath minus the enquirer position, so a path point at local zero lands on
    /// m_OriginPath.
    /// </summary>
    private Vector3[] CreateTabPointForPath(Transform t, float scale)
    {
        PathEnemies path = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetPath();
        m_CurrentCurve = (byte)UnityEngine.Random.Range(0, path.CurveCount);
        Vector3[] points = new Vector3[c_EndOfPath];
        Vector3 offset = m_OriginPath - t.position;
        for (int i = 0; i < c_EndOfPath; i++)
        {
            Vector3 point = path.GetPoint(m_CurrentCurve, i);
            point.y = 0f - point.y;
            point = t.TransformPoint(point * scale) + offset;
            // Reflects once about the bound: x 1200 becomes 2248 - 1200 = 1048, and x -150 becomes
            // -200 + 150 = -50; y works the same way with 868.
            if (point.x > c_NewScreenWidth)
            {
                point.x = c_TwiceNewScreenWidth - point.x;
            }
            else if (point.x < -100f)
            {
                point.x = -100f - (point.x - (-100f));
            }
            if (point.y > c_NewScreenHeight)
            {
                point.y = c_TwiceNewScreenHeight - point.y;
            }
            else if (point.y < -100f)
            {
                point.y = -100f - (point.y - (-100f));
            }
            points[i] = point;
        }
        // Chaining makes the next generated curve start where this one ends.
        m_OriginPath = points[97];
        return points;
    }
    #endregion
}
/// <summary>
/// Draws every point of each assigned curve as a radius-1 wire sphere, the first in red and the
/// rest in blue; Curves must be set before Unity draws gizmos.
/// </summary>
public class SwarmGizmo : XKBehaviour
{
    private const float c_Radius = 1f;
    private List<EnemyCurve> m_Curves;
    #region Properties
    public List<EnemyCurve> Curves
    {
        set
        {
            m_Curves = value;
        }
    }
    #endregion
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        int i = 0;
        int count = m_Curves.Count;
        while (i < count)
        {
            Vector3[] points = m_Curves[i].Points;
            if (points.Length > 0)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(points[0], 1f);
                Gizmos.color = Color.blue;
            }
            for (int j = 1; j < points.Length; j++)
            {
                Gizmos.DrawWireSphere(points[j], 1f);
            }
            i++;
        }
    }
}
