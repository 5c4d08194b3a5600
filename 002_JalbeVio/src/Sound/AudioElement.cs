using System.ComponentModel;

namespace JalbeVio.Sound
{
	using UnityEngine;

	public class AudioElement : XKObject
	{
		GameObject m_GameObject;//game object instancié grace à l'objet unity Instantiate
		AudioSource m_Source;//script source unity

		AudioGroup m_Group;//pour savoir à quel groupe appartient le son
		AudioReference m_Reference;//pour éviter d'avoir à récupérer le son dans le resource de l'audio manager

		bool m_DestroyOnStop;//au stop doit on détruire l'objet
		bool m_UnloadOnStop;//au stop doit on détruire le clip

		float m_Volume = 1;//le volume relatif (le volume du groupe*ce volume = volume de la source)

		bool m_Fading;//doit on fader le son

		float m_FadeOnceDuration;//durée du fade si fade once
		bool m_MustFadeIn;//doit on fader le son à l'in
		float m_FadeInDuration;//durée du fade in
		bool m_MustFadeOut;//doit on fader le son à l'out
		float m_FadeOutDuration;//durée du fade out
		bool m_ChangingVolume;//change t il de volume

		float m_ChangeVolumeDuration;//durée du change volume once
		float m_FadeTimer;//timer pour les fades
		float m_ChangeVolumeTimer;//timer pour le change volume

		float m_OldVolume = 1;//ancien volume

		bool m_WasPlaying;//jouait il la frame d'avant pour gestion du end here

		object m_PauseLayer;

		float m_StartTime;//temps à partir dequel doit démarrer le son (in Sec)

		bool m_PlayInTimelessReplay;

		float m_WaitingTime;//Temps d'attente avant de jouer le son.
		Transform m_TransformToFollow;//Référentiel du son lors de sa création pour le son à suivre un visu ou un autre tar.
		bool m_Is3D;//Pour savoir si c'est un son 3D ou non

		bool m_ContinueAfterObjectFollowedDestruction;//Pour les sons qui doivent continuer après la destruction du visu qu'ils suivaient.

		bool m_IsPaused;

		public AudioElement (AudioReference reference, AudioClip clip, float fadeIn, float fadeOut, object pauseLayer, AudioRolloffMode rolloffMode)
		{
			Initialize (reference, clip, fadeIn, fadeOut, pauseLayer, rolloffMode);
		}

		public AudioElement (AudioReference reference, AudioGroup group, AudioClip clip, float fadeIn, float fadeOut, object pauseLayer, AudioRolloffMode rolloffMode)
		{
			Initialize (reference, group, clip, fadeIn, fadeOut, pauseLayer, rolloffMode);
		}

		public void Initialize (AudioReference reference, AudioClip clip, float fadeIn, float fadeOut, object pauseLayer, AudioRolloffMode rolloffMode)
		{
			m_Reference = reference;

			if (m_GameObject == null)
			{
				m_GameObject = new GameObject (clip.name);
			}
			else if (m_GameObject.name != clip.name)
			{
				XKLog.Log ("Error", "Using an invalid audio element " + m_GameObject.name);
			}

			if (m_Source == null)
			{
				if(m_GameObject.GetComponent<AudioSourceInfoScript>() == null)
				{
					m_GameObject.AddComponent<AudioSourceInfoScript>();
				}

				m_Source = m_GameObject.GetComponent<AudioSource>();

				if (m_Source == null)
				{
					m_Source = m_GameObject.AddComponent<AudioSource>();
				}
			}

			m_Source.playOnAwake = false;
			m_Source.rolloffMode = rolloffMode;
			m_Source.clip = clip;

			FadeInDuration = fadeIn;
			FadeOutDuration = fadeOut;
			m_PauseLayer = pauseLayer;

			SourceVolume = AbsoluteVolume;
		}

		public void Initialize (AudioReference reference, AudioGroup group, AudioClip clip, float fadeIn, float fadeOut, object pauseLayer, AudioRolloffMode rolloffMode)
		{
			if (group == null)
			{
				XKLog.Log ("Error", "AudioElement.Initialize AudioGroup is null");
				return;
			}

			if(m_GameObject == null)
			{
				Transform groupRoot = group.LoadedRoot;

				for (int i = 0; i < groupRoot.childCount; i++)
				{
					GameObject childGo = groupRoot.GetChild(i).gameObject;
					if(childGo.name == clip.name)
					{ //Si on a déjà l'objet on ne le recharge pas.
                        m_GameObject = childGo;
						break;
					}
				}
			}

			Initialize (reference, clip, fadeIn, fadeOut, pauseLayer, rolloffMode);

			if (!group.Equals (m_Group))
			{
				
				if (m_Group != null)//on le retire du groupe s'il y appartenait
				{
					m_Group.RemoveElement (this);
				}
				m_Group = group;
				m_Group.AddElement (this);
			}

			m_GameObject.transform.SetParent(group.LoadedRoot);
			m_GameObject.transform.localPosition = Vector3.zero;
		}

