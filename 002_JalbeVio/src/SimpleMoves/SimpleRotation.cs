/*
 * Spins the object at a constant per-axis rate in degrees per second. Reset, which Start calls,
 * picks that rate at random between SpeedMin and SpeedMax. The matching update hook then applies
 * it through Turn.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    [AddComponentMenu("BrateBex/SimpleMoves/SimpleRotation")]
    public sealed class SimpleRotation : SimpleMove
    {
        public Vector3 SpeedMin = Vector3.zero;
        public Vector3 SpeedMax = Vector3.zero;
        //local or world
        public Space SpaceOfOperation = Space.Self;

        Vector3 m_Speed = Vector3.zero;

        /// <summary>
        /// Write-only override of the rate. A value set before Start is replaced by the random rate
        /// that Start's Reset picks.
        /// </summary>
        public Vector3 Speed
        {
            set { m_Speed = value; }
        }

        protected override void Start()
        {
            base.Start();
            Reset();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (OperationTime == EUpdateMode.FixedUpdate)
            {
                if (!UpdateControl.CanUpdate()) return;
                Turn();
            }
        }

        protected override void Update()
        {
            base.Update();
            if (OperationTime == EUpdateMode.Update)
            {
                if (!UpdateControl.CanUpdate()) return;
                Turn();
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (OperationTime == EUpdateMode.LateUpdate)
            {
                if (!UpdateControl.CanUpdate()) return;
                Turn();
            }
        }

        void Turn()
        {
            // A zero rate skips Rotate. Otherwise the step is scaled by the frame time, so the
            // turn rate does not depend on frame rate.
            if (m_Speed != Vector3.zero)
                transform.Rotate(m_Speed * Time.deltaTime, SpaceOfOperation);
        }

        public override void Reset()
        {
            base.Reset();
            // Each axis is drawn on its own, so SpeedMin.y 30 and SpeedMax.y 90 give a y rate from
            // 30 to 90.
            m_Speed.x = Random.Range(SpeedMin.x, SpeedMax.x);
            m_Speed.y = Random.Range(SpeedMin.y, SpeedMax.y);
            m_Speed.z = Random.Range(SpeedMin.z, SpeedMax.z);
        }
    }
}
