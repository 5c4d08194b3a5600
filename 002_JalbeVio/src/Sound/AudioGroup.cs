/*
 * Builds a named scene hierarchy for one group of sounds. It makes a root object under the given
 * transform, with four child objects named Playing, Loaded, Empty and Paused that callers can use
 * to sort audio objects by state. The group also keeps a volume, which starts at 0.5, and a list
 * of elements that callers add and remove.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.Sound
{
    public class AudioGroup : XKObject
    {
        private object m_Ref;
        private Transform m_Root;
        private Transform m_Playing;
        private Transform m_Loaded;
        private Transform m_Empty;
        private Transform m_Paused;
        private object m_PauseLayer;
        private List<AudioElement> m_Elements = new List<AudioElement>();
        private float m_Volume = 0.5f;

        /// <summary>
        /// The root takes its name from reference.ToString(), or "AudioGroup" when reference is
        /// null. It is placed at the world origin before parenting, and SetParent keeps world
        /// position by default, so it stays there.
        /// </summary>
        public AudioGroup(object reference, Transform root, object pauseLayer)
        {
            m_Ref = reference;
            string name = "AudioGroup";
            if(m_Ref != null)
            {
                name = m_Ref.ToString();
            }
            m_Root = new GameObject(name).transform;
            m_Root.position = Vector3.zero;
            m_Root.SetParent(root);
            m_PauseLayer = pauseLayer;

            InitRoots();
        }

        /// <summary>
        /// Must run after m_Root exists, since every child is parented to it. Each position is set
        /// after parenting, so all four roots sit at the world origin whatever the parent's
        /// transform is.
        /// </summary>
        private void InitRoots()
        {
            m_Playing = new GameObject("Playing").transform;
            m_Playing.SetParent(m_Root);
            m_Playing.position = Vector3.zero;

            m_Loaded = new GameObject("Loaded").transform;
            m_Loaded.SetParent(m_Root);
            m_Loaded.position = Vector3.zero;

            m_Empty = new GameObject("Empty").transform;
            m_Empty.SetParent(m_Root);
            m_Empty.position = Vector3.zero;

            m_Paused = new GameObject("Paused").transform;
            m_Paused.SetParent(m_Root);
            m_Paused.position = Vector3.zero;
        }

        public object GroupReference
        {
            get { return m_Ref; }
        }

        public Transform PlayingRoot
        {
            get { return m_Playing; }
        }

        public Transform LoadedRoot
        {
            get { return m_Loaded; }
        }

        public Transform EmptyRoot
        {
            get { return m_Empty; }
        }

        public Transform PausedRoot
        {
            get { return m_Paused; }
        }

        public float Volume
        {
            get { return m_Volume; }
            set { m_Volume = value; }
        }

        public void AddElement(AudioElement element)
        {
            m_Elements.Add(element);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, so an element added twice stays in the
        /// list once.
        /// </summary>
        public void RemoveElement(AudioElement element)
        {
            m_Elements.Remove(element);
        }

        /// <summary>
        /// Returns the group's own list rather than a copy, so callers that change it change the
        /// group.
        /// </summary>
        public List<AudioElement> GetElements()
        {
            return m_Elements;
        }
    }
}