		public void Play ()
		{
			if (m_Group && m_GameObject && HasGroupRootAsParent)
			{
				m_GameObject.transform.SetParent (m_Group.PlayingRoot);
			}

			if (m_Source && !m_IsPaused)
			{
				SourceVolume = AbsoluteVolume;

				m_Source.time = StartTime;

				m_Source.Play ();
			}

			if (m_Source && m_IsPaused)
			{
				m_Source.UnPause();
				m_IsPaused = false;
			}

			m_WasPlaying = true;
		}

		public void Stop ()
		{
			if (m_Source != null)
			{
				m_Source.Stop ();
			}
			//destroy le game object s'il contient la source
			if (m_GameObject != null)
			{
				if(m_DestroyOnStop)
				{
					if (m_UnloadOnStop == false && m_Group != null)
					{
						foreach (Behaviour component in m_GameObject.GetComponents<Behaviour>())
						{
							Object.Destroy (component);
						}
					}
					else
					{
						Object.Destroy (m_GameObject);
						m_GameObject = null;

						if (m_Group != null)
						{
							m_Group.RemoveElement (this);
						}
					}
				}

				//si le game object n'est pas détruit il doit retourné dans le loadedRoot
				if (m_GameObject != null && m_Group != null)
				{
					m_GameObject.transform.SetParent (m_Group.LoadedRoot);
				}
			}
			m_IsPaused = false;
			m_WasPlaying = false;
		}

		public void Pause ()
		{
			if (m_Group && m_GameObject && HasGroupRootAsParent)
			{
				m_GameObject.transform.SetParent (m_Group.PausedRoot);
			}
			if (m_Source)
			{
				m_Source.Pause ();
			}
			m_IsPaused = true;
		}

		#region Properties
		public float FadeInDuration { get { return m_FadeInDuration; } set { m_FadeInDuration = value; if (m_FadeInDuration > 0) m_MustFadeIn = true; else m_MustFadeIn = false; } }//si la durée est négative on ne fade pas
		public float FadeOutDuration { get { return m_FadeOutDuration; } set { m_FadeOutDuration = value; if (m_FadeOutDuration > 0) m_MustFadeOut = true; else m_MustFadeOut = false; } }
		public float FadeOnceDuration { get { return m_FadeOnceDuration; } set { m_FadeOnceDuration = value; } }
		public float ChangeVolumeDuration { get { return m_ChangeVolumeDuration; } }

		public AudioSource Source { get { return m_Source; } }
		public AudioGroup Group { get { return m_Group; } }

		public AudioClip Clip
		{
			get
			{
				if (m_Source)
				{
					return m_Source.clip;
				}
				return null;
			}
			set
			{
				if (m_Source != null)
				{
					m_Source.clip = value;
				}
			}
		}

		public AudioReference Reference { get { return m_Reference; } }

		public float Time { get { if (m_Source) return m_Source.time; else return 0; } }
		public bool IsPlaying { get { return m_Source && m_Source.isPlaying; } }
		public float Volume { get { return m_Volume; } set { m_Volume = value; } }

		public bool UnloadClipOnStop { get { return m_UnloadOnStop; } set { m_UnloadOnStop = value; } }
		public bool DestroySourceOnStop { get { return m_DestroyOnStop; } set { m_DestroyOnStop = value; } }
		public GameObject GameObject { get { return m_GameObject; } }

		public bool Loop { get { return m_Source && m_Source.loop; } set { if (m_Source) m_Source.loop = value; } }
		public float Pitch { get { if (m_Source) return m_Source.pitch; else return 0; } set { if (m_Source) m_Source.pitch = value; } }
		public int Priority { get { if (m_Source) return m_Source.priority; else return 0; } set { if (m_Source) m_Source.priority = value; } }

		public object PauseLayer { get { return m_PauseLayer; } }

		public bool PlayInTimelessReplay { get { return m_PlayInTimelessReplay; } }
		public float StartTime { get { return m_StartTime; } }
		
		public float WaitingTime { get { return m_WaitingTime; } set { m_WaitingTime = value; } }
		public Transform TransformToFollow { get { return m_TransformToFollow; } }
		public bool Is3D { get { return m_Is3D; } }
		public bool ContinueAfterObjectFollowedDestruction { get { return m_ContinueAfterObjectFollowedDestruction; } }
		#endregion

