/*
 * Singleton that pauses and resumes groups of IPausable objects by layer. Each layer key maps to a
 * list of registered objects; Initialize registers every ELayer value before Count, and
 * RegisterObject adds unknown layers at the end. Pause calls each object's Pause and stores what
 * it returns under the (layer, object) pair, and Resume hands that value back to the object's
 * Resume. Pausing pushes a controller id, and only the most recent controller, or the
 * any-controller id, may resume. Clear forgets the pause state and drops every registration not
 * marked persistent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.Pause
{
    public class PauseManager : ManagerBase<PauseManager>
    {

        #region Nested 
        /// <summary>
        /// Count is 6, the number of distinct layers; the aliases below reuse the values of Game
        /// and GUI, so e.g. Gameplay and Game are the same layer key.
        /// </summary>
        public enum ELayer
        {
            Default = 0, // clasc objects
            Physic,
            Cutscenes,
            Game,       // level and its objects
            Music,       // ambient musics
            GUI,        // graphical window displayed ( menu + game )
            Count,
            InGame = Game, Gameplay = Game, GamePlay = Game, None = Game, Menu = GUI, _0 = Game, // the game's names
        }

        #endregion Nested

        #region Fields
        private const string c_Tag = "PauseManager";
        /// <summary>
        /// Passing this id always resumes, and while it is the top pushed id any controller may
        /// resume.
        /// </summary>
        private const int c_AnyControllerId = -2;
        private List<IPausable> m_PersistentObjects = new List<IPausable>();
        /// <summary>
        /// Layer keys are matched with Equals, so a plain int 3 is a different key from
        /// ELayer.Game.
        /// </summary>
        private Hashtable m_Table = new Hashtable();   // layer, table (usd to call pause)
        private Hashtable m_SavedParameters = new Hashtable();
        private List<object> m_PausedObjects = new List<object>(); // all paused objects
        private List<object> m_LayerPaused = new List<object>();
        private List<object> m_LayerHierarchy = new List<object>();
        private List<int> m_PauseControllerIds = new List<int>();
        #endregion  Fields

        #region Constructor and Destructor
        private PauseManager()
        {

        }
        #endregion 

        #region Creation
        public static XKObject CreateInstance()
        {
            // Returns the instance SingletonConstructor already holds, if there is one. Otherwise,
            // when no creator is registered, it logs a warning and registers itself as creator,
            // then builds a new instance.
            if(SingletonConstructor.ContainsInstance(typeof(PauseManager)))
            { 
                return SingletonConstructor.GetInstanceTable(typeof(PauseManager));
            }
            if (!SingletonConstructor.ContainsConstructor(typeof(PauseManager)))
            {
                XKLog.Log("Warning", "PauseManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(PauseManager), CreateInstance);
            }
            return new PauseManager();
        }
        #endregion
        #region XKObject Methods
        public override void Initialize()
        {
            base.Initialize();
            for (ELayer i = ELayer.Default; i < ELayer.Count; ++i)
            {
                // Hierarchy order follows the enum order, with Default first.
                m_LayerHierarchy.Add(i);
                m_Table[i] = new List<IPausable>();
            }
        }
        public override void Clear()
        {
            base.Clear();
            m_SavedParameters.Clear();
            m_PausedObjects.Clear();
            m_LayerPaused.Clear();
            m_PauseControllerIds.Clear();
            ClearTableAndLayers();
        }
        #endregion XKObject Methods

        #region Utils


        public bool IsLayerPaused(object obj)
        {
            return m_LayerPaused.Contains(obj);
        }

        public int GetActiveController()
        {
            // Returns -1 when nothing is paused; CanResume(-1) then passes because it equals the
            // active id.
            if(m_PauseControllerIds.Count == 0)
            {
                return -1;
            }
            return m_PauseControllerIds[m_PauseControllerIds.Count-1];
        }

        /// <summary>
        /// Example: with pushed ids [5, 7], CanResume(7) and CanResume(-2) are true and
        /// CanResume(5) is false.
        /// </summary>
        private bool CanResume(int controllerID)
        {
            if(controllerID == c_AnyControllerId)
            {
                return true;
            }
            int activeController = GetActiveController();
            if(controllerID == activeController || activeController == c_AnyControllerId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the stored key that equals the argument, or null when the layer is not in the
        /// hierarchy.
        /// </summary>
        private object GetLayerObject(object layer)
        {
            for(int i=0;i<m_LayerHierarchy.Count;++i)
            {
                object currentLayer = m_LayerHierarchy[i];
                if(layer.Equals(currentLayer))
                {
                    return currentLayer;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Each layer goes through Resume with its own CanResume check, so once one paused layer
        /// pops the top id, another paused layer may be refused; e.g. with ids [5, 7], ResumeAll(7)
        /// resumes one paused layer, after which 7 is no longer active.
        /// </summary>
        public void ResumeAll(int controllerID)
        {
            foreach (DictionaryEntry obj in m_Table)
            {
                Resume(obj.Key, controllerID);
            }
        }
        #endregion

        #region Methods
        public void Pause(object layer, int controllerID)
        {
            List<IPausable> lst = (List<IPausable>)m_Table[layer];
            // Unknown layers and layers that are already paused are ignored, and in that case no
            // controller id is pushed.
            if (lst == null)
            {
                return;
            }
            if (IsLayerPaused(layer))
            {
                return;
            }
            m_PauseControllerIds.Add(controllerID);
            m_LayerPaused.Add(layer);
            for (int i = 0; i < lst.Count; ++i)
            {
                IPausable obj = lst[i];
                if (obj != null)
                {
                    m_PausedObjects.Add(obj);
                    // The state returned by Pause is saved per (layer, object) pair, so an object
                    // on several layers keeps separate state for each.
                    m_SavedParameters[new KeyValuePair<object, object>(layer, obj)] = obj.Pause(layer);
                }
            }
        }

        public void Resume(object layer,int controllerID)
        {
            if(!CanResume(controllerID))
            {
                XKLog.Log(c_Tag, "This controller is not allowed to resume application");
                return;
            }
            List<IPausable> lst = (List<IPausable>)m_Table[layer];
            if (lst == null)
            {
                return;
            }
            if (!IsLayerPaused(layer))
            {
                return;
            }
            int lastContollerIdx = m_PauseControllerIds.Count - 1; // dont remove lastmost (main pause id)
            // Example: ids [5, 7] become [5] on resume, but [5] stays [5], so the first controller
            // remains active until Clear.
            if(lastContollerIdx > 0)
            {
                m_PauseControllerIds.RemoveAt(lastContollerIdx);
            }
            m_LayerPaused.Remove(layer);
            for (int i = 0; i < lst.Count; ++i)
            {
                IPausable obj = lst[i];
                if (obj != null)
                {
                    // Objects registered after the layer was paused have no saved state and
                    // receive null.
                    object[] param = (object[])m_SavedParameters[new KeyValuePair<object, object>(layer, obj)];
                    m_SavedParameters.Remove(new KeyValuePair<object, object>(layer, obj));
                    m_PausedObjects.Remove(obj);
                    obj.Resume(param, layer);
                }
            }
        }

        public void RegisterObject(IPausable obj, object layer)
        {
            RegisterObject(obj, layer,false);
        }

        public void RegisterObject(IPausable obj, object layer, bool persistent)
        {
            if(layer == null)
            {
                // A null layer means Default.
                layer = GetLayerObject(ELayer.Default);
            }
            List<IPausable> lst = m_Table[layer] as List<IPausable>;
            if (lst == null) // append the given layer to the end of the list
            {
                XKLog.Log(c_Tag, "PauseManager : RegisterObject: '" + layer + "' -> layer is not referenced. Adding layer at the end of list (high level priority).");
                m_LayerHierarchy.Add(layer);
                lst = new List<IPausable>();
                m_Table.Add(layer, lst);
            }
            bool alreadyExists = false;
            // Walks backwards so RemoveAt does not skip entries; items whose Equals(null) returns
            // true are dropped as outdated while looking for a duplicate.
            for(int i = lst.Count-1; i >=0; --i)
            {
                if(lst[i].Equals(null))
                {
                    XKLog.Log("Error", "PauseManager : RegisterObject - removing outdated reference on: " + lst[i].GetType());
                    lst.RemoveAt(i);
                }
                else if(lst[i].Equals(obj))
                {
                    XKLog.Log("Error", "PauseManager : RegisterObject " + obj + " -> object already exist in HashTable, object not added.\nDisplayed only once.");
                    alreadyExists = true;
                }
            }
            // A duplicate is not added again, and its persistent flag is not updated.
            if(alreadyExists)
            {
                return;
            }
            lst.Add(obj);
            XKLog.Log(c_Tag, "PauseManager : RegisterObject " + obj + " - persistant: " + persistent + " - lst.count: " + lst.Count);
            if (persistent)
            {
                m_PersistentObjects.Add(obj);
            }       
        }

        public void UnregisterObject(IPausable obj)
        {
            if (!obj.IsValid("PauseManager.UnregisterObject"))
            {
                return;
            }
            if (m_Table != null)
            {
                foreach (DictionaryEntry pair in m_Table)
                {
                    List<IPausable> lst = pair.Value as List<IPausable>;
                    // Removes every copy from every layer list and from the persistent list.
                    while (lst.Contains(obj))
                    {
                        lst.Remove(obj);
                        XKLog.Log(c_Tag, "PauseManager : UnregisterObject " + obj + " - lst.count: " + lst.Count);
                    }
                }
            }
            if(m_PersistentObjects != null)
            {
                while (m_PersistentObjects.Contains(obj))
                {
                    m_PersistentObjects.Remove(obj);
                    XKLog.Log(c_Tag, "PauseManager : UnregisterObject " + obj + " - persistant.count: " + m_PersistentObjects.Count);
                }
            }
        }


        private void ClearTableAndLayers()
        {
            // Only objects in the persistent list survive; the layer keys and their lists stay in
            // place.
            foreach (object layer in m_Table.Keys)
            {
                List<IPausable> lst = (List<IPausable>)m_Table[layer];
                for (int i = lst.Count - 1; i >= 0; --i)
                {
                    if (!m_PersistentObjects.Contains(lst[i]))
                    {
                        lst.RemoveAt(i);
                    }
                }
            }
        }

        #endregion  Methods
    }

}
