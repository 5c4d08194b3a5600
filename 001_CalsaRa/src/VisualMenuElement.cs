/*
 * Adapters that give tk2d sprites and text meshes one interface for menu code. It covers name,
 * GameObject, world position, active state and color. The sprite variant writes color directly,
 * while the text variant goes through SetupTk2dTextMesh.
 */
using UnityEngine;

using JalbeVio;

public abstract class VisualMenuElementBase<T> : XKObject, IVisualMenuElement where T : MonoBehaviour
{
	protected readonly T m_Element;

	protected VisualMenuElementBase (T element)
	{
		m_Element = element;
	}
	
	public T VisualElement
	{
		get
		{
			return m_Element;
		}
	}

	public GameObject Obj
	{
		get
		{
			return m_Element.gameObject;
		}
	}

	public string Name
	{
		get
		{
			return m_Element.name;
		}
	}

	public abstract Color VisualColor { get; set; }
	
	/// <summary>
	/// Activation means the GameObject's own active flag, so setting it shows or hides the
	/// element's whole GameObject.
	/// </summary>
	public bool Activated
	{
		get
		{
			return m_Element.gameObject.activeSelf;
		}
		set
		{
			m_Element.gameObject.SetActive (value);
		}
	}

	/// <summary>
	/// The center is the world position of the element's transform.
	/// </summary>
	public Vector3 TouchableCenter
	{
		get
		{
			return m_Element.transform.position;
		}
	}
}

public sealed class VisualMenuElementSprite : VisualMenuElementBase<tk2dBaseSprite>
{
	public VisualMenuElementSprite (tk2dBaseSprite element)
		: base (element)
	{}

	public override Color VisualColor
	{
		get
		{
			return m_Element.color;
		}
		
		set
		{
			m_Element.color = value;
		}
	}
}

public sealed class VisualMenuElementText : VisualMenuElementBase<tk2dTextMesh>
{
	public VisualMenuElementText (tk2dTextMesh element)
		: base (element)
	{}

	public override Color VisualColor
	{
		get
		{
			return m_Element.color;
		}
		
		set
		{
			m_Element.SetupTk2dTextMesh (value);
		}
	}
}
