/*
 * Keeps the active modifiers for one owner, each with a countdown threshold. RequireModifier
 * activates a modifier type or extends one that is already active. Update lowers each threshold by
 * frame time, runs the active modifiers and stops any whose threshold falls below zero. Instances
 * are created once per type and cached, so a stopped modifier is reused, after its Reset, when it
 * is required again.
 */
using JalbeVio;

public class ModifiersComponent<O> : XKObject where O : XKBehaviour {
	public sealed class ModifierInfos : XKObject {
		// public
		public ModifierInfos(BaseModifier<O> modifier, float currentDThreshold) {
			Modifier = modifier;
			modifier.CurrentThreshold = modifier.GetThresholdBase();
			CurrentDeltaThreshold = currentDThreshold;
		}

		public BaseModifier<O> Modifier { get; set; }
		public float CurrentDeltaThreshold { get; set; }
	}

	// private
	private readonly O m_Owner = null;
	private readonly System.Collections.Generic.List<ModifierInfos> m_ActiveModifiers = new System.Collections.Generic.List<ModifierInfos>();
	private readonly System.Collections.Generic.Dictionary<System.Type, BaseModifier<O>> m_PossibleModifiers = new System.Collections.Generic.Dictionary<System.Type, BaseModifier<O>>();

	// methods
	protected ModifiersComponent(O owner) {
		m_Owner = owner;
	}

	public override void Update() {
		float time = UnityEngine.Time.deltaTime;
		// Iterating backward keeps a removal from skipping entries. The extra i < Count check
		// stops the loop from indexing past the end if hooks shrink the list by more than one
		// entry during a pass.
		for (int i = m_ActiveModifiers.Count - 1; i >= 0 && i < m_ActiveModifiers.Count; --i) {
			ModifierInfos modifierInfo = m_ActiveModifiers[i];
			BaseModifier<O> modifier = modifierInfo.Modifier;

			// On the first frame the delta is the required amount. Example: a base of 1 and a
			// requirement of 5 give 6, after which each frame subtracts its delta time.
			modifier.CurrentThreshold += modifierInfo.CurrentDeltaThreshold;

			if (modifier.CurrentThreshold < 0) {
				m_ActiveModifiers.Remove(modifierInfo);
				modifier.OnStopModifier();
				continue;
			}
			
			// From here on the delta is the negative frame time, so the threshold counts down in
			// seconds.
			modifierInfo.CurrentDeltaThreshold = -time;
			modifier.Execute();
			modifier.Synergy(m_ActiveModifiers);
		}
	}

	public void RequireModifier<M>(float threshold) where M : BaseModifier<O>, new() {
		var modifierInfo = GetActiveModifierFor<M>();
		if (modifierInfo == null) {
			M newModifier = GetOrCreateModifier<M>();
			newModifier.OnBeginModifier();
			modifierInfo = new ModifierInfos(newModifier, threshold);
			m_ActiveModifiers.Add(modifierInfo);
		}
		else {
			// Extending adds to the pending delta. Example: with a delta of -0.02 and a new
			// requirement of 3, the next Update adds 2.98.
			modifierInfo.CurrentDeltaThreshold += threshold;
		}
		modifierInfo.Modifier.OnRequired();
	}

	public override void Reset() {
		for (int i = m_ActiveModifiers.Count - 1; i >= 0; --i) {
			m_ActiveModifiers[i].Modifier.Reset();
		}
		m_ActiveModifiers.Clear();
	}

	public void ResetModifier<M>() where M : BaseModifier<O> {
		ModifierInfos modifierInfo = GetActiveModifierFor<M>();
		if (modifierInfo != null) {
			modifierInfo.Modifier.Reset();
			m_ActiveModifiers.Remove(modifierInfo);
		}
	}

	private ModifierInfos GetActiveModifierFor<M>() where M : BaseModifier<O> {
		for (int i = 0; i < m_ActiveModifiers.Count; i++) {
			var modifierInfo = m_ActiveModifiers[i];
			if (modifierInfo.Modifier.Is<M>()) {
				return modifierInfo;
			}
		}
		return null;
	}

	private M GetOrCreateModifier<M>() where M : BaseModifier<O>, new() {
		M modifier;
		var modifierType = typeof(M);
		if (m_PossibleModifiers.ContainsKey(modifierType)) {
			modifier = (M)m_PossibleModifiers[modifierType];
		}
		else {
			modifier = new M();
			modifier.Initialize(m_Owner);
			m_PossibleModifiers.Add(modifierType, modifier);
		}
		return modifier;
	}
}
