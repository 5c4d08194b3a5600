/*
 * Packs ints into one list and floats into another, where a Vector2 or Vector3 becomes its
 * components, and reads them back in order through a separate cursor per list. Writer and reader
 * must agree on the sequence within each list independently, because nothing records which type an
 * entry came from: a written Vector3 is simply three floats. Clear or the Set methods rewind the
 * cursors before a new read pass. The Get methods report running out of data through their error
 * flag rather than by throwing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.Data
{
    public class BatchingList
    {
        /// <summary>
        /// Returns null when the value was buffered and hands any other object back unchanged so
        /// the caller can handle it; a null argument also comes back as null.
        /// </summary>
        public object Add(object obj)
        {
            object o = null;
            if (obj is int)
            {
                m_IntBuffer.Add((int)obj);
            }
            else if (obj is float || obj is Vector2 || obj is Vector3)
            {
                // Vectors are flattened in x, y, z order, which is the order GetVector2 and
                // GetVector3 read them back.
                float[] tmp = null;
                if (obj is float)
                {
                    tmp = new float[] { (float)obj };
                }
                else if (obj is Vector2)
                {
                    Vector2 cast = (Vector2)obj;
                    tmp = new float[] { cast.x, cast.y };
                }
                else if (obj is Vector3)
                {
                    Vector3 cast = (Vector3)obj;
                    tmp = new float[] { cast.x, cast.y, cast.z };
                }
                m_FloatBuffer.AddRange(tmp);
            }
            else
            {
                o = obj;
            }
            return o;
        }

        /// <summary>
        /// Each read builds a new array, so changes to the returned array do not reach the buffer.
        /// </summary>
        public int[] IntBuffer
        {
            get { return m_IntBuffer.ToArray(); }
        }
        public float[] FloatBuffer
        {
            get { return m_FloatBuffer.ToArray(); }
        }

        /// <summary>
        /// Empties both lists and rewinds both cursors, ready for a fresh write or read pass.
        /// </summary>
        public void Clear()
        {
            m_IntBuffer.Clear();
            m_FloatBuffer.Clear();
            m_IntIndex = 0;
            m_FloatIndex = 0;
        }

        /// <summary>
        /// Replaces only the int list and rewinds only its cursor; the float list and its cursor
        /// are left as they were.
        /// </summary>
        public void SetIntBuffer(int[] buffer)
        {
            m_IntBuffer.Clear();
            m_IntBuffer.AddRange(buffer);
            m_IntIndex = 0;
        }
        public void SetFloatBuffer(float[] buffer)
        {
            m_FloatBuffer.Clear();
            m_FloatBuffer.AddRange(buffer);
            m_FloatIndex = 0;
        }

        public int GetInteger(out bool error)
        {
            error = false;
            // When every int has been read, it returns 0 with error set and leaves the cursor
            // where it is.
            if (m_IntBuffer.Count <= m_IntIndex)
            {
                XKLog.Log("Error", "BatchingList.GetInteger: no more ints in buffer - " + m_IntBuffer.Count + " - " + m_IntIndex);
                error = true;
                return 0;
            }
            return m_IntBuffer[m_IntIndex++];
        }

        public float GetFloat(out bool error)
        {
            error = false;
            // On underflow the cursor stays put and NaN is returned with error set.
            if (m_FloatBuffer.Count <= m_FloatIndex)
            {
                XKLog.Log("Error", "BatchingList.GetFloat: no more floats in buffer - " + m_FloatBuffer.Count + " - " + m_FloatIndex);
                error = true;
                return float.NaN;
            }
            return m_FloatBuffer[m_FloatIndex++];
        }

        public Vector2 GetVector2(out bool error)
        {
            Vector2 v = Vector2.zero;
            error = false;
            // Two unread floats are required. With 3 floats and the cursor at 2, 3 <= 3 fails;
            // with the cursor at 1, 3 <= 2 is false and floats 1 and 2 are read.
            if (m_FloatBuffer.Count <= m_FloatIndex + 1)
            {
                XKLog.Log("Error", "BatchingList.GetVector2: not enough floats in buffer - " + m_FloatBuffer.Count + " - " + m_FloatIndex);
                error = true;
                return v;
            }

            v.x = m_FloatBuffer[m_FloatIndex++];
            v.y = m_FloatBuffer[m_FloatIndex++];
            return v;
        }

        public Vector3 GetVector3(out bool error)
        {
            Vector3 v = Vector3.zero;
            error = false;
            // The same check for three floats means a partial vector is never consumed.
            if (m_FloatBuffer.Count <= m_FloatIndex + 2)
            {
                XKLog.Log("Error", "BatchingList.GetVector3: not enough floats in buffer - " + m_FloatBuffer.Count + " - " + m_FloatIndex);
                error = true;
                return v;
            }

            v.x = m_FloatBuffer[m_FloatIndex++];
            v.y = m_FloatBuffer[m_FloatIndex++];
            v.z = m_FloatBuffer[m_FloatIndex++];
            return v;
        }

        private List<int> m_IntBuffer = new List<int>();
        private List<float> m_FloatBuffer = new List<float>();
        private int m_IntIndex;
        private int m_FloatIndex;
    }
}
