/*
 * Holds several clip references and hands them out in random order, never repeating one until all
 * have been used. A buffer of remaining indices is refilled whenever it runs down to one.
 * OnNewAudioElement advances to the next pick, and LoadClip and ClipPath then follow that current
 * pick.
 */
using UnityEngine;
using System.Collections.Generic;


namespace JalbeVio.Sound
{
    public class MultiAudioReference : AudioReference
    {
        private AudioReference[] m_ClipReferences;
        private AudioReference m_CurrentReference;
        /// <summary>
        /// Indices not yet handed out in the current round.
        /// </summary>
        protected List<int> m_IndexBuffer;

        public MultiAudioReference(string[] clipPaths) : this(clipPaths, 1f, false){}
        /// <summary>
        /// The base reference gets an empty path. Each path gets its own child AudioReference with
        /// the same volume and recorded flag.
        /// </summary>
        public MultiAudioReference(string[] clipPaths, float volume, bool recorded) : base("", volume, recorded)
        {
            if(clipPaths == null || clipPaths.Length == 0)
            {
                XKLog.Log("Error", "clipPaths argument must have 1 element at least");
            }

            m_ClipReferences = new AudioReference[clipPaths.Length];
            for(int i = 0; i < clipPaths.Length; i++)
            {
                m_ClipReferences[i] = new AudioReference(clipPaths[i], volume, recorded);
            }

            int count = clipPaths.Length;
            m_IndexBuffer = new List<int>(count);

            FillBuffer();
        }

        public AudioReference NextAudioReference()
        {
            m_CurrentReference = m_ClipReferences[GetNextIndex()];

            return m_CurrentReference;
        }

        public override void OnNewAudioElement()
        {
            base.OnNewAudioElement();

            NextAudioReference();
        }

        /// <summary>
        /// Loads every child clip, then returns the current pick's clip. Before any pick has been
        /// made it returns the first child's clip.
        /// </summary>
        public override AudioClip LoadClip()
        {
            for(int i = 0; i < m_ClipReferences.Length; i++)
            {
                m_ClipReferences[i].LoadClip();
            }

            if(m_CurrentReference == null)
            {
                return m_ClipReferences[0].LoadClip();
            }

            return m_CurrentReference.LoadClip();
        }

        private void FillBuffer()
        {
            m_IndexBuffer.Clear();
            for(int i = 0; i < m_ClipReferences.Length; i++)
            {
                m_IndexBuffer.Add(i);
            }
        }

        /// <summary>
        /// With two or more entries left, picks one at random and removes it. With one left, it
        /// returns that index, refills the buffer and removes the same index, so the next round
        /// cannot open with a repeat. RemoveAt(index) works because after FillBuffer each position
        /// equals its value. Example: three clips, buffer [0,1,2]; after two picks [2] remains; 2
        /// is returned, the refill gives [0,1,2] and removing 2 leaves [0,1]. With a single clip, 0
        /// is returned every time.
        /// </summary>
        private int GetNextIndex()
        {
            int index = 0;
            int availableTypes = m_IndexBuffer.Count;
            if(availableTypes == 1)
            {
                index = m_IndexBuffer[0];
                FillBuffer();
                if( m_IndexBuffer.Count > 1 )
                {
                    m_IndexBuffer.RemoveAt(index);
                }
            }
            else
            {
                // The integer overload of Random.Range excludes its upper bound, so bufferIndex
                // runs from 0 to availableTypes-1.
                int bufferIndex = Random.Range(0, availableTypes);
                index = m_IndexBuffer[bufferIndex];
                m_IndexBuffer.RemoveAt(bufferIndex);
            }

            return index;
        }

        /// <summary>
        /// Until a pick has been made, this logs an error and returns null.
        /// </summary>
        public override string ClipPath
        {
            get
            {
                if( m_CurrentReference == null )
                {
                    XKLog.Log("Error", "Current reference is null");
                    return null;
                }
                return m_CurrentReference.ClipPath;
            }
        }
    }
}
