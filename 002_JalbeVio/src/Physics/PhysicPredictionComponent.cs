using UnityEngine;
using JalbeVio;

namespace JalbeVio.Physics 
{
	[AddComponentMenu("FenmetraTools/Physics/PhysicPredictionComponent")]
	public class PhysicPredictionComponent : XKBehaviour 
	{
		public delegate bool ConditionCheck(Vector3 position, Vector3 velocity, float timeElapsed);

		public enum EDefaultEndCondition
		{
			Custom = 0,
			DefinedFrame = 1,
			DefinedTime = 2,
			FromTimeToTime = 3,
			YUnderZero = 4,
			YUnderOriginY = 5,
			XAfterTargetPosX = 6,
			ZAfterTargetPosZ = 7
		}

		private const int c_MaxTries = 200; // Sets an Abitray Limit for the number of iterations if the method don't converges


		// Private properties
		private Vector3 m_InitialPosition = Vector3.zero; // For predictions
		private Vector3 m_ComputedVelocity = Vector3.zero; // For internal use by the method VeolictyPrediction
		private Vector3 m_TargetPos = Vector3.zero; // Value given in argument of the prediction method
		private Vector3[] m_TrajectoryPos;


		// Private inspector variables
		[SerializeField]
		private int 	m_Tries = 25; // For physic calculus over method VeolictyPrediction
		[SerializeField]
		private float 	m_Tolerance = 0.075f; // For physic calculus
		[SerializeField]
		private int 	m_MaxFrameCount = 300; // Limit default trajectory count
		[SerializeField]
		private int 	m_DefinedFrame = 200; // Wanted FrameCount between start and end of the trajectory
		[SerializeField]
		private float 	m_DefinedTime = 10; // Wanted TimeCount between start and end of the trajectory
		[SerializeField]
		private float 	m_StartDefinedTime = 20; // Time where the trajectory computation starts
		[SerializeField]
		private Vector3 m_WantedVelocity = Vector3.zero; // Your projectile's initial speed
		[SerializeField]
		private bool	m_Predict;
		[SerializeField]
		private bool	m_DrawGizmo;
		[SerializeField]
		private EDefaultEndCondition m_DefaultCondition = EDefaultEndCondition.DefinedFrame; // Set the defaultCondition
		[SerializeField]
		private Color	m_Color = Color.red; // Trajectory color

		// Private others variables
		private ConditionCheck m_ConditionCheck;

		// Public Accessors
		public Color Color
		{
			set { m_Color = value; }
		}
		public int TryCount
		{
			set { m_Tries = value; }
		}	
		public float Tolerance
		{
			set { m_Tolerance = value; }
		}
		public Vector3[] TrajectoryPos
		{
			get { return m_TrajectoryPos; }
		}
		public Vector3 ComputedVelocity
		{
			get { return m_ComputedVelocity; }
		}
		public Vector3 WantedVelocity
		{
			set { m_WantedVelocity = value; }
		}
		public Vector3 TargetPosition
		{
			set { m_TargetPos = value; }
		}
		public int MaxFrameCount
		{
			set { m_MaxFrameCount = value; }
		}
		public bool Predict
		{
			set { m_Predict = value; }
		}
		public bool DrawGizmo
		{
			set { m_DrawGizmo = value; }
		}
		public int DefinedFrame
		{
			set { m_DefinedFrame = value; }
		}
		public float DefinedTime
		{
			set { m_DefinedTime = value; }
		}
		public float StartDefinedTime
		{
			set { m_StartDefinedTime = value; }
		}
		public EDefaultEndCondition DefaultEndCondition
		{
			set { m_DefaultCondition = value; }
		}
		public ConditionCheck ConditionToCheck
		{
			set { m_ConditionCheck = value; }
		}



