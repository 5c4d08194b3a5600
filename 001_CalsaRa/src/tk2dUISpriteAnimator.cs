using UnityEngine;

/// <summary>
/// 2D toolkit UI aware sprite animator
/// </summary>
[AddComponentMenu("2D Toolkit/UI/Core/tk2dUISpriteAnimator")]
#if (UNITY_3_5 || UNITY_4_0 || UNITY_4_0_1 || UNITY_4_1 || UNITY_4_2)
public class tk2dUISpriteAnimator : tk2dSpriteAnimator
{
    void LateUpdate()
    {
        UpdateAnimation(tk2dUITime.deltaTime);
    }
}
#else
public class tk2dUISpriteAnimator : tk2dSpriteAnimator
{
	public override void LateUpdate()
	{
		UpdateAnimation(tk2dUITime.deltaTime);
	}
}
#endif