		#region Update Methods
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void UpdateUsualFadeAndVolume ()//à appeler tous les update
		{
			if (m_MustFadeOut && Time >= (Clip.length - m_FadeOutDuration))
			{
				float percent = (Time - (Clip.length - m_FadeOutDuration)) * (1 / m_FadeOutDuration);
				SourceVolume = Mathf.Lerp (AbsoluteVolume, 0, percent);
				m_ChangingVolume = false;
			}
			else if (m_MustFadeIn && Time <= m_FadeInDuration)
			{
				float percent = Time * (1 / m_FadeInDuration);
				SourceVolume = Mathf.Lerp (0, AbsoluteVolume, percent);
				m_ChangingVolume = false;
			}
			else if (!m_ChangingVolume)
			{
				SourceVolume = AbsoluteVolume;
			}
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public void UpdateFadeInOnce ()
		{
			m_FadeTimer += UnityEngine.Time.deltaTime;
			float percent = m_FadeTimer * (1 / m_FadeOnceDuration);

			SourceVolume = Mathf.Lerp (0, AbsoluteVolume, percent);
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public void StopFadeInOnce ()
		{
			m_FadeTimer = 0;
			m_Fading = false;

			SourceVolume = AbsoluteVolume;

		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public void UpdateFadeOutOnce ()
		{
			m_FadeTimer += UnityEngine.Time.deltaTime;
			float percent = m_FadeTimer * (1 / m_FadeOnceDuration);

			SourceVolume = Mathf.Lerp (AbsoluteVolume, 0, percent);
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public void StopFadeOutOnce ()
		{
			m_FadeTimer = 0;
			m_Fading = false;

			SourceVolume = 0;
			Stop ();
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public void UpdateChangeVolume ()
		{
			m_ChangeVolumeTimer += UnityEngine.Time.deltaTime;
			float percent = m_ChangeVolumeTimer * (1 / m_ChangeVolumeDuration);

			SourceVolume = Mathf.Lerp (m_OldVolume, AbsoluteVolume, percent);
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public void StopChangeVolume ()
		{
			m_ChangeVolumeTimer = 0;
			m_ChangingVolume = false;

			SourceVolume = AbsoluteVolume;
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public void SettingForVolumeChanged (float newVolume, float changeDuration)
		{
			m_ChangeVolumeTimer = 0;
			m_ChangeVolumeDuration = changeDuration;
			m_ChangingVolume = true;
			m_OldVolume = AbsoluteVolume;
			m_Volume = newVolume;
		}
		#endregion

		#region Private methods
		[EditorBrowsable (EditorBrowsableState.Never)]
		public float FadeTimer { get { return m_FadeTimer; } set { m_FadeTimer = value; } }

		[EditorBrowsable (EditorBrowsableState.Never)]
		public float ChangeVolumeTimer { get { return m_ChangeVolumeTimer; } set { m_ChangeVolumeTimer = value; } }

		[EditorBrowsable (EditorBrowsableState.Never)]
		public bool Fading { get { return m_Fading; } set { m_Fading = value; } }

		[EditorBrowsable (EditorBrowsableState.Never)]
		public bool ChangingVolume { get { return m_ChangingVolume; } set { m_ChangingVolume = value; } }

		[EditorBrowsable (EditorBrowsableState.Never)]
		public bool WasPlaying { get { return m_WasPlaying; } }

		[EditorBrowsable (EditorBrowsableState.Never)]
		public float SourceVolume { set { if (m_Source) m_Source.volume = value; } }

		[EditorBrowsable (EditorBrowsableState.Never)]
		public float AbsoluteVolume { get { if (m_Group) return m_Group.Volume * m_Volume; else return m_Volume; } }

		[EditorBrowsable (EditorBrowsableState.Never)]
		public bool HasGroupRootAsParent
		{
			get
			{
				if (m_GameObject && m_Group)
				{
					if (m_GameObject.transform.parent == m_Group.EmptyRoot || m_GameObject.transform.parent == m_Group.LoadedRoot || m_GameObject.transform.parent == m_Group.PlayingRoot || m_GameObject.transform.parent == m_Group.PausedRoot)
					{
						return true;
					}
				}
				return false;
			}
		}
		
		public void FollowTransform()//Méthode peu utilisée pour les sons 3D qui doivent suivre les mouvements d'un visu ou autre natif
		{
			if(m_TransformToFollow != null)
			{
				GameObject.transform.position = m_TransformToFollow.position;
			}
		}		
		#endregion
		/// <summary>
		/// Setups the 3D properties of the sound.
		/// </summary>
		internal void Setup3dSound (bool continueToFollow, Transform transformToFollow, Transform parent)
		{
			m_ContinueAfterObjectFollowedDestruction = continueToFollow;
			m_TransformToFollow = transformToFollow;
			this.m_Is3D = true;
			XKScene.SetParent(GameObject.transform, parent, true);
		}
	}
}