		// Default ConditionCheck
		public bool YUnderZero(Vector3 position, Vector3 velocity, float timeElapsed)
		{
			if(position.y <= 0)
			{
				return true;
			}
			return false;
		}
		public bool YUnderOriginY(Vector3 position, Vector3 velocity, float timeElapsed)
		{
			if(position.y < m_InitialPosition.y)
			{
				return true;
			}
			return false;
		}
		public bool DefinedFrameExceeded(Vector3 position, Vector3 velocity, float timeElapsed)
		{
			if(Mathf.RoundToInt((timeElapsed/Time.fixedDeltaTime)) >= m_DefinedFrame)
			{
				return true;
			}
			return false;
		}
		public bool DefinedTimedElapsed(Vector3 position, Vector3 velocity, float timeElapsed)
		{
			if(timeElapsed >= m_DefinedTime)
			{
				return true;
			}
			return false;
		}
		public bool XAfterTargetPosX(Vector3 position, Vector3 velocity, float timeElapsed)
		{
			float value1;
			float value2;
			if(m_InitialPosition.x < m_TargetPos.x)
			{
				value1 = position.x;
				value2 = m_TargetPos.x;
			}
			else
			{
				value1 = m_TargetPos.x;
				value2 = position.x;
			}
			if(value1 >= value2)
			{
				return true;
			}
			return false;
		}
		public bool ZAfterTargetPosZ(Vector3 position, Vector3 velocity, float timeElapsed)
		{
			float value1;
			float value2;
			if(m_InitialPosition.z < m_TargetPos.z)
			{
				value1 = position.z;
				value2 = m_TargetPos.z;
			}
			else
			{
				value1 = m_TargetPos.z;
				value2 = position.z;
			}
			if(value1 >= value2)
			{
				return true;
			}
			return false;
		}

