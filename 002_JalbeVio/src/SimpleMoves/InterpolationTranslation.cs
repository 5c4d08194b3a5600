/*
 * Moves the object between TranslationA and TranslationB over InterpolationTime seconds, in local
 * or world coordinates. Start calls Reset to place the object at TranslationA and set the timer.
 * After that, the update hook that matches OperationTime steps Interpolate, which updates m_Timer
 * and m_IsON and writes the blended position.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    [AddComponentMenu("BrateBex/SimpleMoves/InterpolationTranslation")]
    public sealed class InterpolationTranslation : SimpleMove
    {
        public Vector3 TranslationA = Vector3.zero;
        public Vector3 TranslationB = Vector3.zero;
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
            // Self sets the position relative to the parent and World sets it in world
            // coordinates; every write below repeats the same choice.
            if (SpaceOfOperation == Space.Self)
                transform.localPosition = TranslationA;
            else
                transform.position = TranslationA;
            m_IsON = true;
            if (RandomizeStart) m_Timer = Random.Range(0f, InterpolationTime);
            else m_Timer = 0;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the hook that matches OperationTime moves the object, and only while
            // UpdateControl.CanUpdate() returns true. In FixedUpdate, Time.deltaTime reports the
            // fixed step.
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
                // Without Repeat, passing the end snaps the object back to TranslationA and
                // disables the component, which ends all movement.
                if (!Repeat && m_Timer > InterpolationTime)
                {
                    m_Timer = 0;
                    if (SpaceOfOperation == Space.Self)
                        transform.localPosition = TranslationA;
                    else
                        transform.position = TranslationA;
                    enabled = false;
                    return;
                }
                if (PingPong)
                {
                    if (!Smooth && m_Timer > InterpolationTime)
                    {
                        m_IsON = false;
                        // With InterpolationTime 1, a timer at 1.3 becomes 0.7 and starts counting
                        // down, so no overshoot is lost at the turn.
                        m_Timer = InterpolationTime * 2 - m_Timer;
                    }
                }
                else if (m_Timer > InterpolationTime)
                {
                    // Without PingPong, passing the end subtracts one duration and starts the
                    // countdown. Only PingPong turns counting up back on when zero is crossed.
                    m_IsON = false;
                    m_Timer -= InterpolationTime;
                }
            }
            else
            {
                m_Timer -= Time.deltaTime;
                if (m_Timer < 0)
                {
                    if (PingPong)
                    {
                        m_IsON = true;
                        if (!Smooth)
                            m_Timer = -m_Timer;
                    }
                }
            }
            var coef = m_Timer / InterpolationTime;
            // In smooth mode a timer of 0 gives a factor of 0.5, so motion starts midway between
            // the two points.
            if (Smooth)
                coef = (Mathf.Sin((Mathf.PI / 2f) * coef) + 1f) / 2f;
            if (SpaceOfOperation == Space.Self)
                transform.localPosition = Vector3.Lerp(TranslationA, TranslationB, coef);
            else
                transform.position = Vector3.Lerp(TranslationA, TranslationB, coef);
        }
    }
}
