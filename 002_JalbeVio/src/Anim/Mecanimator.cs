/*
 * Wraps the Animator on the same GameObject and forwards root motion, speed, state queries and
 * parameter access to it. On top of that it adds three per-frame services. Update copies the
 * integer parameter named by the current-state hash into the one named by the previous-state hash,
 * once SetStateReference has set both. LateUpdate samples horizontal movement speed, then compares
 * the clips playing on layers 0 and 1 with last frame's to raise OnAnimationEnd and
 * OnAnimationBegin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.Anim
{
	[AddComponentMenu("FenmetraTools/Animation/Mecanimator")]
	public class Mecanimator : XKBehaviour
	{
		//每次过度都必须确保m_CurrentState和m_PreviousState不为-1
		private int m_CurrentStateHash = -1;
		/// <summary>
		/// Both hashes stay -1 until SetStateReference is called, which keeps the copy in Update
		/// switched off.
		/// </summary>
		private int m_PreviousStateHash = -1;
		private Animator m_Mecanimator;
		private const float c_SamplingTime = 0.2f; //0.2秒钟采集一下速度
		/// <summary>
		/// Starting at -1 means the first LateUpdate calls only record a baseline position.
		/// </summary>
		private float m_SamplingTime = -1;
		private Vector3 m_LastPosition = Vector3.zero;

		[SerializeField]
		private float m_MotionSpeed;

		/// <summary>
		/// Clips seen last frame, mapped to their layer (A) and whole loop count (B); the buffer is
		/// refilled each frame and then swapped in.
		/// </summary>
		private Dictionary<AnimationClip, IntPair> m_PlayingAnims = new Dictionary<AnimationClip, IntPair>();
		private Dictionary<AnimationClip, IntPair> m_PlayingAnimsBuffer = new Dictionary<AnimationClip, IntPair>();

		public Animator Animator
		{
			get
			{
				return m_Mecanimator;
			}
		}

		public Vector3 RootPosition
		{
			get
			{
				return m_Mecanimator.rootPosition;
			}
			set
			{
				m_Mecanimator.rootPosition = value;
			}
		}

		public Quaternion RootRotation
		{
			get
			{
				return m_Mecanimator.rootRotation;
			}
			set
			{
				m_Mecanimator.rootRotation = value;
			}
		}

		public Vector3 DeltaPosition
		{
			get
			{
				return m_Mecanimator.deltaPosition;
			}
		}

		public Quaternion DeltaRotation
		{
			get
			{
				return m_Mecanimator.deltaRotation;
			}
		}

		[Obsolete("Use AnimSpeed instead")]
		public float Speed
		{
			get
			{
				return m_Mecanimator.speed;
			}
			set
			{
				m_Mecanimator.speed = value;
			}
		}

		public float AnimSpeed
		{
			get
			{
				return m_Mecanimator.speed;
			}
			set
			{
				m_Mecanimator.speed = value;
			}
		}

		public bool ApplyRootMotion
		{
			get
			{
				return m_Mecanimator.applyRootMotion;
			}
			set
			{
				m_Mecanimator.applyRootMotion = value;
			}
		}

		public float MotionSpeed
		{
			get
			{
				return m_MotionSpeed;
			}
		}

		public delegate void AnimationDlg(Mecanimator mecanim, AnimationClip clip, int layer, int loopCount);
		private AnimationDlg m_OnAnimationBegin;
		private AnimationDlg m_OnAnimationEnd;

		public AnimationDlg OnAnimationBegin
		{
			get
			{
				return m_OnAnimationBegin;
			}
			set
			{
				m_OnAnimationBegin = value;
			}
		}

		public AnimationDlg OnAnimationEnd
		{
			get
			{
				return m_OnAnimationEnd;
			}
			set
			{
				m_OnAnimationEnd = value;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			m_Mecanimator = gameObject.GetComponent<Animator>();
			m_Mecanimator.IsValid("Mecanimator.animator");
		}

		protected override void Update()
		{
			base.Update();
			// The previous-state parameter takes the current-state parameter's value as it stands
			// before any later change in this frame.
			if ((m_PreviousStateHash != -1) && (m_CurrentStateHash != -1))
			{
				//Animators are "designed to do the right thing" when they are disabled,
				//so that if you enable them,
				//they will play the state they are currently assigned to.
				SetInteger(m_PreviousStateHash, GetInteger(m_CurrentStateHash));
			}
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();
			UpdateMotionSpeed();
			AnalyseAnimations();
		}

		private void UpdateMotionSpeed()
		{
			m_SamplingTime += Time.deltaTime;
			// Until the accumulated time climbs above -0.5, only the baseline position is
			// refreshed.
			if (m_SamplingTime < -0.5f)
			{
				m_LastPosition = transform.position;
				return;
			}
			// Speed is the magnitude of moveVector.NoY() divided by the accumulated time; for
			// example, 1 unit over 0.25 s gives 4. The timer then restarts at 0.
			if (m_SamplingTime >= c_SamplingTime)
			{
				Vector3 moveVector = transform.position - m_LastPosition;
				m_MotionSpeed = (moveVector.NoY().magnitude / m_SamplingTime);
				m_SamplingTime = 0;
				m_LastPosition = transform.position;
			}
		}

		private void AnalyseAnimations()
		{
			m_PlayingAnimsBuffer.Clear();
			// Only layers 0 and 1 are scanned, and every clip on a layer shares that layer's
			// normalizedTime.
			for (int i = 0; i < 2; ++i)
			{
				AnimatorClipInfo[] animatorClipInfos = GetCurrentAnimationClipState(i);
				AnimatorStateInfo animatorStateInfo = GetCurrentAnimatorStateInfo(i);

				for (int j = 0; j < animatorClipInfos.Length; ++j)
				{
					AnimationClip animationClip = animatorClipInfos[j].clip;
					// A clip on both layers keeps its layer-0 entry; the loop count is the integer
					// part of normalizedTime, for example 2.4 gives 2.
					if (!m_PlayingAnimsBuffer.ContainsKey(animationClip))
						m_PlayingAnimsBuffer.Add(animationClip, new IntPair(i, (int)animatorStateInfo.normalizedTime));
				}
			}

			var it = m_PlayingAnims.Keys.GetEnumerator();
			while (it.MoveNext())
			{
				AnimationClip animation = it.Current;
				// A clip listed last frame but absent now has ended, and is reported with last
				// frame's layer and loop count.
				if (animation.IsValid("Mecanimator.AnalyseAnimations.m_PlayingAnims.clip") &&
					!m_PlayingAnimsBuffer.ContainsKey(animation))
				{
					if (m_OnAnimationEnd != null)
					{
						m_OnAnimationEnd(this, animation, m_PlayingAnims[animation].A,
							m_PlayingAnims[animation].B);
					}
				}
			}
			it.Dispose();

			it = m_PlayingAnimsBuffer.Keys.GetEnumerator();
			while (it.MoveNext())
			{
				AnimationClip animation = it.Current;
				if (animation.IsValid("Mecanimator.AnalyseAnimations.m_PlayingAnimsBuffer.clip"))
				{
					// A clip that is new this frame, or whose loop count changed (normalizedTime
					// 0.98 to 1.02 gives 0 to 1), fires OnAnimationBegin again.
					if (!m_PlayingAnims.ContainsKey(animation) ||
						(m_PlayingAnimsBuffer[animation].B != m_PlayingAnims[animation].B))
					{
						if (m_OnAnimationBegin != null)
						{
							m_OnAnimationBegin(this, animation, m_PlayingAnimsBuffer[animation].A,
								m_PlayingAnimsBuffer[animation].B);
						}
					}
				}
			}
			it.Dispose();

			//switch state
			Dictionary<AnimationClip, IntPair> animsTmp = m_PlayingAnims;
			// The swap reuses both dictionaries: the old map becomes next frame's buffer and is
			// cleared at the start of the next call.
			m_PlayingAnims = m_PlayingAnimsBuffer;
			m_PlayingAnimsBuffer = animsTmp;
		}

		public bool IsInTransition()
		{
			return IsInTransition(0);
		}

		public bool IsInTransition(int layerIndex)
		{
			return m_Mecanimator.IsInTransition(layerIndex);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return m_Mecanimator.GetCurrentAnimatorStateInfo(layerIndex);
		}

		public AnimatorClipInfo[] GetCurrentAnimationClipState(int layerIndex)
		{
			return m_Mecanimator.GetCurrentAnimatorClipInfo(layerIndex);
		}

		/// <summary>
		/// Both names are hashed with Animator.StringToHash; from then on, Update copies between
		/// the two integer parameters.
		/// </summary>
		public void SetStateReference(String currentState, String previousState)
		{
			m_CurrentStateHash = StringToHash(currentState);
			m_PreviousStateHash = StringToHash(previousState);
		}


		public bool IsTag(string tag)
		{
			return IsTag(tag, 0);
		}

		public bool IsTag(string tag, int indexLayer)
		{
			return m_Mecanimator.GetCurrentAnimatorStateInfo(indexLayer).IsTag(tag);
		}

		public bool IsPlayingAnimation(string animationClipName)
		{
			return IsPlayingAnimation(animationClipName, 0);
		}

		/// <summary>
		/// Matches the whole clip name exactly; IsPlayingAnimationC below accepts any clip whose
		/// name contains the given part.
		/// </summary>
		public bool IsPlayingAnimation(string animationClipName, int indexLayer)
		{
			AnimatorClipInfo[] animatorsinfo = m_Mecanimator.GetCurrentAnimatorClipInfo(indexLayer);

			for (int i = 0; i < animatorsinfo.Length; i++)
			{
				if (animatorsinfo[i].clip.name == animationClipName)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsPlayingAnimationC(string partName)
		{
			return IsPlayingAnimationC(partName, 0);
		}

		public bool IsPlayingAnimationC(string partName, int indexLayer)
		{
			AnimatorClipInfo[] animatorsinfo = m_Mecanimator.GetCurrentAnimatorClipInfo(indexLayer);

			for (int i = 0; i < animatorsinfo.Length; i++)
			{
				if (animatorsinfo[i].clip.name.Contains(partName))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each setter writes the parameter, reads it back and logs an error when the value read
		/// differs.
		/// </summary>
		public void SetInteger(int id, int value)
		{
			m_Mecanimator.SetInteger(id, value);
			if (m_Mecanimator.GetInteger(id) != value)
			{
				XKLog.Log("Error", "SetInteger failed");
			}
		}

		public int GetInteger(int id)
		{
			return m_Mecanimator.GetInteger(id);
		}

		public void SetFloat(int id, float value)
		{
			m_Mecanimator.SetFloat(id, value);
			if (m_Mecanimator.GetFloat(id) != value)
			{
				XKLog.Log("Error", "SetFloat failed");
			}
		}

		public float GetFloat(int id)
		{
			return m_Mecanimator.GetFloat(id);
		}

		public void SetBool(int id, bool value)
		{
			m_Mecanimator.SetBool(id, value);
			if (m_Mecanimator.GetBool(id) != value)
			{
				XKLog.Log("Error", "SetBool failed");
			}
		}

		public bool GetBool(int id)
		{
			return m_Mecanimator.GetBool(id);
		}

		//计算转换哈希值
		public static int StringToHash(string name)
		{
			return Animator.StringToHash(name);
		}
	}
}
