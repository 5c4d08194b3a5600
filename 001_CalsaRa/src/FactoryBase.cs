/*
 * A fixed-size pool of prefab instances that carry component T. Initialize fills a list with
 * inactive instances parented under a root, and that list is used as a stack. GetElement pops the
 * last instance, unparents it and activates it. ReleaseElement pushes an instance back, re-parents
 * it and deactivates it. ModifyCapacity grows the pool by instantiating more instances, or shrinks
 * it by destroying free ones only.
 */
using UnityEngine;
using System.Collections.Generic;

using JalbeVio;
using JalbeVio.Asset;

public class FactoryBase<T> : XKObject,IFactoryBase where T : Component
{
    private List<T> m_FreeElements;
    /// <summary>
    /// Starts at 0, so the first FillStack creates instances 0 through capacity-1.
    /// </summary>
    private int m_Capacity;
    private Transform m_Root;
    private string m_PathToPrefab;

    public FactoryBase()
    {
    }

    public FactoryBase(Transform root,int capacity,string pathToPrefab)
    {
        this.Initialize(root,capacity,pathToPrefab);
    }

    /// <summary>
    /// The parameterless constructor needs this call before the pool is used, as
    /// MultiUniqueFactoryBase does after new F().
    /// </summary>
    public void Initialize(Transform root,int capacity,string pathToPrefab)
    {
        this.m_FreeElements = new List<T>(capacity);
        this.m_Root = root;
        this.m_PathToPrefab = pathToPrefab;

        float factoryCreation = Time.realtimeSinceStartup;
        this.FillStack(capacity);
        this.LogTimeToCreate(Time.realtimeSinceStartup - factoryCreation);
    }

    public int Capacity { get { return this.m_Capacity; } }

    public T PeekElement()
    {
        // Returns the instance GetElement would hand out next, without removing it.
        return this.HasFreeElements(1) ? this.m_FreeElements[this.m_FreeElements.Count-1] : null; // return top
    }

    public T GetElement()
    {
        if(!this.HasFreeElements(1))
        {
            return null;
        }

        // Taking from the end of the list avoids shifting the remaining elements.
        int indexBeforeRemoving = this.m_FreeElements.Count-1;

        // Get the last position in the list
        T element = this.m_FreeElements[indexBeforeRemoving];

        // pop it out from the list
        this.m_FreeElements.RemoveAt(indexBeforeRemoving);

        // enble it
        element.transform.parent = null; // reset no parent
        element.gameObject.SetActive(true);

        return element;
    }

    public T[] FreeElements { get { return this.m_FreeElements.ToArray(); } } 
    public int FreeElementsCount { get { return this.m_FreeElements.Count; } }
    /// <summary>
    /// Counts instances handed out and not yet returned, for example capacity 10 with 3 free gives
    /// 7.
    /// </summary>
    public int UsedElementsCount { get { return this.m_Capacity - this.m_FreeElements.Count; } } 

    public bool HasFreeElements(int need) 
    {
        bool hasFreeElements = this.m_FreeElements.Count >= need;

        return hasFreeElements;
    }

    public int GetFreeElementsCount(int need)
    {
        return this.GetFreeElementsCount(need,true);
    }

    public int GetFreeElementsCount(int need,bool log)
    {
        // Returns the smaller of the request and the free count: asking for 5 with 3 free gives 3.
        return this.m_FreeElements.Count < need ? this.m_FreeElements.Count : need;
    }

    public virtual void ReleaseElement(T element)
    {
        this.FreeElement(element);                  
    }

    public void ModifyCapacity(int newCapacity)
    {
        if(newCapacity < Capacity)
        {
            // Only free instances can be destroyed. For example, capacity 10 with 3 free and a new
            // capacity of 5 gives removeCount 3 and start 0. All three free instances are
            // destroyed, and the capacity becomes 7 rather than 5.
            int removeCount = Mathf.Min(this.m_Capacity-newCapacity,this.m_FreeElements.Count);
            int start = this.m_FreeElements.Count-removeCount;
            for(int i = start ; i < this.m_FreeElements.Count ; ++i)
            {
                GameObject.Destroy(this.m_FreeElements[i].gameObject);
            }
            this.m_FreeElements.RemoveRange(start,removeCount);
            this.m_Capacity -= removeCount;
        }
        else if(newCapacity > Capacity)
        {
            // FillStack starts at the current capacity, so it only creates the missing instances.
            this.FillStack(newCapacity);
        }                                                
    }

    private void LogInsufficient(int need)
    {
        int left = need - this.m_FreeElements.Count;
        
        XKLog.Log(MonoBehaviourPersistantSingleton<GameManager>.Instance.Profiling ? "Factory" : "Error",
            string.Format("{0} -> {1} is insufficient, need {2} more",this.GetType(),this.m_Capacity.ToString(),left.ToString()));
    }

    private void LogTimeToCreate(float time)
    {
        XKLog.Log("Factory",string.Format("{0} has created {1} elements in {2} seconds!",
            this.GetType(),this.m_Capacity.ToString(),time.ToString()));
    }

    private void FillStack(int capacity)
    {
        AssetManager assetManager = Singleton<AssetManager>.Instance;

        // Push element up to capacity in prefab
        for(int i = this.m_Capacity ; i < capacity ; ++i)
        {
            GameObject inst = assetManager.InstantiatePrefab(this.m_PathToPrefab);
            inst.name += i;

            if(inst.GetComponent<T>() != null)
            {
                this.FreeElement(inst.GetComponent<T>());
            }
            else
            {
                XKLog.Log("Error",string.Format("{0}Factory :: Cannot find any component of type {0} in the prefab",typeof(T)));
                GameObject.Destroy(inst);
                break;
            }
        }

        this.m_Capacity = capacity;
    }

    private void FreeElement(T element)
    {
        this.m_FreeElements.Add(element);
        // Parenting under the root and deactivating keeps pooled instances together and out of
        // play until GetElement reactivates them.
        element.transform.parent = this.m_Root;
        element.gameObject.SetActive(false);
    }
}
