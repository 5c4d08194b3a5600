/*
 * Wraps one body part's tk2d sprite, its optional animator and its optional "Shadow" sprite, and
 * keeps them in step when the sprite name, scale, colour or animation changes. Compounds form a
 * chain through m_InternalCompound. Scale, colour, shadow placement, play, stop and release run on
 * the inner compound first and then on this one. Subclasses implement Slice, which builds
 * ManualSprite pieces through CreateSlice. Once those pieces exist, the setters and
 * ApplyShadowValues update them too, until ReleaseSlice destroys them and clears the references.
 */
using System;

using UnityEngine;

using JalbeVio;

public abstract class CompoundBase : XKObject
{
	private const string	c_Shadow = "Shadow";

	/// <summary>
	/// Unit vector pointing down and to the left in XY; shadows are offset along it.
	/// </summary>
	private static readonly Vector3	c_ShadowDirection = new Vector3(-1f, -1f, 0f).normalized;

	/// <summary>
	/// The inner compound this one wraps; the recursive calls stop where it is null.
	/// </summary>
	protected readonly CompoundBase			m_InternalCompound = null;
	protected readonly ICompoundable		m_Compundable = null;
	protected readonly tk2dBaseSprite		m_Sprite = null;
	protected readonly tk2dSpriteAnimator	m_SpriteAnimator = null;
	protected readonly tk2dBaseSprite		m_Shadow = null;
	protected readonly tk2dSpriteAnimator	m_ShadowAnimator = null;

	/// <summary>
	/// Slice pieces exist only between a Slice call and ReleaseSlice. A slice shadow is set only
	/// when its slice is set, and ApplyShadowValues relies on this when it reads the slice's
	/// position.
	/// </summary>
	protected ManualSprite	m_FirstSlice = null;
	protected ManualSprite	m_FirstSliceShadow = null;
	protected ManualSprite	m_SecondSlice = null;
	protected ManualSprite	m_SecondSliceShadow = null;

	/// <summary>
	/// The private constructors are the only place the readonly sprite fields are set; the
	/// protected ones chain into them.
	/// </summary>
	private CompoundBase(Transform combound)
	{
		RetrieveSprites(combound, out m_Sprite, out m_SpriteAnimator, out m_Shadow, out m_ShadowAnimator);
	}

	private CompoundBase(tk2dBaseSprite sprite, tk2dSpriteAnimator spriteAnimator, tk2dBaseSprite shadow, tk2dSpriteAnimator shadowAnimator)
	{
		m_Sprite = sprite;
		m_SpriteAnimator = spriteAnimator;
		m_Shadow = shadow;
		m_ShadowAnimator = shadowAnimator;
	}

	protected CompoundBase(ICompoundable compoundable) : this(RetrieveCompoundTransform(compoundable))
	{
		m_Compundable = compoundable;
	}

	protected CompoundBase(ICompoundable compoundable, tk2dBaseSprite sprite, tk2dSpriteAnimator spriteAnimator, tk2dBaseSprite shadow, tk2dSpriteAnimator shadowAnimator) : this(sprite, spriteAnimator, shadow, shadowAnimator)
	{
		m_Compundable = compoundable;
	}

	/// <summary>
	/// When compoundName names no child, Find returns null and RetrieveSprites throws
	/// ArgumentNullException.
	/// </summary>
	protected CompoundBase(CompoundBase internalCompound, ICompoundable compoundable, string compoundName) : this(RetrieveCompoundTransform(compoundable, compoundName))
	{
		m_InternalCompound = internalCompound;
		m_Compundable = compoundable;
	}

	protected CompoundBase(CompoundBase internalCompound, ICompoundable compoundable, tk2dBaseSprite sprite, tk2dSpriteAnimator spriteAnimator, tk2dBaseSprite shadow, tk2dSpriteAnimator shadowAnimator) : this(sprite, spriteAnimator, shadow, shadowAnimator)
	{
		m_InternalCompound = internalCompound;
		m_Compundable = compoundable;
	}

	private static Transform RetrieveCompoundTransform(ICompoundable compoundable)
	{
		return compoundable.transform;
	}

	private static Transform RetrieveCompoundTransform(ICompoundable compoundable, string compoundName)
	{
		return compoundable.transform.Find(compoundName);
	}

