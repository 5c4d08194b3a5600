using System.Collections.Generic;
using JalbeVio.Physics;
using JalbeVio.SimpleMoves;
using JalbeVio.Spline;
using JalbeVio.Steering;
using UnityEngine;
using Xunit;

namespace Tests.Framework
{
	public class SteeringTests
	{
		private static T Agent<T>(Vector3 position) where T : Steer
		{
			GameObject go = new GameObject("Agent");
			go.transform.position = position;
			return go.AddComponent<T>();
		}

		[Fact]
		public void ArrivalReachesItsTargetAndFleeMovesAway()
		{
			TestHost.Fresh();
			SteerForArrival arrival = Agent<SteerForArrival>(Vector3.zero);
			arrival.Target = new Vector3(6f, 0f, 8f);
			arrival.StartBrakeDistance = 2f;
			bool arrived = false;
			arrival.SuccessEvent = () => arrived = true;
			SteerForFlee flee = Agent<SteerForFlee>(new Vector3(1f, 0f, 0f));
			flee.Menace = Vector3.zero;
			flee.SafeDistance = 3f;

			PlayerLoop.RunFrames(1200);

			Assert.True(arrived);
			Assert.InRange(Vector3.Distance(arrival.Vehicle.Position, arrival.Target), 0f, 0.2f);
			Assert.True(flee.Vehicle.Position.x > 3f);
		}

		[Fact]
		public void SeparationSpreadsNeighboursAndCohesionGathersThem()
		{
			TestHost.Fresh();
			SteerForSeparation close = Agent<SteerForSeparation>(new Vector3(10f, 0f, 0f));
			Agent<SteerForSeparation>(new Vector3(10.5f, 0f, 0f));
			SteerForCohesion far = Agent<SteerForCohesion>(new Vector3(20f, 0f, 0f));
			SteerForCohesion other = Agent<SteerForCohesion>(new Vector3(24f, 0f, 0f));

			PlayerLoop.RunFrames(120);

			Assert.True(close.Vehicle.Position.x < 9.9f);
			Assert.True(far.Vehicle.Position.x > 20.5f && other.Vehicle.Position.x < 23.5f);
		}

