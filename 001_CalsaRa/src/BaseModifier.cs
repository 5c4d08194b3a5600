/*
 * Base for modifiers bound to one owner of type O, with virtual hooks that subclasses override and
 * ModifiersComponent calls, plus a threshold that the component counts down. The owner is set only
 * through Initialize(O). OnStopModifier logs and then calls Reset.
 */
using JalbeVio;


public class BaseModifier<O> : XKObject where O : XKBehaviour {
	// public
	public virtual void OnBeginModifier() {}
	public virtual void OnEnterLevel(int level) {}
	public virtual void OnRequired() {}
	public virtual void Synergy(System.Collections.Generic.List<ModifiersComponent<O>.ModifierInfos> otherModifiers) {}
	public virtual void OnStopModifier() {
		XKLog.Log("Modifier", string.Format("{0} :: OnStopModifier", this.GetType()));
		Reset();
	}

	public override void Reset() {}

	// protected
	public virtual float GetThresholdBase() {
		return 1;
	}
	
	public float CurrentThreshold {
        get { return m_Threshold; }
        set { m_Threshold = value; }
	}

	// private
	protected O m_Owner;
	protected float m_Threshold = 0;

	// methods
	protected BaseModifier() {}

	 [System.Obsolete("use Initialize(O owner) instead", true)]
	public void Initialize() {
		throw new System.ArgumentException("Initialize must be call only with owner argument");
	}

	public void Initialize(O owner) {
		base.Initialize();
		m_Owner = owner;
	}

	public virtual void Execute() {}

	/// <summary>
	/// Matches the exact runtime type only, so a subclass of M does not count as M.
	/// </summary>
	public bool Is<M>() where M : BaseModifier<O> {
		return this.GetType() == typeof(M);
	}

}
