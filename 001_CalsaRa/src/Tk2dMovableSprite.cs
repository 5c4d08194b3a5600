//
// A touchable tk2d sprite that can be dragged and selected by the FX setup script
//

using UnityEngine;
using JalbeVio;

/// <summary>
/// Wraps a tk2d sprite as a touchable: beginning a touch makes it the FX setup script's selection,
/// and while touched each Update moves it to the touch position.
/// </summary>
public sealed class Tk2dMovableSprite : XKObject, ITouchable
{
	private static FireFXSetupScript s_FireFXSetupScript = null;
	private readonly tk2dBaseSprite m_Sprite = null;
	private readonly tk2dSpriteAnimator m_SpriteAnimator = null;
	// --------------------------------
	#region ITouchable
	public Vector3 TouchableCenter { get { return m_Sprite.transform.position; } }
	public Vector3 TouchPos { get; set; }
	public Vector3 Velocity { get; set; }
	public string TouchableName { get { return m_Sprite.name; } }
	public float TouchedThreshold { get { return 6400f; } }
	public bool IsTouched { get; set; }
	public bool HasTouchMoved { get; set; }
	public int FingerId { get; set; }
	public int Priority { get; set; }
	public bool IsTouchable { get; set; }
	public bool IsSleeping { get; set; }
	public bool BeganTouchOutsideEnabled { get { return true; } }
	/// <summary>
	/// Depends on SetFireFXSetupScript having been called first, as the static reference starts
	/// null.
	/// </summary>
	public void OnBeganTouch() { s_FireFXSetupScript.Select(this); }
	public void OnReleaseTouch() { }
	public void OnTapped() { }
	/// <summary>
	/// Identity is by reference; the as-cast gives null for any other touchable type, so those
	/// never match.
	/// </summary>
	public bool IsMine(ITouchable touchable) { return touchable as Tk2dMovableSprite == this; }
	#endregion
	//
	// Constructor
	//
	public Tk2dMovableSprite(tk2dBaseSprite sprite)
    {
        m_Sprite = sprite;
		m_SpriteAnimator = sprite.GetComponent<tk2dSpriteAnimator>();
    }

	public override void Update()
	{
		base.Update();
		if (IsTouched)
		{
			// Only moves when something calls Update each frame.
			m_Sprite.transform.position = TouchPos;
		}
	}

	public tk2dBaseSprite Sprite
	{
		get { return m_Sprite; }
	}
	public tk2dSpriteAnimator SpriteAnimator
	{
		get { return m_SpriteAnimator; }
	}
	/// <summary>
	/// Write-only; activation and touch registration change together, so a hidden sprite cannot be
	/// touched or selected.
	/// </summary>
	public bool Enable
	{
		set
		{
			m_Sprite.gameObject.SetActive(value);
			if (value)
			{
				MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(this);
			}
			else
			{
				MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);
			}
		}
	}

	//
	// Setter for fire fx setup script
	//
	public static void SetFireFXSetupScript(FireFXSetupScript script)
	{
		s_FireFXSetupScript = script;
	}
}
