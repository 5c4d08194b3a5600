/*
 * Holds public UV position and size vectors for one sprite region.
 */
using UnityEngine;

namespace JalbeVio.Graphics
{
  public class SpriteData : XKObject
  {
    public Vector2 m_UVPos;
    public Vector2 m_UVSize;
  }
}
