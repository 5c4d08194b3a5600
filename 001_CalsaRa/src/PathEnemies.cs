/*
 * Loads enemy paths from the Config/Path text asset once, in the constructor, into a flat array of
 * 100 slots per curve; GetPoint(curve, point) reads them back. The first field of the first line
 * is the curve count. Each line containing ControlPoints_ starts the next curve, and every other
 * line is an x,y pair stored with y negated and z set to 0. Slots that a curve does not fill stay
 * at zero.
 */
using System.IO;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

public sealed class PathEnemies : XKObject
{
    private readonly UnityEngine.Vector3[] m_PointList;
    private readonly byte m_CurveCount;

    private const string c_PathToFile="Config/Path";
    private const int c_PointCount = 100;

    public PathEnemies()
    {
        TextAsset asset = Singleton<AssetManager>.Instance.LoadResource<TextAsset>(c_PathToFile);
        var reader = new StringReader(asset.text);

        string line = reader.ReadLine();

        string[] data = line.Split(',');
        m_CurveCount = byte.Parse(data[0]);

        int index = -1;
        int pointIdx = 0;

        m_PointList = new UnityEngine.Vector3[m_CurveCount * c_PointCount];

        line = reader.ReadLine();
        while (line != null)
        {
            data = line.Split(',');
            if (data[0].Contains("ControlPoints_"))
            {
                pointIdx = 0;
                ++index;
            }
            else
            {
                Vector3 point;
                point.x = float.Parse(data[0], System.Globalization.CultureInfo.InvariantCulture);
                point.y = -float.Parse(data[1], System.Globalization.CultureInfo.InvariantCulture);
                point.z = 0f;

                // A point before the first header gives index -1 and a negative slot. A 101st
                // point on one curve lands in the next curve's first slot.
                m_PointList[ConvertToIdx(index, pointIdx++)] = point;
            }
            line = reader.ReadLine();
        }

        reader.Close();

        // A mismatch is only logged; the loaded points are kept.
        if (m_CurveCount != index + 1)
        {
            XKLog.Log("curve count incorrect");
        }
    }

    public byte CurveCount
    { get { return m_CurveCount; } }

    public Vector3 GetPoint(int curveIdx, int pointIdx)
    {
        return m_PointList[ConvertToIdx(curveIdx, pointIdx)];
    }

    private static int ConvertToIdx(int curveIdx, int pointIdx)
    {
        // Example: curve 2, point 5 is slot 205.
        return (int)((curveIdx * c_PointCount) + pointIdx);
    }
}
