/*
 * Base for steers that react to several vehicles. It sums CalculateNeighborContribution over the
 * neighbour list, averages the sum and scales the result by the vehicle's MaxSpeed. The list is
 * the serialized override when one is assigned, otherwise the vehicle's own neighbours. While the
 * steer is active and the vehicle's DrawForce is on, it draws a debug line for each neighbour and
 * one for the total.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.Steering
{
    public class SteerGroup : Steer {
		
		#region Members
		[SerializeField]
		private Color m_InfluenceColor = Color.green;
		[SerializeField]
		protected List<Vehicle> m_OverrideNeighbors;
		#endregion
        
		#region Steer implementation and overrides
		protected override Vector3 CalculateForce () {
            
			Vector3 TotalForce = Vector3.zero; 
			if (Neighbors.Count > 0)
			{
				for (int i = 0; i < Neighbors.Count; i++)
                {
                    Vehicle other = Neighbors[i];
					Vector3 force = CalculateNeighborContribution(other);
	                
					if (Active && Vehicle.DrawForce)	{
						// Gray marks a neighbour that contributed nothing; black marks one that
						// contributed a force.
						if (force == Vector3.zero)
							Debug.DrawLine(Vehicle.Position, other.Position, Color.gray);
						else
							Debug.DrawLine(Vehicle.Position, other.Position, Color.black);
					}
					TotalForce += force;
				}
                
                // Example: four neighbours contributing (2,0,0) in total give (0.5,0,0) before
                // scaling; with no neighbours the division is skipped and the total stays zero.
                TotalForce /= (float)Neighbors.Count;
			}
            TotalForce *= Vehicle.MaxSpeed;

			if (Active && Vehicle.DrawForce)	Debug.DrawLine(Vehicle.Position, Vehicle.Position + TotalForce, m_InfluenceColor);
			return TotalForce;
		}
		
		public override void DrawGUI () {
			string name = GetType().ToString();
			// Keeps only the last segment of the full type name, so
			// JalbeVio.Steering.SteerForSeparation becomes SteerForSeparation.
			if (name.Contains("."))
			{
				string[] splitted = name.Split(new char[]{'.'});
				name = splitted[splitted.Length - 1];
			}
			GUI.color = m_InfluenceColor; 
			Vector3 pos = Camera.main.WorldToScreenPoint(Vehicle.Position);
			GUI.Label(new Rect(pos.x, Screen.height - pos.y, 250, 30), name);
			GUI.color = Color.white;
		}

        public override void DrawGizmos()
        {
        }
		#endregion

		#region Virtual methods
		protected virtual Vector3 CalculateNeighborContribution(Vehicle other)
        { 
            return Vector3.zero;
        }
		#endregion
		
		#region Properties
		public List<Vehicle> Neighbors
		{
			// An override list that is assigned but empty still takes precedence and yields zero
			// force.
			get { return m_OverrideNeighbors == null ? Vehicle.Neighbors : m_OverrideNeighbors; }
			set { m_OverrideNeighbors = value; }
		}
		#endregion
	}
}
