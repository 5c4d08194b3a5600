/*
 * Routes each frame's Uninput touches to registered ITouchable elements. A finger with no element
 * claims the best untouched element under it, by priority and then squared distance. Afterwards it
 * updates that element's position, velocity and moved flag. On lift the element gets
 * OnReleaseTouch, and OnTapped if the finger ends over the same element, or one it owns, without
 * having slid. Elements move between the untouched and touched lists, slidables are also checked
 * for a directional swipe, and a timer can suppress input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

/// <summary>
/// A singleton of MonoBehaviourPersistant to manage all touchable objects.
/// </summary>
public sealed class TouchManager : MonoBehaviourManagerBase<TouchManager>
{
  /// <summary>
  /// A larger value wins in GetNearestTouchedElement, so the order of these members matters.
  /// </summary>
  public enum EPriority
  {
    Lower,
    Default,
    Corner,
    Wagon,
    TutorialBackground,
    TutorialButton,

    Higher,
	}

	#region Nested Class Touchable
	/// <summary>
	/// Pairs a held element with its countdown for keeping velocity after fast motion; -1 means
	/// expired.
	/// </summary>
	public class Touchable
	{
		public Touchable(ITouchable touchable)
		{
			m_Touchable = touchable;
			m_Timer = -1;
		}
		public ITouchable m_Touchable;
		public float m_Timer;
	}
	#endregion

	public const float c_MinVelocity    = 1;
	public const float c_MinVelocitySqr = 1;
	/// <summary>
	/// After a fast move, velocity is kept this long while the finger is nearly still, then zeroed.
	/// </summary>
	private const float c_StationaryDuration = .2f;
	/// <summary>
	/// Minimum dot product between the normalized swipe and the wanted direction.
	/// </summary>
	private const float c_SlidableDotTolerance = .7f;
	/// <summary>
	/// Squared distance, about 13.4 units, that a slidable's finger must cover before its direction
	/// is tested.
	/// </summary>
	private const float c_SlidableMinSqrDist = 180;
	/// <summary>
	/// Squared distance, about 14.1 units, under which a stationary, never-moved finger is ignored.
	/// </summary>
	private const float c_MinSqrDistMoved = 200;
  private const float c_NoTouchDuration = .25f;

	private bool m_IsTutorialMode = false;
  /// <summary>
  /// A negative value means inactive. While it is zero or positive, touches are ignored, though
  /// lifting every finger still releases elements.
  /// </summary>
  private float m_Timer = -1;

  private readonly List<ITouchable> m_UntouchedElements        = new List<ITouchable>();
	private readonly List<Touchable>  m_TouchedElements          = new List<Touchable>();
	private readonly List<ISlidable>  m_TouchedSlidableElements  = new List<ISlidable>();

	// ======================================================================
	public bool IsTutorialMode
	{
		get { return m_IsTutorialMode; }
		set { m_IsTutorialMode = value; }
	}

  public void DeactivateTouch()
  {
    // float.MaxValue minus a frame's deltaTime stays float.MaxValue, so touch stays off until
    // ActivateNoTouchTimer replaces the value.
    m_Timer = float.MaxValue;
  }

  public void ActivateNoTouchTimer()
  {
    m_Timer = c_NoTouchDuration;
  }

	protected override void Update()
	{
		base.Update();

    // avoid multiple TouchContact on/off (tips of UI buttons)
    if(m_Timer >= 0) m_Timer -= Time.deltaTime;

		// Reset all touchables if no contact.
		if (Uninput.TouchCount == 0)
		{
			// Releases every held element, firing OnReleaseTouch on awake ones, even while
			// suppression is active.
			if (m_TouchedElements.Count > 0)
			{
				ResetAllTouchables();
			}
			return;
		}

    // avoid multiple TouchContact on/off (tips of UI buttons)
    if(m_Timer >= 0) return;

		// Useful variables.
		int i;
		Uninput.STouch touch;
		Touchable touchable;
		ITouchable nearestTouchedElement;
		Vector3 worldPos, nextVelocity;
    Uninput.EPhase phase;
		float frame = 1 / Time.deltaTime;

		if(m_TouchedSlidableElements.Count > 0)
		{
			// Slide checks use TouchPos values stored on earlier frames, before this frame's loop
			// updates them.
			for(i = m_TouchedSlidableElements.Count - 1 ; i >= 0 ; i--)
			{
				CheckSlidable(m_TouchedSlidableElements[i]);
			}
		}

		for (i = 0; i < Uninput.TouchCount; i++)
		{
			touch = Uninput.Touches[i];
			worldPos = tk2dExtension.ScreenToTk2dUnit((Vector3)touch.Position);
      phase = touch.Phase;

			int index = GetTouchedElementIdxByFingerId(touch.FingerID);

			if (index >= 0) // a finger already present or not needed
			{
				touchable = m_TouchedElements[index];
        ITouchable t = touchable.m_Touchable;

        switch(phase)
        {
          case Uninput.EPhase.Moved:
            if(t.IsSleeping)
            {
              continue;
            }

            t.HasTouchMoved = true;
            break;
          case Uninput.EPhase.Ended: // Immediate check if ended
            // Releasing first puts the element back in the untouched list, so the lookup below can
            // find the element itself at the lift point.
            SetUntouchedElement(t);
            nearestTouchedElement = GetNearestTouchedElement(worldPos);

            // A tap needs the lift point's best element to be this one or one it owns, such as a
            // strip's clone; in tutorial mode DisplayTutorialFor must also return false.
            if (nearestTouchedElement != null && t.IsMine(nearestTouchedElement) && (!m_IsTutorialMode || !Singleton<TutorialManager>.Instance.DisplayTutorialFor(t.TouchableName, true)))
            {
              if(t.IsSleeping)
              {
                continue;
              }

              ISlidable slidable = t as ISlidable;

              if(slidable != null && slidable.HasBeenSlided)
              {
                continue;
              }

              t.OnTapped();
            }
            continue;
          case Uninput.EPhase.Canceled:
            // A canceled finger is not released here; it falls through to the velocity update like
            // a move.
            break;
          case Uninput.EPhase.Stationary:
            // Normal, is still touching.
            if(t.IsSleeping)
            {
              continue;
            }

		        // TouchPos is not updated on this path, so slow drift is measured from the
		        // original point.
		        if(Matht.SquareDistXY(worldPos, t.TouchPos) < c_MinSqrDistMoved && !t.HasTouchMoved)
		        {
			        t.Velocity = Vector3.zero;
			        continue;
		        }
            break;
        }

        if(!t.IsSleeping)
        {
          // Calculate velocity & update member.
          nextVelocity = (worldPos - t.TouchPos) * frame;
          // Speeds up to 1 unit per second count as still. Example: 0.5 units in a 60 fps frame
          // gives 30 units per second, so that velocity is stored and the timer set to 0.2 s; once
          // the finger stops, the velocity lingers 0.2 s and is then zeroed.
          if (nextVelocity.sqrMagnitude <= 1)
          {
            if (touchable.m_Timer < 0)
            {
              t.Velocity = Vector3.zero;
            }
            else
            {
              touchable.m_Timer -= Time.deltaTime;
              m_TouchedElements[index] = touchable;
            }
          }
          else
          {
            touchable.m_Timer = c_StationaryDuration;
            m_TouchedElements[index] = touchable;
            t.Velocity = nextVelocity;
          }

          t.TouchPos = worldPos;
        }
			}
			else // a new finger
			{
				// Get potential element.
				nearestTouchedElement = GetNearestTouchedElement(worldPos);
				// A finger over nothing stays unclaimed and is tested again next frame, so sliding
				// onto an element later can still claim it.
				if (nearestTouchedElement != null)
				{
          if(!nearestTouchedElement.IsSleeping || m_IsTutorialMode)
          {
					  SetTouchedElement(nearestTouchedElement, worldPos, touch.FingerID, phase == Uninput.EPhase.Began);
          }
				}
			}
		}
	}

	#region ITouchables
	private void ResetAllTouchables()
	{
		// Backwards, because each release removes its entry from m_TouchedElements.
		for(int i = m_TouchedElements.Count - 1 ; i >= 0 ; i--)
		{
			SetUntouchedElement(m_TouchedElements[i].m_Touchable);
		}
	}

  public void RegisterTouchable(ITouchable touchable)
  {
    RegisterTouchable(touchable, EPriority.Default, touchable.IsSleeping);
  }
	public void RegisterTouchable(ITouchable touchable, EPriority priority)
	{
		RegisterTouchable(touchable, priority, touchable.IsSleeping);
	}
	public void RegisterTouchable(ITouchable touchable, EPriority priority, bool sleepingByDefault)
	{
		// IsTouchable is the registered flag; a second registration is logged and ignored, keeping
		// the earlier priority.
		if(touchable.IsTouchable)
		{
			XKLog.Log("Error", string.Format("TouchManager :: RegisterTouchable -> Attempt to register a touchable twice: {0}", touchable.GetType()));
			return;
		}

		touchable.Priority = (int)priority;
		touchable.IsTouchable = true;
    touchable.IsSleeping = sleepingByDefault;
		
		InitializeUntouchedElement(touchable);
	}

	public void UnregisterTouchable(ITouchable touchable)
	{
		if(touchable.IsTouchable == false)
		{
			return;
		}

		// Releasing also re-adds the element to the untouched list, so the removal must come after
		// it.
		SetUntouchedElement(touchable);
		m_UntouchedElements.Remove(touchable);
		touchable.IsTouchable = false;
	}

	/// <summary>
	/// Return nearest element to Vec3 (sorting with Priority then Distance?)
	///  if no element found (no intersection), return null.
	/// </summary>
	/// <param name="touchPos"></param>
	/// <returns></returns>
	private ITouchable GetNearestTouchedElement(Vector3 touchPos)
	{
		ITouchable bestElement = null;
		float distanceMax   = float.MaxValue;
		int priorityMax = int.MinValue;
		float distance;
		int i;
		// Only untouched elements are searched, so an element held by one finger cannot be claimed
		// by another.
		for(i = 0; i < m_UntouchedElements.Count; i++)
		{
			ITouchable touchable = m_UntouchedElements[i];
			distance = Matht.SquareDistXY(touchable.TouchableCenter, touchPos);
			// Thresholds are squared radii. Example: A at Default priority and squared distance 50
			// and B at Corner and 90, both inside: B wins on priority.
			if(distance < touchable.TouchedThreshold)
			{
				if(touchable.Priority > priorityMax ||
					(touchable.Priority == priorityMax && distance < distanceMax))
				{
					distanceMax = distance;
					priorityMax = touchable.Priority;
					bestElement = touchable;
				}
			}
		}
		return bestElement;
	}
	private int GetTouchedElementIdxByFingerId(int fingerId)
	{
		for(int i = 0 ; i < m_TouchedElements.Count ; i++)
		{
			if(m_TouchedElements[i].m_Touchable.FingerId == fingerId)
			{
				return i;
			}
		}
		return -1;
	}
  /// <summary>
  /// IsTouched is read before the reset clears it; OnReleaseTouch fires only for an element that
  /// was held and is awake.
  /// </summary>
  private void SetUntouchedElement(ITouchable touchable)
  {
    // Remember touched state.
    bool wasTouched = touchable.IsTouched;

    // Init touchable.
    InitializeUntouchedElement(touchable);

    // if touchable was touched
    if(wasTouched && touchable.IsSleeping == false)
    {
      //Executer la callback
      touchable.OnReleaseTouch();
    }
  }

	/// <summary>
	/// Calling this twice has the same effect as calling it once, so it serves both registration
	/// and release.
	/// </summary>
	private void InitializeUntouchedElement(ITouchable touchable)
	{
		touchable.IsTouched = false;
		touchable.FingerId = -1;
		touchable.HasTouchMoved = false;
		for(int i = 0 ; i < m_TouchedElements.Count ; i ++)
		{
			if(m_TouchedElements[i].m_Touchable == touchable)
			{
				m_TouchedElements.RemoveAt(i);
				break;
			}
		}
		ISlidable slidable = touchable as ISlidable;
		if(slidable != null && m_TouchedSlidableElements.Contains(slidable))
		{
			m_TouchedSlidableElements.Remove(slidable);
		}

		if(!m_UntouchedElements.Contains(touchable))
		{
			m_UntouchedElements.Add(touchable);
		}
	}

	private void SetTouchedElement(ITouchable touchable, Vector3 touchPos, int fingerId, bool beganPhase)
	{
		// Elements that refuse touches starting outside them can be claimed only by a finger in
		// its Began phase.
		if(!touchable.BeganTouchOutsideEnabled && !beganPhase)
    {
      return;
    }
    {
		  touchable.IsTouched = true;
		  // A finger that slid onto the element counts as already moved.
		  touchable.HasTouchMoved = !beganPhase;
		  touchable.TouchPos = touchPos;
		  touchable.FingerId = fingerId;
		  touchable.Velocity = Vector3.zero;

		  m_UntouchedElements.Remove(touchable);

		  bool isTouched = false;
		  for(int i = 0; i < m_TouchedElements.Count ; i ++)
		  {
			  if(m_TouchedElements[i].m_Touchable == touchable)
			  {
				  isTouched = true;
				  break;
			  }
		  }
		  if(!isTouched)
		  {
			  m_TouchedElements.Add(new Touchable(touchable));
		  }

      // Sleeping elements stay held but get no OnBeganTouch and no slide tracking.
      if(touchable.IsSleeping) return;

      if(!m_IsTutorialMode) touchable.OnBeganTouch();

		  ISlidable slidable = touchable as ISlidable;
		  if(slidable != null)
		  {
			  slidable.FirstTouchPos = touchPos;
			  slidable.HasBeenSlided = false;
			  m_TouchedSlidableElements.Add(slidable);
		  }
    }
	}

	private static void CheckSlidable(ISlidable slidable)
	{
		if(slidable.HasBeenSlided) return;

		if(Matht.SquareDistXY(slidable.TouchPos, slidable.FirstTouchPos) < c_SlidableMinSqrDist)
		{
			return;
		}
		// A swipe in the wrong direction moves the origin to the current point. Example: a move of
		// (15, 0) gives 225, above 180; wanting (1, 0) the dot is 1 and the slide fires, while
		// wanting (0, 1) resets the origin.
		Vector2 vec = Matht.SubstractXY(slidable.TouchPos, slidable.FirstTouchPos).normalized;
		if(Vector2.Dot(vec, slidable.WantedSlideDirection) > c_SlidableDotTolerance)
		{
			slidable.HasBeenSlided = true;
			slidable.OnSlide();
		}
		else
		{
			slidable.FirstTouchPos = slidable.TouchPos;
		}
	}
	#endregion

	#region Utility functions
	public static CloneTouchable[] CreateLineTouchables(ITouchable reference, float width)
	{
		Vector3 pos = reference.TouchableCenter;
		// Example: a LineTouchable 100 wide and 20 high has radius 10 and halfLength 40, so it
		// gets 4 clones per side at offsets 10 to 40. A positive width up to twice the radius
		// yields none.
		float radius = Mathf.Sqrt(reference.TouchedThreshold);
		float halfLength = width * .5f - radius;
		int nbTouchables = Mathf.CeilToInt(halfLength / radius);
		CloneTouchable[] touchables = new CloneTouchable[nbTouchables * 2];
		for(int i = 0; i < nbTouchables; i++)
		{
			touchables[i] = new CloneTouchable(reference, new Vector3(pos.x - (i + 1) * radius, pos.y, pos.z));
		}
		for(int i = 0; i < nbTouchables; i++)
		{
			touchables[nbTouchables + i] = new CloneTouchable(reference, new Vector3(pos.x + (i + 1) * radius, pos.y, pos.z));
		}
		return touchables;
	}
	public static CloneTouchable[] CreateColumnTouchables(ITouchable reference, float height)
	{
		Vector3 pos = reference.TouchableCenter;
		float radius = Mathf.Sqrt(reference.TouchedThreshold);
		float halfLength = height * .5f - radius;
		int nbTouchables = Mathf.CeilToInt(halfLength / radius);
		CloneTouchable[] touchables = new CloneTouchable[nbTouchables * 2];
		for(int i = 0; i < nbTouchables; i++)
		{
			touchables[i] = new CloneTouchable(reference, new Vector3(pos.x, pos.y - (i + 1) * radius, pos.z));
		}
		for(int i = 0; i < nbTouchables; i++)
		{
			touchables[nbTouchables + i] = new CloneTouchable(reference, new Vector3(pos.x, pos.y + (i + 1) * radius, pos.z));
		}
		return touchables;
	}
	#endregion
}
