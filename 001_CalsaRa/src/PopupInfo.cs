/*
 * A popup that grows from zero scale to full size, then reveals its message. On each open it hides
 * all characters and resets the scale to 0. Update then adds scale each frame until the setter
 * clamps it at 1 and sets the finished flag. After that, one frame restores the full text.
 */
using System;

using UnityEngine;

using JalbeVio;

public sealed class PopupInfo : PopupBase
{
	/// <summary>
	/// Scale units per second, so growth from 0 to 1 takes about a third of a second.
	/// </summary>
	const float	c_ScaleSpeed = 3f;
	
	/// <summary>
	/// Used as a flag with values 0 or 1 only.
	/// </summary>
	byte m_IsAnimationFinished;
	
	#region Unity lifecycle
	protected override void Update ()
	{
		base.Update ();
		
		if (m_IsAnimationFinished == 0)
		{
			AnimationProgress += c_ScaleSpeed * Time.deltaTime;
		}
		else if (MessageTextMesh.maxChars == 0)
		{
			MessageTextMesh.maxChars = MessageTextMesh.text.Length;
			MessageTextMesh.Commit ();
		}
	}
	#endregion

	public override void InitializePopup (Vector3 position, string message, Action<string> onPressedBtn, bool blackbg)
	{
		base.InitializePopup (position, message, onPressedBtn, blackbg);
		
		MessageTextMesh.maxChars = 0;
		MessageTextMesh.Commit ();
		
		AnimationProgress = 0.0f;
		m_IsAnimationFinished = 0;
	}

	float AnimationProgress
	{
		get
		{
			return transform.localScale.x;
		}
		set
		{
			// With deltaTime 0.1 the scale goes 0, 0.3, 0.6, 0.9, then 1.2 is clamped to 1 and the
			// animation ends.
			if (value > 1.0f)
			{
				value = 1.0f;
				m_IsAnimationFinished = 1;
			}

			transform.localScale = new Vector3 (value, value, value);
		}
	}
}
