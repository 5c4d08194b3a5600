// Stand-in for 2D Toolkit's UI layout classes (tk2dUILayout, tk2dUILayoutItem, tk2dUILayoutContainerSizer, tk2dUIScrollableArea) and tk2dUIManager: they keep their layout items and place them; no input is routed.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An entry of a layout: the GameObject of a child layout, which keeps the size its bounds give it.
/// </summary>
[Serializable]
public class tk2dUILayoutItem
{
	public GameObject gameObj;
	public tk2dUILayout layout;

	public static tk2dUILayoutItem FixedSizeLayoutItem()
	{
		return new tk2dUILayoutItem();
	}
}

/// <summary>
/// A box (bMin lower left, bMax upper right, in local space) holding layout items.
/// </summary>
public class tk2dUILayout : MonoBehaviour
{
	public Vector3 bMin = new Vector3(0f, -1f, 0f);
	public Vector3 bMax = new Vector3(1f, 0f, 0f);
	public bool autoResizeCollider = true;
	public List<tk2dUILayoutItem> layoutItems = new List<tk2dUILayoutItem>();

	public Vector3 GetMinBounds()
	{
		return Vector3.Min(bMin, bMax);
	}

	public Vector3 GetMaxBounds()
	{
		return Vector3.Max(bMin, bMax);
	}

	/// <summary>
	/// Moves the box's corners by dMin and dMax. The collider is not resized: no physics query reaches it here.
	/// </summary>
	public void Reshape(Vector3 dMin, Vector3 dMax, bool updateChildren)
	{
		bMin += dMin;
		bMax += dMax;
	}

	public void AddLayout(tk2dUILayout layout, tk2dUILayoutItem item)
	{
		AddLayoutAtIndex(layout, item, layoutItems.Count);
	}

	public void AddLayoutAtIndex(tk2dUILayout layout, tk2dUILayoutItem item, int index)
	{
		item.layout = layout;
		item.gameObj = layout.gameObject;
		layoutItems.Insert(Mathf.Clamp(index, 0, layoutItems.Count), item);
	}

	public void RemoveLayout(tk2dUILayout layout)
	{
		layoutItems.RemoveAll(item => item.layout == layout);
	}

	/// <summary>
	/// Places the items again; a plain layout leaves them where they are.
	/// </summary>
	public virtual void Refresh()
	{
	}
}

/// <summary>
/// A layout that stacks its active items one after the other, spacing apart: downwards from its top left corner,
/// or rightwards when horizontal.
/// </summary>
public class tk2dUILayoutContainerSizer : tk2dUILayout
{
	public bool horizontal = false;
	public float spacing = 0f;

	public override void Refresh()
	{
		Vector3 min = GetMinBounds();
		Vector3 max = GetMaxBounds();
		float cursor = horizontal ? min.x : max.y;
		for(int i = 0; i < layoutItems.Count; ++i)
		{
			tk2dUILayout item = layoutItems[i].layout;
			if(item == null || !item.gameObject.activeSelf)
				continue;
			Vector3 itemMin = item.GetMinBounds();
			Vector3 itemMax = item.GetMaxBounds();
			Vector3 pos = item.transform.localPosition;
			if(horizontal)
			{
				pos.x = cursor - itemMin.x;
				pos.y = max.y - itemMax.y;
				cursor += (itemMax.x - itemMin.x) + spacing;
			}
			else
			{
				pos.x = min.x - itemMin.x;
				pos.y = cursor - itemMax.y;
				cursor -= (itemMax.y - itemMin.y) + spacing;
			}
			item.transform.localPosition = pos;
		}
	}
}

/// <summary>
/// A window on a content longer than it: the content (ContentLayoutContainer) is moved along the scroll axis by
/// the scroll value times the length that does not fit in the visible area.
/// Serialized fields a prefab may set: contentLayoutContainer, scrollAxes, contentLength, visibleAreaLength.
/// </summary>
public class tk2dUIScrollableArea : MonoBehaviour
{
	public enum Axes
	{
		XAxis,
		YAxis
	}

	public Axes scrollAxes = Axes.YAxis;
	[SerializeField] private tk2dUILayout contentLayoutContainer;
	[SerializeField] private float contentLength = 1f;
	[SerializeField] private float visibleAreaLength = 1f;

	private float m_Value;
	private bool m_HasContentOrigin;
	private Vector3 m_ContentOrigin;

	public tk2dUILayout ContentLayoutContainer
	{
		get { return contentLayoutContainer; }
	}

	public float ContentLength
	{
		get { return contentLength; }
		set
		{
			contentLength = value;
			UpdateContentPosition();
		}
	}

	public void SetScrollPercentWithoutEvent(float percent)
	{
		m_Value = Mathf.Clamp01(percent);
		UpdateContentPosition();
	}

	private void UpdateContentPosition()
	{
		if(contentLayoutContainer == null)
			return;
		Transform content = contentLayoutContainer.transform;
		if(!m_HasContentOrigin)
		{
			m_ContentOrigin = content.localPosition;
			m_HasContentOrigin = true;
		}
		float offset = m_Value * Mathf.Max(0f, contentLength - visibleAreaLength);
		Vector3 pos = m_ContentOrigin;
		if(scrollAxes == Axes.XAxis)
			pos.x -= offset;
		else
			pos.y += offset;
		content.localPosition = pos;
	}
}

/// <summary>
/// The tk2d UI's manager: the one per scene, made when first asked for. It keeps whether UI input is enabled.
/// </summary>
public class tk2dUIManager : MonoBehaviour
{
	private static tk2dUIManager s_Instance;

	[SerializeField] private bool inputEnabled = true;

	public static tk2dUIManager Instance
	{
		get
		{
			if(s_Instance == null)
				s_Instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
			return s_Instance;
		}
	}

	protected void Awake()
	{
		if(s_Instance == null)
			s_Instance = this;
	}

	public bool InputEnabled
	{
		get { return inputEnabled; }
		set { inputEnabled = value; }
	}
}