	/// <summary>
	/// Reads the sprite and animator from t, and the shadow from t's child named by c_Shadow. The
	/// shadow animator is looked up only when the main sprite has an animator, so a static part
	/// never gets an animated shadow. With no shadow child, both shadow outputs are null.
	/// </summary>
	public static void RetrieveSprites(Transform t, out tk2dBaseSprite sprite, out tk2dSpriteAnimator spriteAnimator, out tk2dBaseSprite shadow, out tk2dSpriteAnimator shadowAnimator)
	{
		if(t != null)
		{
			sprite = t.GetComponent<tk2dBaseSprite>();
			sprite.IsValid();
			spriteAnimator = t.GetComponent<tk2dSpriteAnimator>();
			Transform shadowT = t.Find(c_Shadow);
			if(shadowT != null)
			{
				shadow = shadowT.GetComponent<tk2dBaseSprite>();
				shadow.IsValid();
				if(spriteAnimator != null)
				{
					shadowAnimator = shadowT.GetComponent<tk2dSpriteAnimator>();
					shadowAnimator.IsValid();
				}
				else
				{
					shadowAnimator = null;
				}
			}
			else
			{
				shadow = null;
				shadowAnimator = null;
			}
		}
		else
		{
			throw new ArgumentNullException();
		}
	}
	/// <summary>
	/// Looks up the named child under t; if it is missing, the inner overload throws.
	/// </summary>
	public static void RetrieveSprites(Transform t, string childName, out tk2dBaseSprite sprite, out tk2dSpriteAnimator animator, out tk2dBaseSprite shadow, out tk2dSpriteAnimator shadowAnimator)
	{
		if(t != null)
		{
			RetrieveSprites(t.Find(childName), out sprite, out animator, out shadow, out shadowAnimator);
		}
		else
		{
			throw new ArgumentNullException();
		}
	}

	public string SpriteName { set
	{
		// Skips all work when the main sprite already shows that sprite. Unlike Scale and
		// SpriteColor, it does not reach the inner compound.
		if(m_Sprite.spriteId == m_Sprite.GetSpriteIdByName(value)) { return; }

		m_Sprite.SetSprite(value);
		if(m_Shadow != null)
		{
			m_Shadow.SetSprite(value);
		}
		if(m_FirstSlice != null)
		{
			m_FirstSlice.SetSprite(value);
			if(m_FirstSliceShadow != null)
			{
				m_FirstSliceShadow.SetSprite(value);
			}
		}
		if(m_SecondSlice != null)
		{
			m_SecondSlice.SetSprite(value);
			if(m_SecondSliceShadow != null)
			{
				m_SecondSliceShadow.SetSprite(value);
			}
		}
	} }
	/// <summary>
	/// Only the main animator reports completion; the shadow animator is always played with the
	/// same clip.
	/// </summary>
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted { set
	{
		if(m_SpriteAnimator != null)
		{
			m_SpriteAnimator.AnimationCompleted = value;
		}
	} }
	/// <summary>
	/// The getter reads only x, so it matches Scale only while the scale is uniform.
	/// </summary>
	public float					ScaleValue { get { return m_Sprite.scale.x; } set { Scale = new Vector3(value, value, value); } }
	public Vector3					Scale { get { return m_Sprite.scale; } set
	{
		if(m_InternalCompound != null)
		{
			m_InternalCompound.Scale = value;
		}
		m_Sprite.scale = value;
		if(m_Shadow != null)
		{
			m_Shadow.scale = value;
		}
		if(m_FirstSlice != null)
		{
			m_FirstSlice.scale = value;
			if(m_FirstSliceShadow != null)
			{
				m_FirstSliceShadow.scale = value;
			}
		}
		if(m_SecondSlice != null)
		{
			m_SecondSlice.scale = value;
			if(m_SecondSliceShadow != null)
			{
				m_SecondSliceShadow.scale = value;
			}
		}
	} }
	/// <summary>
	/// Shadows are not recoloured here; ApplyShadowValues gives them black with an alpha derived
	/// from this sprite's alpha.
	/// </summary>
	public Color					SpriteColor { get { return m_Sprite.color; } set
	{
		if(m_InternalCompound != null)
		{
			m_InternalCompound.SpriteColor = value;
		}
		m_Sprite.color = value;
		if(m_FirstSlice != null)
		{
			m_FirstSlice.color = value;
		}
		if(m_SecondSlice != null)
		{
			m_SecondSlice.color = value;
		}
	} }
		
