/*
 * Generic group of allied units of type I, pooled from ItemFactory, with the group itself pooled
 * from GroupFactory and showing a floating "current-max" label. SpawnAt pulls an item, links it to
 * the group and places it; the label tracks progress until Count items exist, then clears, and
 * SpawnAt returns true. StartItems reports every item to InGameState and ShutdownItems kills them.
 * ReleaseItem returns an item to its pool, and returns the group as well once the last item is
 * gone. Initialize attaches the FieldItem whose data subclasses read.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

public abstract class AllyGroup<I, G> : XKBehaviour, IAllyGroup where I : Ally where G : XKBehaviour, IAllyGroup
{
	private const float c_TxtAlpha = 1f;
	protected FieldItem m_FieldItem;
	private static readonly Vector3 c_Offset = new Vector3(c_OffsetValue, c_OffsetValue);
	private const float c_OffsetValue = 30f;
	private tk2dTextMesh m_Text = null;
	private const string c_BackgroundName = "Background";
	private tk2dTextMesh m_BackgroundText = null;
	private static readonly Vector3 c_BackgroundScale = new Vector3(c_BackgroundScaleValue, c_BackgroundScaleValue, 1f);
	private const float c_BackgroundScaleValue = 1.1f;
	protected abstract FactoryBase<I> ItemFactory { get; }
	protected abstract FactoryBase<G> GroupFactory { get; }
	protected readonly List<I> m_Items = new List<I>();

	/// <summary>
	/// Items needed to complete the group; the default of 1 means a single successful spawn
	/// finishes it.
	/// </summary>
	protected virtual int Count { get { return 1; } }

	protected override void Awake()
	{
		base.Awake();
		m_Text = GetComponent<tk2dTextMesh>();
		if (m_Text.IsValid(name))
		{
			m_Text.color = Color.white;
			// The background label, scaled by 1.1 and given the glow color at full alpha, always
			// mirrors the main text.
			m_BackgroundText = Finder.FindComponent<tk2dTextMesh>(transform, c_BackgroundName);
			m_BackgroundText.scale = c_BackgroundScale;
			Color c = Constants.INTERFACE_GLOW_COLOR_BASE;
			c.a = c_TxtAlpha;
			m_BackgroundText.color = c;
			SetText(string.Empty);
		}
	}

	public FieldItem Equip
	{
		get
		{
			return m_FieldItem;
		}
	}

	public void ReleaseItem(Ally item)
	{
		I i = (I)item;
		item.AllyGroup = null;
		ItemFactory.ReleaseElement(i);
		m_Items.Remove(i);
		// When the last item leaves, the group drops its FieldItem and returns itself to
		// GroupFactory.
		if (m_Items.Count == 0)
		{
			m_FieldItem = null;
			GroupFactory.ReleaseElement(this as G);
		}
	}

    public void Initialize(FieldItem fieldItem)
	{
		m_FieldItem = fieldItem;
	}

	public virtual bool SpawnAt(Vector3 pos)
	{
		I item = ItemFactory.GetElement();
		if (item)
		{
			// InitializeItem runs before the item joins m_Items, so overrides see the list without
			// it; AllyGroupMirror depends on this.
			InitializeItem(item);
			m_Items.Add(item);
			if (item.Spawn(ref pos))
			{
				int current = m_Items.Count;
				int max = Count;
				if (current >= max)
				{
					SetText(string.Empty);
					return true;
				}
				// With Count 3, the second spawn shows "2-3", and the label moves 30 units right
				// and up from the item, at z 3.1.
				SetText(current.ToString() + "-" + max.ToString());
				pos = pos.AddXY(c_Offset);
				pos.z = 3.1f;
				transform.position = pos;
			}
			else
			{
				// A failed spawn unlinks the item, removes it and returns it to the pool, and
				// SpawnAt returns false.
				item.AllyGroup = null;
				m_Items.Remove(item);
				ItemFactory.ReleaseElement(item);
			}
		}
		return false;
	}

	public virtual void StartItems()
	{
		InGameState inGame = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
		for (int i = 0, imax = m_Items.Count; i < imax; ++i)
		{
			inGame.OnAllyPrepared(m_Items[i]);
		}
	}

	public void ShutdownItems()
	{
		// Iterating backwards keeps the loop valid if Die leads to ReleaseItem removing the item
		// from m_Items.
		for (int i = m_Items.Count - 1; i >= 0; --i)
		{
			m_Items[i].Die(true);
		}
	}

	public virtual void ApplyLaserEffectToGroup()
	{
	}

	protected virtual void InitializeItem(I item)
	{
		item.AllyGroup = this;
	}

	private void SetText(string txt)
	{
		int length = txt.Length;
		// An empty string hides both label renderers; any text shows them.
		bool text = length > 0;

		m_Text.SetupTk2dTextMesh(txt);
		GetComponent<Renderer>().enabled = text;

		m_BackgroundText.SetupTk2dTextMesh(txt);
		m_BackgroundText.GetComponent<Renderer>().enabled = text;
	}
}
