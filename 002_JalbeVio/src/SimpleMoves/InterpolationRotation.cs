/*
 * Swings the object between two Euler orientations, RotationA and RotationB. Start turns them into
 * quaternions, and each tick blends between them with Slerp. A timer drives the blend: it counts
 * up in the ON phase, towards RotationB, and down in the OFF phase. Interpolate divides the timer
 * by InterpolationTime to get the blend fraction. OperationTime picks which Unity loop runs
 * Interpolate, and UpdateControl can skip a tick.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Class InterpolationRotation.
    /// </summary>
    [AddComponentMenu("FenmetraTools/SimpleMoves/InterpolationRotation")]
    public sealed class InterpolationRotation : SimpleMove
    {
        public Vector3 RotationA = Vector3.zero;
        public Vector3 RotationB = Vector3.zero;
        public bool PingPong = true;
        public bool Repeat = true;
        public float InterpolationTime;
        public bool Smooth;
        public bool RandomizeStart;
        public Space SpaceOfOperation = Space.Self;
        private Quaternion m_QuaternionOFF = Quaternion.identity;
        private Quaternion m_QuaternionON = Quaternion.identity;
        private float m_Timer;
        private bool m_IsON;

        protected override void Start()
        {
            base.Start();

            // Writing the Euler angles through the transform yields the matching quaternion in the
            // chosen space; RotationA is written last, so the object starts there.
            if (SpaceOfOperation == Space.Self)
            {
                transform.localEulerAngles = RotationB;
                m_QuaternionON = transform.localRotation;
                transform.localEulerAngles = RotationA;
                m_QuaternionOFF = transform.localRotation;
            }
            else
            {
                transform.eulerAngles = RotationB;
                m_QuaternionON = transform.rotation;
                transform.eulerAngles = RotationA;
                m_QuaternionOFF = transform.rotation;
            }

            // The first pass moves towards RotationB; RandomizeStart begins at a random point of
            // that pass.
            m_IsON = true;
            if (RandomizeStart == true)
            {
                m_Timer = Random.Range(0.0f, InterpolationTime);
            }
            else
            {
                m_Timer = 0.0f;
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (OperationTime == EUpdateMode.FixedUpdate)
            {
                if (UpdateControl.CanUpdate() == false)
                {
                    return;
                }

                Interpolate();
            }
        }

        protected override void Update()
        {
            base.Update();

            if (OperationTime == EUpdateMode.Update)
            {
                if (UpdateControl.CanUpdate() == false)
                {
                    return;
                }

                Interpolate();
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (OperationTime == EUpdateMode.LateUpdate)
            {
                if (UpdateControl.CanUpdate() == false)
                {
                    return;
                }

                Interpolate();
            }
        }

        private void Interpolate()
        {
            if (m_IsON == true)
            {
                m_Timer += Time.deltaTime;
                // Without Repeat, one pass ends the move: the object snaps to RotationB and the
                // component disables itself. This test comes before PingPong and overrides it.
                if (Repeat == false && m_Timer > InterpolationTime)
                {
                    m_Timer = 0;
                    if (SpaceOfOperation == Space.Self)
                    {
                        transform.localRotation = m_QuaternionON;
                    }
                    else
                    {
                        transform.rotation = m_QuaternionON;
                    }
                    enabled = false;
                    return;
                }
                else if (PingPong == true)
                {
                    // Linear ping-pong reflects the overshoot: with InterpolationTime 2 and a
                    // timer of 2.3, the timer becomes 1.7 and counts down from there.
                    if (Smooth == false && m_Timer > InterpolationTime)
                    {
                        m_IsON = false;
                        m_Timer = InterpolationTime * 2 - m_Timer;
                    }
                }
                else if (m_Timer > InterpolationTime)
                {
                    m_IsON = false;
                    m_Timer -= InterpolationTime;
                }
            }
            else
            {
                m_Timer -= Time.deltaTime;
                if (m_Timer < 0 && PingPong == true)
                {
                    m_IsON = true;
                    if (Smooth == false)
                    {
                        // Reflect again at zero: a timer of -0.1 becomes 0.1 and counts up.
                        m_Timer = -m_Timer;
                    }
                }
            }

            float lerpValue = m_Timer / InterpolationTime;
            // The sine has a period of 4 in the fraction: 0 gives 0.5, 1 gives 1 and 3 gives 0. In
            // smooth ping-pong the timer therefore keeps rising, and the sine alone swings the
            // rotation back and forth.
            if (Smooth == true)
            {
                lerpValue = (Mathf.Sin(Mathf.PI / 2.0f * (lerpValue)) + 1.0f) / 2.0f;
            }

            // Quaternion.Slerp clamps the fraction to [0, 1], so a timer outside that range holds
            // the nearer end.
            if (SpaceOfOperation == Space.Self)
            {
                transform.localRotation = Quaternion.Slerp(
                    m_QuaternionOFF,
                    m_QuaternionON,
                    lerpValue);
            }
            else
            {
                transform.rotation = Quaternion.Slerp(
                    m_QuaternionOFF,
                    m_QuaternionON,
                    lerpValue);
            }
        }
    }
}
