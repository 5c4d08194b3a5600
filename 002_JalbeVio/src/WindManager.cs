/*
 * Drives one shared wind force and direction for every registered IWindable, using randomly chosen
 * patterns run as coroutines. Initialize fetches the CoroutineManager, points the wind along +X
 * and starts StartWind. StartWind repeatedly picks an entry of m_Patterns, starts the matching
 * coroutine and yields it. Force patterns set a target and a duration and let ComputeCurrentForce
 * ramp m_CurrentForce linearly toward it. Direction patterns replace or tilt m_WindVector and push
 * it to each windable at once, while Update hands the current force to each windable every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JalbeVio;

namespace JalbeVio
{
    public class WindManager : ManagerBase<WindManager>
    {
        public enum EPatternName
        {
            WindRise = 0,
            WindFallQuickly,
            WindStop,
            WindFallSlowly,
            WindNonStop,
            ChangeWindDirection,
            ChangeWindDirectionX,
            ChangeWindDirectionY,
            ChangeWindDirectionZ
        }

        /// <summary>
        /// Set in Initialize; every pattern starts its nested coroutines through it, so it must be
        /// fetched before StartWind runs.
        /// </summary>
        private CoroutineManager m_CoroutineManager = null;

        /// <summary>
        /// Target force of the ramp currently being set up; ComputeCurrentForce reads it every
        /// frame.
        /// </summary>
        private float m_WindForce = 0.0f;
        /// <summary>
        /// Force pushed to windables on each Update; the ramps move it, and WindStop sets it
        /// directly.
        /// </summary>
        private float m_CurrentForce = 0.0f;

        /// <summary>
        /// Intercept and slope of the last linear ramp, recomputed on each ComputeForce call.
        /// </summary>
        private float m_B = 0.0f;
        private float m_A = 0.0f;

        private float m_WantedTime = 0.0f;

        /// <summary>
        /// Force at the moment a ramp started, so each ramp begins from wherever the previous
        /// pattern left the force.
        /// </summary>
        private float m_OriginWind = 0.0f;

        private Vector3 m_WindVector;

        /// <summary>
        /// Choice weights come from duplicates. Of the 12 entries, WindRise and ChangeWindDirection
        /// have 3 each, WindFallQuickly and WindStop have 2 each, and WindFallSlowly and
        /// WindNonStop have 1 each. The X, Y and Z direction variants are absent, so they are never
        /// picked with these defaults. The array must not be empty.
        /// </summary>
        public EPatternName[] m_Patterns = { EPatternName.WindFallQuickly, EPatternName.WindRise,
                                             EPatternName.WindStop, EPatternName.WindRise,
                                             EPatternName.WindFallSlowly, EPatternName.WindRise,
                                             EPatternName.WindFallQuickly, EPatternName.WindStop,
                                             EPatternName.WindNonStop, EPatternName.ChangeWindDirection,
                                             EPatternName.ChangeWindDirection, EPatternName.ChangeWindDirection
                                             };

        private List<IWindable> m_Windables = new List<IWindable>();

        /// <summary>
        /// Each Min/Max pair below is passed to Random.Range as inclusive float bounds, and the
        /// time ranges are in seconds.
        /// </summary>
        [SerializeField]
        private float m_WindRiseForceMin = 8.0f;
        [SerializeField]
        private float m_WindRiseForceMax = 9.0f;
        [SerializeField]
        private float m_WindRiseTimeMin = 1.0f;
        [SerializeField]
        private float m_WindRiseTimeMax = 1.5f;

        [SerializeField]
        private float m_WindFallSlowlyWindForce = 0.5f;
        [SerializeField]
        private float m_WindFallSlowlyTimeMin = 2.0f;
        [SerializeField]
        private float m_WindFallSlowlyTimeMax = 5.0f;

        [SerializeField]
        private float m_WindFallQuicklyWindForce = 0.5f;
        [SerializeField]
        private float m_WindFallQuicklyTimeMin = 1.0f;
        [SerializeField]
        private float m_WindFallQuicklyTimeMax = 2.0f;

        [SerializeField]
        private float m_WindStopForce = 0.5f;
        [SerializeField]
        private float m_WindStopTimeMin = 3.0f;
        [SerializeField]
        private float m_WindStopTimeMax = 5.0f;

        [SerializeField]
        private float m_WindNonStopTimeMin = 3.0f;
        [SerializeField]
        private float m_WindNonStopTimeMax = 7.0f;

        /// <summary>
        /// Offsets added to one component before renormalizing; these mostly positive ranges tilt
        /// the wind toward that axis.
        /// </summary>
        [SerializeField]
        private float m_ValueChangeDirectionXMin = -0.1f;
        [SerializeField]
        private float m_ValueChangeDirectionXMax = 0.8f;
        [SerializeField]
        private float m_ValueChangeDirectionYMin = -0.1f;
        [SerializeField]
        private float m_ValueChangeDirectionYMax = 0.8f;
        [SerializeField]
        private float m_ValueChangeDirectionZMin = -0.1f;
        [SerializeField]
        private float m_ValueChangeDirectionZMax = 0.8f;

        /// <summary>
        /// Private, so the only construction path is CreateInstance, which SingletonConstructor
        /// invokes.
        /// </summary>
        private WindManager() : base() { }
        public static XKObject CreateInstance()
        {
            // When an instance is already stored, it is returned instead of building a second one.
            if (SingletonConstructor.ContainsInstance(typeof(WindManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(WindManager));
            }
            else
            {
                // Reached when CreateInstance is called directly: the factory registers itself so
                // later lookups work, but the new object returned here is not stored in the
                // instance table.
                if (!SingletonConstructor.ContainsConstructor(typeof(WindManager)))
                {
                    XKLog.Log("Warning", "WindManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(WindManager), new SingletonConstructor.Construct(CreateInstance));
                }

                return new WindManager();
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Fetched before StartCoroutine below, which needs it; this may create and initialize
            // the CoroutineManager through SingletonConstructor.
            Singleton<CoroutineManager>.GetInstance(out m_CoroutineManager);
            m_WindVector = new Vector3(1.0f, 0.0f, 0.0f);
            // Starts the endless pattern loop. Windables receive no direction until a direction
            // pattern runs, while Update pushes the force from the first frame.
            m_CoroutineManager.StartCoroutine(StartWind(), this);
        }

        public override void Update()
        {
            base.Update();

            for (int i = 0; i < m_Windables.Count; ++i)
            {
                m_Windables[i].UpdateWind(m_CurrentForce);
            }
        }

        /// <summary>
        /// Linear ramp from currentWind at time 0 to windForce at wantedTime: going from 2 to 8
        /// over 1.5 s gives slope 4, so at 0.75 s the result is 5. Past wantedTime it returns 0,
        /// but ComputeCurrentForce only calls it while time is below wantedTime.
        /// </summary>
        private float ComputeForce(float windForce, float currentTime, float currentWind, float wantedTime)
        {
            float result = 0;
            if (currentTime <= wantedTime)
            {
                m_B = currentWind;
                m_A = (windForce - currentWind) / (wantedTime - 0.0f);
                result = m_A * currentTime + m_B;
            }
            return result;
        }

        /*
         * Basic functions
         */

        IEnumerator WindRise()
        {
            // Target and duration are drawn fresh for each rise; the defaults give 8 to 9 over 1
            // to 1.5 seconds, then the shared ramp runs.
            m_WindForce = Random.Range(m_WindRiseForceMin, m_WindRiseForceMax);
            m_WantedTime = Random.Range(m_WindRiseTimeMin, m_WindRiseTimeMax);
            yield return (m_CoroutineManager.StartCoroutine(ComputeCurrentForce(), this));
        }

        IEnumerator WindFallSlowly()
        {
            // Fixed low target with a longer random duration than WindFallQuickly's defaults, so
            // the same drop takes 2 to 5 seconds.
            m_WindForce = m_WindFallSlowlyWindForce;
            m_WantedTime = Random.Range(m_WindFallSlowlyTimeMin, m_WindFallSlowlyTimeMax);
            yield return (m_CoroutineManager.StartCoroutine(ComputeCurrentForce(), this));
        }

        IEnumerator WindFallQuickly()
        {
            m_WindForce = m_WindFallQuicklyWindForce;
            m_WantedTime = Random.Range(m_WindFallQuicklyTimeMin, m_WindFallQuicklyTimeMax);
            yield return (m_CoroutineManager.StartCoroutine(ComputeCurrentForce(), this));
        }

        IEnumerator ComputeCurrentForce()
        {
            float time = 0.0f;
            bool end = false;
            // Captured once so the ramp's starting point stays fixed while m_CurrentForce changes
            // each frame.
            m_OriginWind = m_CurrentForce;

            while (!end)
            {
                time += Time.deltaTime;

                // The loop ends on the first frame where time reaches m_WantedTime, without
                // assigning the target, so the force stays at the last value computed just short
                // of it.
                if (time < m_WantedTime)
                {
                    m_CurrentForce = ComputeForce(m_WindForce, time, m_OriginWind, m_WantedTime);
                    yield return (new WaitForEndOfFrame());
                }
                else
                {
                    end = true;
                }
            }
        }

        /*
         * Patterns
         */

        IEnumerator WindStop()
        {
            // Ramps down to the quick-fall target, then sets the force to m_WindStopForce and
            // holds it for 3 to 5 seconds by default.
            yield return (m_CoroutineManager.StartCoroutine(WindFallQuickly(), this));
            m_CurrentForce = m_WindStopForce;
            yield return (new WaitForSeconds(Random.Range(m_WindStopTimeMin, m_WindStopTimeMax)));
        }

        IEnumerator WindNonStop()
        {
            // Rises to a new strong target, then keeps whatever force the ramp reached for a
            // random 3 to 7 seconds.
            yield return (m_CoroutineManager.StartCoroutine(WindRise(), this));
            yield return (new WaitForSeconds(Random.Range(m_WindNonStopTimeMin, m_WindNonStopTimeMax)));
        }

        IEnumerator ChangeWindDirection()
        {
            // Each component is drawn from -1 to 1, so the new direction does not depend on the
            // old one; Unity's Normalize yields a zero vector if all three land near zero.
            m_WindVector = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
            m_WindVector.Normalize();

            for (int i = 0; i < m_Windables.Count; ++i)
            {
                m_Windables[i].ComputeValueVector(m_WindVector);
            }

            yield return null;
        }

        IEnumerator ChangeWindDirectionX()
        {
            // Tilts rather than replaces the direction: (0,1,0) with an X offset of 0.5 becomes
            // (0.5,1,0), which normalizes to about (0.447,0.894,0).
            m_WindVector = new Vector3(m_WindVector.x + Random.Range(m_ValueChangeDirectionXMin, m_ValueChangeDirectionXMax), m_WindVector.y, m_WindVector.z);
            m_WindVector.Normalize();

            for (int i = 0; i < m_Windables.Count; ++i)
            {
                m_Windables[i].ComputeValueVector(m_WindVector);
            }

            yield return null;
        }

        IEnumerator ChangeWindDirectionY()
        {
            // Same tilt as ChangeWindDirectionX, applied to y.
            m_WindVector = new Vector3(m_WindVector.x, m_WindVector.y + Random.Range(m_ValueChangeDirectionYMin, m_ValueChangeDirectionYMax), m_WindVector.z);
            m_WindVector.Normalize();

            for (int i = 0; i < m_Windables.Count; ++i)
            {
                m_Windables[i].ComputeValueVector(m_WindVector);
            }

            yield return null;
        }

        IEnumerator ChangeWindDirectionZ()
        {
            // Same tilt as ChangeWindDirectionX, applied to z.
            m_WindVector = new Vector3(m_WindVector.x, m_WindVector.y, m_WindVector.z + Random.Range(m_ValueChangeDirectionZMin, m_ValueChangeDirectionZMax));
            m_WindVector.Normalize();

            for (int i = 0; i < m_Windables.Count; ++i)
            {
                m_Windables[i].ComputeValueVector(m_WindVector);
            }

            yield return null;
        }

        IEnumerator StartWind()
        {
            IEnumerator pattern = null;
            while (true)
            {
                // Random.Range with ints excludes the upper bound, so every index of m_Patterns
                // can be picked and none past its end.
                switch (m_Patterns[Random.Range(0, m_Patterns.Length)])
                {
                    case EPatternName.ChangeWindDirection:
                        pattern = ChangeWindDirection();
                        break;
                    case EPatternName.ChangeWindDirectionX:
                        pattern = ChangeWindDirectionX();
                        break;
                    case EPatternName.ChangeWindDirectionY:
                        pattern = ChangeWindDirectionY();
                        break;
                    case EPatternName.ChangeWindDirectionZ:
                        pattern = ChangeWindDirectionZ();
                        break;
                    case EPatternName.WindFallQuickly:
                        pattern = WindFallQuickly();
                        break;
                    case EPatternName.WindFallSlowly:
                        pattern = WindFallSlowly();
                        break;
                    case EPatternName.WindNonStop:
                        pattern = WindNonStop();
                        break;
                    case EPatternName.WindRise:
                        pattern = WindRise();
                        break;
                    case EPatternName.WindStop:
                        pattern = WindStop();
                        break;
                }

                // Each pass starts the chosen pattern through the CoroutineManager and yields it
                // before choosing the next; the loop has no exit.
                yield return (m_CoroutineManager.StartCoroutine(pattern, this));
            }
        }
    }
}
