using UnityEngine;
using System;

using JalbeVio;

/// <summary> Base class for MultiFactoryBase
/// Multifactory class thought to contain factories of value type. 
/// The factories here references objects where OnEnable and OnDisable functions are used. 
/// Value types element have reference and can be called easily, It should be used for Entity (reference class) & Component (derived from monoBehaviour)
/// </summary>
public abstract class MultiFactoryBase : XKObject
{
    #region members
    private readonly Transform m_Root;                  // root of the instance factory
    private readonly bool m_DeviceIsSimulated;          // device is either simulated (Editor) or a real Device
    #endregion

    #region constructors
    protected MultiFactoryBase(Transform root,bool deviceIsSimulated)
    {
        this.m_Root = root;
        this.m_DeviceIsSimulated = deviceIsSimulated;
    }
    #endregion

    #region methods
    protected Transform CreateRootFor(string factoryName)
    {
        return null;
    }
    #endregion
}

/// <summary>
/// Multi Factory base class
/// Multifactory system that has a factory type unic for all the program (you cannot add another factory that stack the same as the other).
/// </summary>
public abstract class MultiUniqueFactoryBase : MultiFactoryBase
{
    private readonly System.Collections.Hashtable m_Factories;                            // store all factories

    protected MultiUniqueFactoryBase(Transform root,bool deviceIsSimulated) : base(root,deviceIsSimulated)
    {
        this.m_Factories = new System.Collections.Hashtable();
    }

    public FactoryBase<T> GetFactoryOfType<T>() where T : Component
    {
        Type type = typeof(T);

        if(this.m_Factories.ContainsKey(type))
        {
            return this.m_Factories[type] as FactoryBase<T>;
        }

        XKLog.Log("Error",
            string.Format("No factory for {0} has been registered in Factories table",type));

        return null;
    }

    protected void CreateFactory<T>(string factoryName,int maxCount,string pathToPrefab) where T : Component
    {
        this.m_Factories.Add(
            typeof(T),
            new FactoryBase<T>(this.CreateRootFor(factoryName),maxCount,pathToPrefab));
    }

    protected void CreateFactory<F,T>(string factoryName,int maxCount,string pathToPrefab) 
        where F : FactoryBase<T>, new() 
        where T : Component
    {
        F factory = new F();
        factory.Initialize(this.CreateRootFor(factoryName),maxCount,pathToPrefab);

        this.m_Factories.Add(typeof(T),factory);
    }
}
