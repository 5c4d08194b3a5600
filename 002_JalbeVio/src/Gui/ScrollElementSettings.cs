/*
 * Serializable layout settings for one kind of scroll-list element: its height, its padding before
 * and after, and the prefab templates for it. All of them are set in the Unity inspector through
 * private serialized fields and read through properties.
 */
using UnityEngine;


namespace JalbeVio.Gui
{
    [System.Serializable]
    public class ScrollElementSettings
    {        
        [SerializeField]
        private string m_Name = "";
        [SerializeField]
        private float m_Height;
        [SerializeField]
        private float m_PaddingBefore;
        [SerializeField]
        private float m_PaddingAfter;
        [SerializeField]
        private GameObject[] m_Templates = new GameObject[0];

        protected internal string Name
        {
            get
            {
                return m_Name;
            }
        }
        public float Height {
            get { return m_Height; }
        }

        public float PaddingBefore
        {
            get { return m_PaddingBefore; }
        }
        public float PaddingAfter {
            get { return m_PaddingAfter; }
        }
        public GameObject[] Templates
        {
            get { return m_Templates; }
            set { m_Templates = value; }
        }
    }
    
}
