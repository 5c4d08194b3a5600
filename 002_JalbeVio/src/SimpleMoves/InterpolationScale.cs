/*
 * Drives the object's local scale between ScaleA and ScaleB over InterpolationTime seconds. Start
 * calls Reset, which applies ScaleA and sets the timer. After that, whichever update hook matches
 * OperationTime advances the scale through Interpolate. The shared state is m_Timer plus m_IsON,
 * which says whether the timer counts up or down.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    [AddComponentMenu("BrateBex/SimpleMoves/InterpolationScale")]
    public sealed class InterpolationScale : SimpleMove
    {
        public Vector3 ScaleA = Vector3.zero;
        public Vector3 ScaleB = Vector3.zero;
        public float InterpolationTime = 0;
        public bool Smooth;
        public bool PingPong = true;
        public bool Repeat = true;
        public bool RandomizeStart;
        //local or world
        public Space SpaceOfOperation = Space.Self;

        float m_Timer = 0;
        bool m_IsON = false;

        protected override void Start()
        {
            base.Start();
            Reset();
        }

        public override void Reset()
        {
            base.Reset();
            if (SpaceOfOperation == Space.Self)
                transform.localScale = ScaleA;
            else
            {
                // World mode treats both fields as world scales and divides each component by the
                // parent's world scale, so parent lossyScale.x 2 and ScaleA.x 4 give 2. The result
                // is then used as the local scale.
                transform.localScale = ToLocal(ScaleA);
            }

            m_IsON = true;
            if (RandomizeStart) m_Timer = Random.Range(0f, InterpolationTime);
            else m_Timer = 0;
        }

        Vector3 ToLocal(Vector3 scale)
        {
            if (SpaceOfOperation == Space.Self || transform.parent == null) return scale;
            var p = transform.parent.lossyScale;
            return new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (OperationTime == EUpdateMode.FixedUpdate)
            {
                if (!UpdateControl.CanUpdate()) return;
                Interpolate();
            }
        }

        protected override void Update()
        {
            base.Update();
            if (OperationTime == EUpdateMode.Update)
            {
                if (!UpdateControl.CanUpdate()) return;
                Interpolate();
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (OperationTime == EUpdateMode.LateUpdate)
            {
                if (!UpdateControl.CanUpdate()) return;
                Interpolate();
            }
        }

        void Interpolate()
        {
            if (m_IsON)
            {
                m_Timer += Time.deltaTime;
                // Without Repeat only one forward leg runs: the object snaps back to ScaleA and
                // the component disables itself, which stops every update hook.
                if (!Repeat && m_Timer > InterpolationTime)
                {
                    m_Timer = 0;
                    transform.localScale = ToLocal(ScaleA);
                    enabled = false;
                    return;
                }
                if (PingPong)
                {
                    // Hard PingPong reflects the overshoot into the return leg, so
                    // InterpolationTime 2 and timer 2.1 become 1.9 counting down. Smooth mode
                    // never flips, because the sine below already oscillates.
                    if (!Smooth && m_Timer > InterpolationTime)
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
                if (m_Timer < 0)
                {
                    // Crossing zero reflects the same way, so -0.1 becomes 0.1 and counting up
                    // resumes.
                    if (PingPong)
                    {
                        m_IsON = true;
                        if (!Smooth)
                            m_Timer = -m_Timer;
                    }
                }
            }
            var coef = m_Timer / InterpolationTime;
            // The sine turns the growing timer into 0.5 at time 0, 1 at InterpolationTime and 0 at
            // three times it, so a full cycle takes four durations.
            if (Smooth)
                coef = (Mathf.Sin((Mathf.PI / 2f) * coef) + 1f) / 2f;

            // Vector3.Lerp clamps the factor to 0..1, so a timer outside one leg holds the nearest
            // endpoint.
            transform.localScale = Vector3.Lerp(ToLocal(ScaleA), ToLocal(ScaleB), coef);
        }
    }
}
