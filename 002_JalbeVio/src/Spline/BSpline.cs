using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.Spline
{
    /// <summary>
    /// Give the ability to place and move object on 3D curves.
    /// BSplines are initialized by class fonctions.
    /// </summary>
    [UnityEngine.AddComponentMenu("FenmetraTools/Splines/BSpline")]
    public class BSpline : XKBehaviour
    {
        // CLASS TYPE DEFINITIONS ////////
        public enum EControlPoints
        {
            None,
            ChildsOfAttached,
            ChildsOfTransform,
            GivenCollection,
        }
        public enum ECurveProperty
        {
            None,
            Looped,
            /// <summary>
            /// Initial and final position are the same as control points
            /// </summary>
            Clamped,
        }

        // GIZMO DISPLAY ////////
        public bool m_DisplayOnOffMode;
        public bool m_DisplayOnRuntime;
        [Tooltip("Display the computes B-Spline points.")]
        public bool m_DisplayBSplinePoints = true;
        [Tooltip("Display the lines joining each control points.")]
        public bool m_DisplayControlLines = true;

        // PUBLIC VARIABLES ////////

        /// <summary>
        /// If true, object alonge a BSpline can rotate depending on the control points rotation.
        /// </summary>
        [Tooltip("Control Points orientations to use.")]
        public bool m_UseInheritedRotation;
        /// <summary>
        /// If true, objects rotation depends on the curve trajectory.
        /// </summary>
        [Tooltip("Objects follow the curve rotation.")]
        public bool m_UseTrajectoryRotation;
        [Tooltip("How control points are given to the curve.")]
        public EControlPoints m_SplineIsFrom;
        [Tooltip("Curve points taken from child of specified tranform.")]
        public Transform m_Spline;
        [Tooltip("Define curve properties.")]
        public ECurveProperty m_CurveProperty;
        [Tooltip("Is your character moving alonge Y axis or Z axis ?")]
        public bool m_YIsForward;

        // CONSTANTS

        private const float c_TargetFps = 60f;
        private const float c_TargetDt = 1 / c_TargetFps;

        // PRIVATE VARIABLES ////////

        private List<Vector3> m_ControlPoints = new List<Vector3>();
        private List<Vector3> m_ResultingVertices = new List<Vector3>();
        private List<Vector3> m_ControlPointRotation = new List<Vector3>();
        private List<Vector3> m_ResultingRotations = new List<Vector3>();
        private float m_CurveLength = 0;
        private int m_DiscretizationPointsCount = 10;

        private int m_SegmentCount = 0;
        private bool m_CanCompute = true;
        private bool m_Initialized = false;

        #region CREATION
        // BSPLINE CREATION FUNCTIONS ////////

        /// <summary>
        /// Creation with empty parameters.
        /// All parameters may be edited in Unity Inspector.
        /// </summary>
        public static BSpline CreateBSpline (GameObject attachedTo)
        {
            return attachedTo.AddComponent<BSpline>();
        }

        /// <summary>
        /// Create du BSpline with given points
        /// </summary>
        /// <param name="controlPoints">Control points of the curve</param>
        /// <param name="discretization">Number of points per unit of length</param>
        /// <param name="controlPointsRotation">Control points rotation (if null, no rotation will be used)</param>
        /// <param name="useTrajectoryRotations">Objects' rotation depend on trajectory (set as true)</param>
        /// <param name="doLoop">Join the last control point to the first one</param>
        /// <param name="doClamp">First and last control point are the same as the start and end of the curve</param>
        /// <param name="yIsForward">Change the behaviour of computed rotationx.</param>
        /// <returns>Computed curve</returns>
        public static BSpline CreateBSpline(GameObject attachedTo, List<Vector3> controlPoints, int discretization, List<Vector3> controlPointsRotation, bool useTrajectoryRotations, bool doLoop, bool doClamp, bool yIsForward)
        {
            BSpline bspline = attachedTo.AddComponent<BSpline>();
            bspline.m_SplineIsFrom = EControlPoints.GivenCollection;
            bspline.m_ControlPoints = controlPoints;
            bspline.m_YIsForward = yIsForward;
            if( controlPointsRotation != null)
            {
                // making sure there is a rotation value for each control point
                if (controlPointsRotation.Count != controlPoints.Count)
                {
                    XKLog.Log("Warning", "Create BSpline: Control points list and rotation list should have same length. Rotations will not be used.");
                }
                else
                {
                    bspline.m_ControlPointRotation = controlPointsRotation;
                    bspline.m_UseInheritedRotation = true;
                }
            }
            // Can't be clamped and looped.
            if (doLoop && doClamp)
            {
                XKLog.Log("Warning", "A curve can't be looped and clamped at the same time. Property set to None.");
                bspline.m_CurveProperty = ECurveProperty.None;
            }
            else if( doLoop )
            {
                bspline.m_CurveProperty = ECurveProperty.Looped;
            }
            else if (doClamp)
            {
                bspline.m_CurveProperty = ECurveProperty.Clamped;
            }
            else
            {
                bspline.m_CurveProperty = ECurveProperty.None;
            }
            bspline.m_DiscretizationPointsCount = discretization;
            bspline.m_UseTrajectoryRotation = useTrajectoryRotations;
            bspline.InitializeBSpline();
            return bspline;
        }
        public static BSpline CreateBSpline(GameObject attachedTo, List<Vector3> controlPoints, int discretization, List<Vector3> controlPointsRotation, bool useTrajectoryRotations, bool doLoop, bool doClamp)
        {
            return CreateBSpline(attachedTo, controlPoints, discretization, controlPointsRotation, useTrajectoryRotations, doLoop, doClamp, false);
        }
        public static BSpline CreateBSpline(GameObject attachedTo, List<Vector3> controlPoints, int discretization)
        {
            return CreateBSpline(attachedTo, controlPoints, discretization, null, true, false, false, false);
        }


        /// <summary>
        /// Initialized BSPline from child transforms of "spline" with given properties.
        /// </summary>
        /// <param name="attachedTo">GameObject the curve is attached to</param>
        /// <param name="spline">Transform of the spline (control points children)</param>
        /// <param name="discretization">Number of points per unit of length</param>
        /// <param name="useInheritedRotations">Child's rotation is a rotation of the object when moved onto it</param>
        /// <param name="doLoop">Join the last control point to the first one</param>
        /// <param name="doClamp">First and last control point are the same as the start and end of the curve</param>
        /// <param name="yIsForward">Change the behaviour of computed rotationx.</param>
        /// <returns>Computed curve</returns>
        public static BSpline CreateBSpline(GameObject attachedTo, Transform spline, int discretization, bool useInheritedRotations, bool useTrajectoryRotations, bool doLoop, bool doClamp, bool yIsForward)
        {
            BSpline
                bspline = attachedTo.AddComponent<BSpline>();
            bspline.m_SplineIsFrom = EControlPoints.ChildsOfTransform;
            bspline.m_Spline = spline;
            bspline.m_UseInheritedRotation = useInheritedRotations;
            bspline.m_UseTrajectoryRotation = useTrajectoryRotations;
            bspline.m_YIsForward = yIsForward;
            // Can't be clamped and looped.
            if (doLoop && doClamp)
            {
                XKLog.Log("Warning", "A curve can't be looped and clamped at the same time. Property set to None.");
                bspline.m_CurveProperty = ECurveProperty.None;
            }
            else if (doLoop)
            {
                bspline.m_CurveProperty = ECurveProperty.Looped;
            }
            else if (doClamp)
            {
                bspline.m_CurveProperty = ECurveProperty.Clamped;
            }
            else
            {
                bspline.m_CurveProperty = ECurveProperty.None;
            }

            bspline.m_DiscretizationPointsCount = discretization;
            bspline.InitializeBSpline();
            return bspline;
        }
        public static BSpline CreateBSpline(GameObject attachedTo, Transform spline, int discretization, bool useInheritedRotations, bool useTrajectoryRotations, bool doLoop, bool doClamp)
        {
            return CreateBSpline(attachedTo, spline, discretization, useInheritedRotations, useTrajectoryRotations, doLoop, doClamp, false);
        }
        public static BSpline CreateBSpline(GameObject attachedTo, Transform spline, int discretization)
        {
            return CreateBSpline(attachedTo, spline, discretization, true, true, false, false, false);
        }
        #endregion

        // CLASS FUNCTIONS ////////

        override protected void Start()
        {
            base.Start();
            InitializeBSpline();
        }

        /// <summary>
        /// Gizmo is displayed only in editor.
        /// Bspline can be computed multiple times, beware of the parameter YOU use
        /// </summary>
        public void OnDrawGizmos()
        {
            // DISPLAY BSPLINE GIZMO IF ENABLED
            if (m_DisplayOnOffMode && !Application.isPlaying || m_DisplayOnRuntime && Application.isPlaying)
            {
                InitializeControlPoints();
                if( m_ControlPoints.Count == 0 || !m_CanCompute)
                {
                    return;
                }

                ComputeBSpline();

                float spheresScale;
                if( m_DisplayBSplinePoints)
                {
                   spheresScale = 0.1f;
                }
                else
                {
                    spheresScale = 0;
                }

                // DISPLAY CONTROL POINTS AND OUTLINE
                for (int i = 0; i < m_ControlPoints.Count-1; i++)
                {
                        Gizmos.color = new Color(1, 1, 0);
                        Gizmos.DrawSphere(m_ControlPoints[i], 0.1f);
                        if (m_DisplayControlLines)
                        {
                            Gizmos.DrawLine(m_ControlPoints[i], m_ControlPoints[i + 1]);
                        }
                }
                Gizmos.DrawSphere(m_ControlPoints[m_ControlPoints.Count - 1], 0.1f);

                // DISPLAY SPLINES VERTICES
                for (int i = 0; i < m_ResultingVertices.Count - 1; i++)
                {
                        Gizmos.color = new Color(1, 0, 0);
                        Gizmos.DrawSphere(m_ResultingVertices[i], spheresScale);
                        Gizmos.DrawLine(m_ResultingVertices[i], m_ResultingVertices[i + 1]);
                }
                Gizmos.DrawSphere(m_ResultingVertices[m_ResultingVertices.Count - 1], spheresScale);
            } 
        }

        /// <summary>
        /// Initialize the BSpline.
        /// </summary>
        private void InitializeBSpline()
        {
            if (m_Initialized == true)
            {
                return;
            }

            InitializeControlPoints();
            ComputeBSpline();

            m_Initialized = true;
        }

        /// <summary>
        /// Initialize control points coordinates list. Points can either be specified  by the user or curve is attached to its child.
        /// </summary>
        private void InitializeControlPoints()
        {
            if (m_SplineIsFrom != EControlPoints.GivenCollection)
            {
                m_ControlPoints.Clear();
                m_ControlPointRotation.Clear();
            }

            if (m_SplineIsFrom == EControlPoints.None || (m_SplineIsFrom == EControlPoints.ChildsOfTransform) && m_Spline == null)
            {
                XKLog.LogRed("Warning", "No control point specified: can't compute B-Spline.");
                m_CanCompute = false;
                return;
            }

            // control points specified by user or has child of specified object
            if (m_SplineIsFrom == EControlPoints.ChildsOfAttached)
            {
                InitializeControlPointsFromChildren();
            }
            else if (m_SplineIsFrom == EControlPoints.ChildsOfTransform)
            {
                InitializeControlPointsFromTransformChildren();
            }

            m_SegmentCount = m_ControlPoints.Count - 2;

            if (m_ControlPoints.Count < 3)
            {
                XKLog.LogRed("Warning", "Not enough control points: can't compute B-Spline.");
                m_CanCompute = false;
                return;
            }
            m_CanCompute = true;
        }
        /// <summary>
        /// Computes control points from childs of curve attached object.
        /// </summary>
        private void InitializeControlPointsFromChildren()
        {
            InitializeControlPointsFromTransform(this.transform);
        }
        /// <summary>
        /// Computes control points from childs of prefered defined object.
        /// </summary>
        private void InitializeControlPointsFromTransformChildren()
        {
            InitializeControlPointsFromTransform(m_Spline);
        }
        /// <summary>
        /// Takes given transfrom childs coordinates as control points
        /// </summary>
        private void InitializeControlPointsFromTransform(Transform tr)
        {
            Transform currentChild;
            // use childrens as control points
            for (int i = 0; i < tr.childCount; i++)
            {
                currentChild = tr.GetChild(i);
                m_ControlPoints.Add(currentChild.position);
                m_ControlPointRotation.Add(currentChild.rotation.eulerAngles);
            }
        }
        /// <summary>
        /// Computes all BSpline vertices.
        /// </summary>
        private void ComputeBSpline()
        {
            if (!m_CanCompute)
            {
                return;
            }

            // segment start is -1 so that first step of first segment goes [0; control_point[0]; segment[1]]
            m_ResultingVertices.Clear();
            m_ResultingRotations.Clear();
            int startPoint;
            int maxPoint;
            if (m_CurveProperty == ECurveProperty.Looped || m_CurveProperty == ECurveProperty.Clamped)
            {
                startPoint = -1;
            }
            else
            {
                // else compute will use control point with negative id 
                startPoint = 0;
            }

            maxPoint = m_SegmentCount;
            if( m_CurveProperty == ECurveProperty.Looped || m_CurveProperty == ECurveProperty.Clamped)
            {
                maxPoint += 1;
            }

            for (int currentSegment = startPoint; currentSegment < maxPoint; currentSegment++)
            {
                // compute the vertices of the current segment
                for (int currentStep = 0; currentStep <= m_DiscretizationPointsCount; currentStep++)
                {
                    // t is normed between 0 and 1 depending of the vertex position in the segment
                    float t = (float)currentStep / (float)m_DiscretizationPointsCount;
                    ComputeBSplineVertex(currentSegment, t);
                }
            }

            ComputeLength();
        }
        /// <summary>
        /// Computes a single BSpline vertex.
        /// </summary>
        /// <param name="segment">Concerned segment of the BSpline</param>
        /// <param name="t">Distance from segment start point. Ranging from 0 to 1. t=0 is segment starting point. t=1 is segment ending point</param>
        private void ComputeBSplineVertex(int segment, float t)
        {
            // compute B-Spline vertices
            Vector3 targetPos = Vector3.zero;
            Vector3 targetRot = Vector3.zero;
            Vector3 refRot = Vector3.zero;
            int targetSegment;
            float coeff;

            for (int j = segment; j <= segment + 2; j++)
            {
                if( j < 0)
                {
                    // starting point with negative index
                    if( m_CurveProperty == ECurveProperty.Looped)
                    {
                        // segment starting point uses last control points
                        targetSegment = m_ControlPoints.Count - 1;
                    }
                    else
                    {
                        targetSegment = 0;
                    }
                }
                else if(j >= m_ControlPoints.Count -1 && m_CurveProperty == ECurveProperty.Clamped)
                {
                    // for last segment, third point may be different than 0.
                    targetSegment = m_ControlPoints.Count - 1;
                }
                else
                {
                    // else modulus for continuity
                    targetSegment = j % m_ControlPoints.Count;
                }
                coeff = ComputeBSplineCoeff(j - segment, 2, t);
                targetPos += m_ControlPoints[targetSegment] * coeff;
                if (m_UseInheritedRotation)
                {
                    if (j == segment)
                    {
                        refRot = m_ControlPointRotation[targetSegment];
                    }
                    targetRot += UnwrapAngles(m_ControlPointRotation[targetSegment], refRot) * coeff;
                }
            }
            m_ResultingVertices.Add(targetPos);
            if (m_UseInheritedRotation)
            {
                m_ResultingRotations.Add(targetRot);
            }
        }

        /// <summary>
        /// Moves x objects along spline by setting thir positions along the curve.
        /// </summary>
        /// <param name="movingItem">Concerned transform to move</param>
        /// <param name="initialRotation">Initial rotation of the item on scene</param>
        /// <param name="lengthTraveled">Distance of the object from the curve start point.</param>
        /// <param name="speed">Distance (in units) traveled every frame (60fps)</param>
        ///<param name="smoothRotation">Toosteen the motion of the rotation (value between 0 and 1, default 0.1f)</param>
        /// <returns>Object distance from curve start</returns>
        public float MoveAlongSpline(Transform movingItem, Vector3 initialRotation, float lengthTraveled, float speed, float smoothRotation)
        {
            // CONTROLS

            if (movingItem == null)
            {
                XKLog.Log("Warning", "No transform provided: movement aborted.");
                return 0;
            }

            if (!m_CanCompute)
            {
                XKLog.Log("Warning", "No B-Spline computed: can't move.");
                return 0;
            }

            if( m_Initialized == false)
            {
                XKLog.Log("Warning", "Attempts to use a bspline which is not initialized yet!");
                return 0;
            }

            // MOVEMENT COMPUTATION
            int startIndex = 0;
            int endIndex = 0;
            int vertexIndex = 1;
            float totalTraveledLength = 0;

            Vector3 previousPos = movingItem.position;

            // final result
            Vector3 targetPos = Vector3.zero;

            // VARIABLES //

            // path vertices
            Vector3 currStartPos = m_ResultingVertices[0];
            Vector3 currEndPos = m_ResultingVertices[0];

            // normalizing rotation depending on fps to have same visible speed for everyone
            smoothRotation *= c_TargetDt / Time.deltaTime;
            
            // rotation variables
            Vector3 resultingRotation = Vector3.zero;
            Vector3 trajectoryRotation = Vector3.zero;

            // Rotation smoothing, see Unity Quaternion.Lerp
            smoothRotation = Mathf.Clamp01(smoothRotation);

            // GET ALL VERTICES FOR CURRENT FRAME //

            //manage first segment of curve
            while (vertexIndex < m_ResultingVertices.Count && totalTraveledLength <= lengthTraveled )
            {
                // keep previous index value.
                currStartPos = m_ResultingVertices[vertexIndex-1];
                startIndex = vertexIndex-1;

                currEndPos = m_ResultingVertices[vertexIndex];
                endIndex = vertexIndex;

                // update the path length
                totalTraveledLength += (m_ResultingVertices[vertexIndex - 1] - m_ResultingVertices[vertexIndex]).magnitude;
                vertexIndex++;
            }

            // if distance run is maximum, don't go any further !
            if (vertexIndex == m_ResultingVertices.Count && lengthTraveled >= m_CurveLength)
            {
                return m_CurveLength;
            }

            Vector3 nextSegment = currEndPos - currStartPos;
            // MOVEMENT DIRECTION //
            targetPos = previousPos + nextSegment * speed;
            
            // ROTATION COMPUTATION //
            if( m_UseInheritedRotation)
            {
                resultingRotation = (m_ResultingRotations[startIndex] + UnwrapAngles(m_ResultingRotations[endIndex], m_ResultingRotations[startIndex])) * 0.5f;
            }

            // trajectory determines rotation which does not depend on control points.
            if (m_UseTrajectoryRotation)
            {
                // Rot displayed depending on which is up axis
                if (m_YIsForward)
                {
                    // If y is forward: up is z
                    trajectoryRotation = Quaternion.LookRotation(Vector3.forward, currEndPos - currStartPos).eulerAngles;
                }
                else
                {
                    // if y is up: Up is y (default)
                    trajectoryRotation = Quaternion.LookRotation(currEndPos - currStartPos).eulerAngles;
                }
            }

            // INITIAL ROTATION
            Vector3 super = new Vector3(trajectoryRotation.x + initialRotation.x + resultingRotation.x,
                trajectoryRotation.y + initialRotation.y + resultingRotation.y,
                trajectoryRotation.z + initialRotation.z + resultingRotation.z);

            Quaternion targetRot = Quaternion.RotateTowards(movingItem.rotation, Quaternion.Euler(super), 360f);

            while (totalTraveledLength != m_CurveLength && lengthTraveled + (nextSegment*speed).magnitude > totalTraveledLength)
            {
                // check if it goes not further than it can, and if it is further than the traveled segment.
                if ((targetPos - currStartPos).magnitude > nextSegment.magnitude && vertexIndex !=  m_ResultingVertices.Count - 1)
                {
                    endIndex++;
                    currEndPos = m_ResultingVertices[endIndex];
                    nextSegment = currEndPos - currStartPos;

                    // MOVEMENT DIRECTION //
                    targetPos = previousPos + nextSegment  * speed;

                    // ROTATION COMPUTATION //
                    if( m_UseInheritedRotation)
                    {
                        resultingRotation = (m_ResultingRotations[startIndex] + UnwrapAngles(m_ResultingRotations[endIndex], m_ResultingRotations[startIndex])) * 0.5f;
                    }
                    if (m_UseTrajectoryRotation)
                    {
                        if (m_YIsForward)
                        {
                            // If y is forward: up is z
                            trajectoryRotation = Quaternion.LookRotation(Vector3.forward, currEndPos - currStartPos).eulerAngles;
                        }
                        else
                        {
                            // if y is up: Up is y (default)
                            trajectoryRotation = Quaternion.LookRotation(currEndPos - currStartPos).eulerAngles;
                        }
                    }

                    // INITIAL ROTATION
                    super = new Vector3(trajectoryRotation.x + initialRotation.x + resultingRotation.x,
                        trajectoryRotation.y + initialRotation.y + resultingRotation.y,
                        trajectoryRotation.z + initialRotation.z + resultingRotation.z);

                    targetRot = Quaternion.RotateTowards(movingItem.rotation, Quaternion.Euler(super), 360f);

                    // if index is end point, just make sure the traveled end is to the curve end
                    if (endIndex == m_ResultingVertices.Count - 1)
                    {
                        totalTraveledLength = m_CurveLength;
                    }
                    else
                    {
                        totalTraveledLength += (m_ResultingVertices[endIndex] - m_ResultingVertices[endIndex - 1]).magnitude;
                    }

                }
                else
                {
                    // this will stop looping of next loop
                    totalTraveledLength = m_CurveLength;
                }
            }

            // interpolate rotation considering the set smoothing 
            targetRot = Quaternion.Slerp(movingItem.rotation, targetRot, smoothRotation);

            movingItem.position = targetPos;
            movingItem.rotation = targetRot;

            return lengthTraveled + (nextSegment * speed).magnitude;
        }


        /// <summary>
        /// Computes the total length of the BSpline.
        /// </summary>
        private void ComputeLength()
        {
            m_CurveLength = 0;
            for(int i=0; i<m_ResultingVertices.Count -1; i++)
            {
                m_CurveLength += (m_ResultingVertices[i] - m_ResultingVertices[i + 1]).magnitude;
            }
        }
        
        /// <summary>
        /// Computes the BSpline coeeficient associated with a specified control point and t
        /// </summary>
        private float ComputeBSplineCoeff(int i, int m, float t)
        {
            // Base function for splines.
            int  k = 0;
            float bFunction = 0;
            float numerator, denominator;
            for( ; k<=m-i; k++)
            {
                numerator = Mathf.Pow(t + m - i - k, m);
                denominator = Matht.Factorial(k) * Matht.Factorial(m - k + 1);
                bFunction += Mathf.Pow(-1, k) * (numerator / denominator);
            }
            return (m + 1) * bFunction;
        }

        /// <summary>
        /// Returns angles expressed within 180 degrees of the reference angles.
        /// </summary>
        private static Vector3 UnwrapAngles(Vector3 angles, Vector3 reference)
        {
            return new Vector3(reference.x + Mathf.Repeat(angles.x - reference.x + 180f, 360f) - 180f,
                reference.y + Mathf.Repeat(angles.y - reference.y + 180f, 360f) - 180f,
                reference.z + Mathf.Repeat(angles.z - reference.z + 180f, 360f) - 180f);
        }

        // CHECKING FUNCTIONS ////////

        /// <summary>
        /// Returns the coordinates of the computed curve starting point
        /// </summary>
        public Vector3 GetStartingPoint( )
        {
            if( m_CanCompute)
            {
                return m_ResultingVertices[0];
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Returns the total length of the curve path
        /// </summary>
        public float GetCurveLength()
        {
            if( m_CanCompute)
            {
                return m_CurveLength;
            }
            return 0;
        }

        /// <summary>
        /// Returns true if bspline has been initialized
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return m_Initialized;
            }
        }
    }
}
