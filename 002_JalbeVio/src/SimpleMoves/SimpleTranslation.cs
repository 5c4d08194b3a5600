/*
 * Moves the object at a constant velocity whose axes Start draws once between SpeedMin and
 * SpeedMax. It steps in the Unity loop that OperationTime selects, whenever UpdateControl allows
 * it.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Class SimpleTranslation.
    /// </summary>
    [AddComponentMenu("FenmetraTools/SimpleMoves/SimpleTranslation")]
    public sealed class SimpleTranslation : SimpleMove
    {
        public Vector3 SpeedMin = Vector3.zero;
        public Vector3 SpeedMax = Vector3.zero;
        public Space SpaceOfOperation = Space.Self;
        private Vector3 Speed = Vector3.zero;

        protected override void Start()
        {
            base.Start();

            // Each axis is drawn independently, so both the direction and the speed vary between
            // instances.
            Speed.x = Random.Range(SpeedMin.x, SpeedMax.x);
            Speed.y = Random.Range(SpeedMin.y, SpeedMax.y);
            Speed.z = Random.Range(SpeedMin.z, SpeedMax.z);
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

                Move();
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

                Move();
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

                Move();
            }
        }

        void Move()
        {
            // Speed times frame time gives units per second. Transform.Translate with Space.Self
            // moves along the object's own axes, and with Space.World along the world axes. A zero
            // velocity skips the call.
            if (Speed != Vector3.zero)
            {
                transform.Translate(Speed * Time.deltaTime, SpaceOfOperation);
            }
        }
    }
}