		[Fact]
		public void ContainmentKeepsTheVehicleInsideItsBounds()
		{
			TestHost.Fresh();
			SteerForArrival runaway = Agent<SteerForArrival>(Vector3.zero);
			runaway.Target = new Vector3(50f, 0f, 0f);
			SteerForContainment box = runaway.gameObject.AddComponent<SteerForContainment>();
			box.MinBounds = new Vector2(-5f, -5f);
			box.MaxBounds = new Vector2(5f, 5f);

			PlayerLoop.RunFrames(900);

			Assert.InRange(runaway.Vehicle.Position.x, 3f, 5f);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void MoveAlongSplineGoesFromItsStartToItsEnd(bool looped)
		{
			TestHost.Fresh();
			List<Vector3> points = new List<Vector3> { new Vector3(0f, 0f, 0f), new Vector3(4f, 0f, 0f), new Vector3(4f, 0f, 4f), new Vector3(0f, 0f, 4f) };
			BSpline spline = BSpline.CreateBSpline(new GameObject("Curve"), points, 10, null, true, looped, !looped);
			Transform item = new GameObject("Item").transform;
			item.position = spline.GetStartingPoint();
			float length = 0f;
			List<Vector3> path = new List<Vector3>();
			for (int i = 0; i < 2000 && length < spline.GetCurveLength(); i++)
			{
				length = spline.MoveAlongSpline(item, Vector3.zero, length, 0.5f, 0.1f);
				path.Add(item.position);
			}

			Assert.InRange(Vector3.Distance(looped ? (points[3] + points[0]) / 2f : points[0], spline.GetStartingPoint()), 0f, 0.01f);
			Assert.InRange(Vector3.Distance(item.position, looped ? spline.GetStartingPoint() : points[3]), 0f, 0.3f);
			Assert.Contains(path, p => Vector3.Distance(p, new Vector3(3.5f, 0f, 2f)) < 0.6f);
		}

		[Fact]
		public void MoveAlongSplineStopsAtItsEndTurnedAsItsPoints()
		{
			TestHost.Fresh();
			List<Vector3> points = new List<Vector3> { new Vector3(0f, 0f, 0f), new Vector3(4f, 0f, 0f), new Vector3(4f, 0f, 4f), new Vector3(0f, 0f, 4f) };
			List<Vector3> turns = new List<Vector3> { new Vector3(0f, 90f, 0f), new Vector3(0f, 90f, 0f), new Vector3(0f, 90f, 0f), new Vector3(0f, 90f, 0f) };
			BSpline spline = BSpline.CreateBSpline(new GameObject("Curve"), points, 10, turns, false, false, true);
			Transform item = new GameObject("Item").transform;
			item.position = spline.GetStartingPoint();
			float length = 0f;
			for (int i = 0; i < 300; i++)
				length = spline.MoveAlongSpline(item, Vector3.zero, length, 0.5f, 1f);

			Assert.InRange(Vector3.Distance(item.position, points[3]), 0f, 0.3f);
			Assert.Equal(90f, item.eulerAngles.y, 1);
		}

		[Fact]
		public void PredictVelocityNeededLandsOnARaisedTarget()
		{
			TestHost.Fresh();
			PhysicPredictionComponent cannon = new GameObject("Cannon").AddComponent<PhysicPredictionComponent>();
			cannon.ConditionToCheck = cannon.YUnderOriginY;
			cannon.TargetPosition = new Vector3(20f, 3f, 0f);
			cannon.PredictVelocityNeeded(new Vector3(0f, 3f, 0f), new Vector3(1f, 1f, 0f).normalized);

			cannon.PredictPhysic(new Vector3(0f, 3f, 0f), cannon.ComputedVelocity, cannon.YUnderOriginY);
			Assert.Contains(cannon.TrajectoryPos, p => Vector3.Distance(p, new Vector3(20f, 3f, 0f)) < 0.5f);
		}

		[Fact]
		public void TrajectoryFromTimeToTimeRunsItsDefinedTimeFromItsStartTime()
		{
			TestHost.Fresh();
			GameObject go = new GameObject("Cannon");
			go.SetActive(false);
			PhysicPredictionComponent cannon = go.AddComponent<PhysicPredictionComponent>();
			cannon.DefaultEndCondition = PhysicPredictionComponent.EDefaultEndCondition.FromTimeToTime;
			cannon.WantedVelocity = new Vector3(10f, 0f, 0f);
			cannon.Predict = true;
			go.SetActive(true);   // Awake: from 20 s to 10 s later, as the inspector's defaults set it
			PlayerLoop.RunFrames(2);

			Assert.Equal(200f, cannon.TrajectoryPos[0].x, 0);
			Assert.Equal(300f, cannon.TrajectoryPos[cannon.TrajectoryPos.Length - 1].x, 0);
		}

		[Fact]
		public void SimpleMovesRotateTranslateInterpolateAndDestroy()
		{
			TestHost.Fresh();
			GameObject go = new GameObject("Mover");
			SimpleRotation rotation = go.AddComponent<SimpleRotation>();
			rotation.SpeedMin = rotation.SpeedMax = new Vector3(0f, 90f, 0f);
			GameObject slider = new GameObject("Slider");
			SimpleTranslation translation = slider.AddComponent<SimpleTranslation>();
			translation.SpeedMin = translation.SpeedMax = new Vector3(2f, 0f, 0f);
			GameObject pendulum = new GameObject("Pendulum");
			InterpolationTranslation ping = pendulum.AddComponent<InterpolationTranslation>();
			ping.TranslationB = new Vector3(0f, 10f, 0f);
			ping.InterpolationTime = 1f;
			GameObject doomed = new GameObject("Doomed");
			doomed.AddComponent<TimedAutoDestructor>().RemainingTime = 0.5f;

			PlayerLoop.RunFrames(29);
			Assert.True(doomed != null);
			PlayerLoop.RunFrames(31);

			Assert.Equal(90f, go.transform.eulerAngles.y, 1);
			Assert.Equal(2f, slider.transform.position.x, 2);
			Assert.Equal(10f, pendulum.transform.position.y, 1);
			Assert.True(doomed == null);
			PlayerLoop.RunFrames(30);
			Assert.Equal(5f, pendulum.transform.position.y, 1);
		}
	}
}