	/// <summary>
	/// position is the distance along c_ShadowDirection, scale is added to the sprite's own scale,
	/// alpha is multiplied by the sprite's alpha, and posZ replaces z. For example, scale 0.1 on a
	/// sprite at scale 1 gives a shadow scale of 1.1, and alpha 0.5 with a sprite alpha of 0.8
	/// gives 0.4.
	/// </summary>
	public void ApplyShadowValues(float position, float scale, float alpha, float posZ)
	{
		if(m_InternalCompound != null)
		{
			m_InternalCompound.ApplyShadowValues(position, scale, alpha, posZ);
		}

		if(m_Shadow != null || m_FirstSliceShadow != null || m_SecondSliceShadow != null)
		{
			Vector3 shadowPos = Matht.ScaleXY(c_ShadowDirection, position);
			Vector3 shadowScale = new Vector3(scale, scale, scale) + m_Sprite.scale;
			Color shadowColor = new Color(0f, 0f, 0f, alpha * m_Sprite.color.a);

			if(m_Shadow != null)
			{
				// Each shadow sits at its own sprite's world position shifted in XY, so pieces
				// that have moved apart each keep their own shadow.
				Vector3 temp = m_Sprite.transform.position;
				temp = Matht.AddXY(temp, shadowPos);
				temp.z = posZ;
				m_Shadow.transform.position = temp;
				m_Shadow.scale = shadowScale;
				m_Shadow.color = shadowColor;
			}
			if(m_FirstSliceShadow != null)
			{
				Vector3 temp = m_FirstSlice.transform.position;
				temp = Matht.AddXY(temp, shadowPos);
				temp.z = posZ;
				m_FirstSliceShadow.transform.position = temp;
				m_FirstSliceShadow.scale = shadowScale;
				m_FirstSliceShadow.color = shadowColor;
			}
			if(m_SecondSliceShadow != null)
			{
				Vector3 temp = m_SecondSlice.transform.position;
				temp = Matht.AddXY(temp, shadowPos);
				temp.z = posZ;
				m_SecondSliceShadow.transform.position = temp;
				m_SecondSliceShadow.scale = shadowScale;
				m_SecondSliceShadow.color = shadowColor;
			}
		}
	}
	/// <summary>
	/// Only the main sprite's GameObject is toggled; a shadow found by RetrieveSprites is its child
	/// and follows it.
	/// </summary>
	public void Show(bool b)
	{
		m_Sprite.gameObject.SetActive(b);
	}	
	public void PlayAnimation()
	{
		if(m_InternalCompound != null)
		{
			m_InternalCompound.PlayAnimation();
		}
		PlayAnimationInternal(0f);
	}
	public void PlayDefaultAnimation()
	{
		PlayDefaultAnimation(false);
	}
	public void PlayDefaultAnimation(bool randomStartFrame)
	{
		float time;
		if(randomStartFrame && m_SpriteAnimator != null)
		{
			// Random.Range with int arguments excludes its maximum, so with 8 frames this picks 0
			// to 7 and passes it as the start time.
			time = UnityEngine.Random.Range(0, m_SpriteAnimator.DefaultClip.frames.Length);
		}
		else
		{
			time = 0f;
		}

		PlayDefaultAnimation(time);
	}
	/// <summary>
	/// Unlike PlayAnimation() and PlayDefaultAnimation, the named-clip overloads act on this
	/// compound only.
	/// </summary>
	public void PlayAnimation(string clipName, bool randomStartFrame)
	{
		float time;
		if(randomStartFrame && m_SpriteAnimator != null)
		{
			tk2dSpriteAnimationClip clip = m_SpriteAnimator.GetClipByName(clipName);
			time = UnityEngine.Random.Range(0, clip.frames.Length);
		}
		else
		{
			time = 0f;
		}

		PlayAnimation(clipName, time);
	}
	public void PlayAnimation(string clipName, float startTime)
	{
		if(m_SpriteAnimator != null)
		{
			tk2dSpriteAnimationClip clip = m_SpriteAnimator.GetClipByName(clipName);
			// The shadow animator gets the same clip and start time, so its frames line up with
			// the sprite.
			m_SpriteAnimator.Play(clip, startTime, 0f);
			if(m_ShadowAnimator != null)
			{
				m_ShadowAnimator.Play(clip, startTime, 0f);
			}
		}
	}
	public void StopAnimation()
	{
		if(m_InternalCompound != null)
		{
			m_InternalCompound.StopAnimation();
		}

		if(m_SpriteAnimator != null)
		{
			m_SpriteAnimator.Stop();
			if(m_ShadowAnimator != null)
			{
				m_ShadowAnimator.Stop();
			}
		}
	}
	/// <summary>
	/// Destroys the pieces made by Slice and nulls the fields so that the setters and
	/// ApplyShadowValues stop touching them, then does the same down the inner chain. With no
	/// slices, it does nothing.
	/// </summary>
	public void ReleaseSlice()
	{
		if(m_FirstSliceShadow != null)
		{
			DestroyManualSprite(m_FirstSliceShadow);
			m_FirstSliceShadow = null;
		}
		if(m_SecondSliceShadow != null)
		{
			DestroyManualSprite(m_SecondSliceShadow);
			m_SecondSliceShadow = null;
		}
		if(m_FirstSlice != null)
		{
			DestroyManualSprite(m_FirstSlice);
			m_FirstSlice = null;
		}
		if(m_SecondSlice != null)
		{
			DestroyManualSprite(m_SecondSlice);
			m_SecondSlice = null;
		}

		if(m_InternalCompound != null)
		{
			m_InternalCompound.ReleaseSlice();
		}
	}
	/// <summary>
	/// Cuts along the line p1-p2. The outputs are the two root pieces, whether slice1 is on the
	/// left, and a running sum and count of cut points.
	/// </summary>
	public abstract bool Slice(Vector2 p1, Vector2 p2, out ManualSprite slice1, out ManualSprite slice2, out bool slice1IsAtLeft, out Vector3 slicePointSum, out int slicePointCount);

