/*
 * Pairs any object with a float value in private fields.
 */
using UnityEngine;

namespace JalbeVio.Replay
{
  public class ElementToResetForReplay : XKObject
  {
    private object m_Element;
    private float m_Value;
  }
}