		// Override
		protected override void Awake()
		{
			switch (m_DefaultCondition) 
			{
			case EDefaultEndCondition.DefinedFrame:
				m_TrajectoryPos = new Vector3[m_DefinedFrame];
				break;
			
			case EDefaultEndCondition.DefinedTime:
				int frameCount = Mathf.RoundToInt((m_DefinedTime / Time.fixedDeltaTime));
				m_TrajectoryPos = new Vector3[frameCount+1];
				break;

			case EDefaultEndCondition.FromTimeToTime:
				int frameCount2 = Mathf.RoundToInt((m_DefinedTime / Time.fixedDeltaTime));
				m_TrajectoryPos = new Vector3[frameCount2+1];
				break;

			case EDefaultEndCondition.Custom:
			case EDefaultEndCondition.YUnderZero:
			case EDefaultEndCondition.YUnderOriginY:
			case EDefaultEndCondition.XAfterTargetPosX:
			case EDefaultEndCondition.ZAfterTargetPosZ:
				m_TrajectoryPos = new Vector3[m_MaxFrameCount];
				break;
			}
		}
		protected override void FixedUpdate() 
		{
			if(m_Predict)
			{
				switch (m_DefaultCondition) 
				{
				case EDefaultEndCondition.DefinedFrame:
					PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(this.DefinedFrameExceeded));
					break;
				case EDefaultEndCondition.DefinedTime:
					PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(this.DefinedTimedElapsed));
					break;
				case EDefaultEndCondition.FromTimeToTime:
					PredictPhysic(transform.position, m_WantedVelocity, m_StartDefinedTime, new ConditionCheck(this.DefinedTimedElapsed));
					break;
				case EDefaultEndCondition.Custom:
					if(m_ConditionCheck != null)
					{
						PredictPhysic(transform.position, m_WantedVelocity, m_ConditionCheck);
					}
					break;
				case EDefaultEndCondition.XAfterTargetPosX:
					PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(this.XAfterTargetPosX));
					break;
				case EDefaultEndCondition.YUnderOriginY:
					PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(this.YUnderOriginY));
					break;
				case EDefaultEndCondition.YUnderZero:
					PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(this.YUnderZero));
					break;
				case EDefaultEndCondition.ZAfterTargetPosZ:
					PredictPhysic(transform.position, m_WantedVelocity, new ConditionCheck(this.ZAfterTargetPosZ));
					break;
				}
			}
		}
		void OnDrawGizmos()
		{
			if(m_DrawGizmo && m_TrajectoryPos != null)
			{
				Gizmos.color = m_Color;
				for(int i = 0; i < m_TrajectoryPos.Length-1; ++i)
				{
					Gizmos.DrawLine(m_TrajectoryPos[i],m_TrajectoryPos[i+1]);
				}
				Gizmos.color = Color.white;
			}
		}

		// Private methods
		private Vector3 PredictPhysicForVelocityPrediction(Vector3 position, Vector3 velocity, ConditionCheck ConditionCheck)
		{
			m_InitialPosition = position;
			Vector3 gravity = UnityEngine.Physics.gravity;
			float t = Time.deltaTime;
			float tSquared = t*t;
			int i = 0;
			
			while(!ConditionCheck(position,velocity,i*Time.fixedDeltaTime) && i < m_TrajectoryPos.Length ) 
			{
				Vector3 a = velocity * t;
				Vector3 b = gravity * tSquared;
				b *= 0.5f;
				a += b;
				
				position += a;
				velocity += gravity * t;
				m_TrajectoryPos[i] = position;
				++i;
			}
			while(i < m_TrajectoryPos.Length)
			{
				m_TrajectoryPos[i] = position;
				++i;
			}
			return position;
		}

		// Public methods

		// PredictPhysic With border == FrameCount
		public void PredictPhysic(Vector3 position, Vector3 velocity, int frameCount)
		{
			Vector3 gravity = UnityEngine.Physics.gravity;
			float t = Time.deltaTime;
			float tSquared = t*t;
			int i = 0;
			int maxFrameCount = m_TrajectoryPos.Length;
			
			while( i < frameCount && i < maxFrameCount) 
			{
				Vector3 a = velocity * t;
				Vector3 b = gravity * tSquared;
				b *= 0.5f;
				a += b;
				
				position += a;
				velocity += gravity * t;
				m_TrajectoryPos[i] = position;
				++i;
			}
			while(i < maxFrameCount)
			{
				m_TrajectoryPos[i] = position;
				++i;
			}
		}

		// PredictPhysic With border == CustomMethod
		public void PredictPhysic(Vector3 position, Vector3 velocity, ConditionCheck conditionCheck)
		{
			m_InitialPosition = position;
			Vector3 gravity = UnityEngine.Physics.gravity; 
			float t = Time.deltaTime;
			float tSquared = t*t;
			int i = 0;
			int maxFrameCount = m_TrajectoryPos.Length;

			while( !conditionCheck(position, velocity, i*Time.fixedDeltaTime) && i < maxFrameCount ) 
			{
				Vector3 a = velocity * t;
				Vector3 b = gravity * tSquared;
				b *= 0.5f;
				a += b;

				position += a;
				velocity += gravity * t;
				m_TrajectoryPos[i] = position;
				++i;
			}
			while(i < maxFrameCount)
			{
				m_TrajectoryPos[i] = position;
				++i;
			}
		}

		// PredictPhysic with delay
		public void PredictPhysic(Vector3 position, Vector3 velocity, float delay, ConditionCheck conditionCheck)
		{
			m_InitialPosition = position;
			int Frame = Mathf.RoundToInt(delay/Time.fixedDeltaTime);
			Vector3 gravity = UnityEngine.Physics.gravity;
			float t = Time.deltaTime;
			float tSquared = t*t;
			int i = 0;
			int maxFrameCount = m_TrajectoryPos.Length;

			// Predict the target position during the laps of time
			for(i = 0; i < Frame; ++i)
			{
				Vector3 a = velocity * t;
				Vector3 b = gravity * tSquared;
				b *= 0.5f;
				a += b;

				position += a;
				velocity += gravity * t;
			}
			// Then the trajectory
			i = 0;
			while( !conditionCheck(position, velocity, i*Time.fixedDeltaTime) && i < maxFrameCount ) 
			{
				Vector3 a = velocity * t;
				Vector3 b = gravity * tSquared;
				b *= 0.5f;
				a += b;
				
				position += a;
				velocity += gravity * t;
				m_TrajectoryPos[i] = position;
				++i;
			}
			while(i < maxFrameCount)
			{
				m_TrajectoryPos[i] = position;
				++i;
			}
		}

		// PredictPhysic With delay
		public void PredictPhysic(Vector3 position, Vector3 velocity, float timeInSeconds)
		{
			int Frame = Mathf.RoundToInt(timeInSeconds/Time.fixedDeltaTime);
			Vector3 gravity = UnityEngine.Physics.gravity;
			float t = Time.deltaTime;
			float tSquared = t*t;
			int i = 0;
			int maxFrameCount = m_TrajectoryPos.Length;
			
			// Then the trajectory
			i = 0;
			while( i < Frame && i < maxFrameCount ) 
			{
				Vector3 a = velocity * t;
				Vector3 b = gravity * tSquared;
				b *= 0.5f;
				a += b;
				
				position += a;
				velocity += gravity * t;
				m_TrajectoryPos[i] = position;
				++i;
			}
			while(i < maxFrameCount)
			{
				m_TrajectoryPos[i] = position;
				++i;
			}
		}

		// Prediction - Variation of the algorithm of Trajectory Solver 
		public void PredictVelocityNeeded(Vector3 originPos, Vector3 direction) 
		{
			Vector3 predictedWantedVelocity;
			Vector3 predictedPos;
			Vector3 predictedDis;
			float predictedTolerance;

			int i = 0;

			float startForceMagnitude = (m_TargetPos - originPos).magnitude;
			float minForceMagnitude = startForceMagnitude / 2f;
			float maxForceMagnitude = startForceMagnitude * 3;

			// 3x because at this magnitude your ball can go faster than the sound
			float magnitude = Random.Range(minForceMagnitude, maxForceMagnitude);

			// Intial guess for your algorithme
			float lowMagnitude = magnitude;
			predictedWantedVelocity = direction * magnitude;

			// Predict ball Trajectory with the current velocity
			predictedPos = this.PredictPhysicForVelocityPrediction(originPos, predictedWantedVelocity, m_ConditionCheck);  

			// Check if the predictedVelocity will achieve the target
			predictedDis = m_TargetPos - predictedPos; 
			predictedTolerance = predictedDis.magnitude;

			// Compare the the xDirection of the 2 vectors to see if you need to ajust the magnitude
			// Positive == The target is farest than your 1sdt estimation
			// Negativ == The target is closest than your 1st estimation
			Vector3 vectorT1 = predictedPos - originPos;
			Vector3 vectorT2 = m_TargetPos - originPos;
			float variation = vectorT1.magnitude - vectorT2.magnitude;

			// While not in tolerance or during max count of try
			// Binary tree selection to find your new magnitude
			while (	i < m_Tries && i < c_MaxTries && predictedDis.magnitude > m_Tolerance) 
			{
				// The target is closest than your last estimation
				if( variation > 0f ) 
				{
					// Constructing the low end of our new bracket
					maxForceMagnitude = magnitude;
					magnitude = minForceMagnitude + (maxForceMagnitude - minForceMagnitude) / 2f;

				} 
				else
				{
					// constructing the high end of our new bracket
					minForceMagnitude = magnitude;
					magnitude = minForceMagnitude + (maxForceMagnitude - minForceMagnitude) / 2f;
				}

				// Use the new magnitude to do the next prediction
				predictedWantedVelocity = direction * magnitude;

				// Predict ball Trajectory with the current velocity
				predictedPos = this.PredictPhysicForVelocityPrediction(originPos, predictedWantedVelocity, m_ConditionCheck);  

				// Check if the predictedVelocity will achieve the target
				predictedDis = m_TargetPos - predictedPos; 

				// If the new stimation is more closest than the last one, memorise this new magnitude
				if(predictedDis.magnitude < predictedTolerance)
				{
					lowMagnitude = magnitude;
				}

				// Call this one to test next new magnitude with the algo
				vectorT1 = predictedPos - originPos;
				vectorT2 = m_TargetPos - originPos;
				variation = vectorT1.magnitude - vectorT2.magnitude;

				predictedTolerance = predictedDis.magnitude;

				++i; // Iterate 
			}

			m_ComputedVelocity = direction * lowMagnitude;
			m_WantedVelocity = m_ComputedVelocity;
		}
		public void PredictVelocityAndSlopeNeeded(Vector3 originPos) 
		{
			Vector3 predictedWantedVelocity;
			Vector3 predictedPos;
			Vector3 predictedDis;
			Vector3 predictedDirection;
			float predictedTolerance;
			
			int i = 0;
			
			float startForceMagnitude = (m_TargetPos - originPos).magnitude;
			float minForceMagnitude = startForceMagnitude / 2f;
			float maxForceMagnitude = startForceMagnitude * 3;
			
			// 3x because at this magnitude your ball can go faster than the sound
			float magnitude = Random.Range(minForceMagnitude, maxForceMagnitude);
			float lowMagnitude = magnitude;
			predictedDirection = (m_TargetPos - originPos).normalized; // Intial guess for your algorithme
			predictedWantedVelocity = predictedDirection * magnitude;

			// Predict ball Trajectory with the current velocity
			predictedPos = this.PredictPhysicForVelocityPrediction(originPos, predictedWantedVelocity, m_ConditionCheck);  

			// Check if the predictedVelocity will achieve the target
			predictedDis = m_TargetPos - predictedPos; 
			predictedTolerance = predictedDis.magnitude;

			// Compare the the xDirection of the 2 vectors to see if you need to ajust the magnitude
			// Positive == The target is farest than your 1sdt estimation
			// Negativ == The target is closest than your 1st estimation
			Vector3 vectorT1 = predictedPos - originPos;
			Vector3 vectorT2 = m_TargetPos - originPos;

			float variation = vectorT1.magnitude - vectorT2.magnitude;

			// While not in tolerance or during max count of try
			// Binary tree selection to find your new magnitude
			while (	i < m_Tries && i < c_MaxTries && predictedDis.magnitude > m_Tolerance) 
			{
				// Case when the estimated velocity needs an adjustment in Y
				// too much up (y => epsilon) or too much low (y <= epsilon)
				if(predictedDis.y > 0.3f || predictedDis.y < -0.3f) 
				{
					predictedDirection.y += predictedDis.y * 0.1f;
				}
				
				// The target is closest than your 1sdt estimation
				if( variation > 0f ) 
				{
					// Constructing the low end of our new bracket
					maxForceMagnitude = magnitude;
					magnitude = minForceMagnitude + (maxForceMagnitude - minForceMagnitude) / 2f;
				} 
				else
				{
					// constructing the high end of our new bracket
					minForceMagnitude = magnitude;
					magnitude = minForceMagnitude + (maxForceMagnitude - minForceMagnitude) / 2f;
				}
				
				// Use the new magnitude to do the next prediction
				predictedWantedVelocity = predictedDirection * magnitude;
				
				// Predict ball Trajectory with the current velocity
				predictedPos = this.PredictPhysicForVelocityPrediction(originPos, predictedWantedVelocity, m_ConditionCheck);  

				// Check if the predictedVelocity will achieve the target
				predictedDis = m_TargetPos - predictedPos; 
				
				// If the new stimation is more closest than the last one, memorise this new magnitude
				if(predictedDis.magnitude < predictedTolerance)
				{
					lowMagnitude = magnitude;
				}
				
				// Call this one to test next new magnitude with the algo
				vectorT1 = predictedPos - originPos;
				vectorT2 = m_TargetPos - originPos;
				variation = vectorT1.magnitude - vectorT2.magnitude;
				
				predictedTolerance = predictedDis.magnitude;

				++i; // Iterate 
			}

			m_ComputedVelocity = predictedDirection * lowMagnitude;
			m_WantedVelocity = m_ComputedVelocity;
		}
	}
}