	protected virtual void PlayAnimationInternal(float startTime)
	{
		if(m_SpriteAnimator != null)
		{
			tk2dSpriteAnimationClip clip = m_SpriteAnimator.CurrentClip;
			m_SpriteAnimator.Play(clip, startTime, 0f);
			if(m_ShadowAnimator != null)
			{
				m_ShadowAnimator.Play(clip, startTime, 0f);
			}
		}
	}
	protected virtual void PlayDefaultAnimationInternal(float startTime)
	{
		if(m_SpriteAnimator != null)
		{
			tk2dSpriteAnimationClip clip = m_SpriteAnimator.DefaultClip;
			// Unlike PlayAnimationInternal, this passes the default clip's own fps explicitly.
			m_SpriteAnimator.Play(clip, startTime, clip.fps);
			if(m_ShadowAnimator != null)
			{
				m_ShadowAnimator.Play(clip, startTime, clip.fps);
			}
		}
	}

	/// <summary>
	/// Builds a piece that copies the sprite's parent, world position, rotation, local scale, name,
	/// colour and sprite id, then replaces its mesh with the given cut geometry. Returns null when
	/// CreateManualSprite does.
	/// </summary>
	protected ManualSprite CreateSlice(tk2dBaseSprite sprite, Vector3[] vertices, Vector2[] uvs, int[] indices)
	{
		Transform trans = sprite.transform;
		ManualSprite slice = CreateManualSprite();
		if(slice == null) { return null; }

		Transform sliceTrans = slice.transform;
		sliceTrans.parent = trans.parent;
		sliceTrans.position = trans.position;
		sliceTrans.rotation = trans.rotation;
		sliceTrans.localScale = trans.localScale;
		slice.name = sprite.name;
		slice.color = sprite.color;
		slice.SetSprite(sprite.spriteId);
		slice.SetMeshDatas(vertices, uvs, indices);

		return slice;
	}
	/// <summary>
	/// CreateManualSprite and DestroyManualSprite form a pair: ReleaseSlice later passes every
	/// piece handed out here to DestroyManualSprite.
	/// </summary>
	protected virtual ManualSprite CreateManualSprite()
	{
		GameObject go = new GameObject();
		return go.AddComponent<ManualSprite>();
	}
	protected virtual void DestroyManualSprite(ManualSprite sprite)
	{
		UnityEngine.Object.Destroy(sprite.gameObject);
	}

	/// <summary>
	/// Runs the inner compound's default animation first with the same start time, so a random
	/// start chosen once applies to every part in the chain.
	/// </summary>
	private void PlayDefaultAnimation(float startTime)
	{
		if(m_InternalCompound != null)
		{
			m_InternalCompound.PlayDefaultAnimation(startTime);
		}

		PlayDefaultAnimationInternal(startTime);
	}
}
