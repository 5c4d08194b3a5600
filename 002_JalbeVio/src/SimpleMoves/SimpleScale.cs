/*
 * Grows or shrinks the object's local scale at a constant per-axis rate. Start draws the rate once
 * between SpeedMin and SpeedMax. It is applied in whichever Unity loop OperationTime selects,
 * whenever UpdateControl allows it.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Class SimpleScale.
    /// </summary>
    [AddComponentMenu("FenmetraTools/SimpleMoves/SimpleScale")]
    public sealed class SimpleScale : SimpleMove
    {
        public Vector3 SpeedMin = Vector3.zero;
        public Vector3 SpeedMax = Vector3.zero;
        public Space SpaceOfOperation = Space.Self;
        private Vector3 Speed = Vector3.zero;

        protected override void Start()
        {
            base.Start();

            Speed.x = Random.Range(SpeedMin.x, SpeedMax.x);
            Speed.y = Random.Range(SpeedMin.y, SpeedMax.y);
            Speed.z = Random.Range(SpeedMin.z, SpeedMax.z);

            // For World, the rate is divided by the parent's lossy scale so growth is measured in
            // world units. With a parent lossy x of 2, a rate of 1 becomes 0.5 local units per
            // second, which shows as 1 in the world. The parent scale is read only here, so later
            // parent rescaling is not followed.
            if (SpaceOfOperation == Space.World)
            {
                Speed.x = Speed.x / (transform.parent != null ? transform.parent.lossyScale.x : 1f);
                Speed.y = Speed.y / (transform.parent != null ? transform.parent.lossyScale.y : 1f);
                Speed.z = Speed.z / (transform.parent != null ? transform.parent.lossyScale.z : 1f);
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

                Scale();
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

                Scale();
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

                Scale();
            }
        }

        void Scale()
        {
            // Scale changes by rate times frame time, so the rate is per second; a zero rate skips
            // the write.
            if (Speed != Vector3.zero)
            {
                transform.localScale += Speed * Time.deltaTime;
            }
        }
    }
}
