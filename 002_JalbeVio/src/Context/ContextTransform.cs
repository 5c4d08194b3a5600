/*
 * Holds a position, scale, constraint rectangle and one float rotation as private fields.
 */
using UnityEngine;

namespace JalbeVio.Context
{
  public class ContextTransform : XKObject
  {
    Vector3 m_Position;
    Vector3 m_Scale;
    Rect m_ConstraintZone;
    float m_Rotation;
  }
}
