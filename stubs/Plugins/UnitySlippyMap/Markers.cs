// Stand-in for the UnitySlippyMap plug-in's markers (UnitySlippyMap.Marker, LocationMarker): a component at WGS84 coordinates, placed by its map.
using UnityEngine;

namespace UnitySlippyMap
{
	/// <summary>
	/// A marker at a place, { longitude, latitude } in degrees; its map keeps it at the matching position (see Map).
	/// </summary>
	public class Marker : MonoBehaviour
	{
		internal Map m_Map;
		private double[] m_CoordinatesWGS84 = new double[] { 0d, 0d };
		private double[] m_CoordinatesMeters = new double[] { 0d, 0d };

		public double[] CoordinatesWGS84
		{
			get { return m_CoordinatesWGS84; }
			set
			{
				m_CoordinatesWGS84 = new double[] { value[0], value[1] };
				m_CoordinatesMeters = GeoHelpers.WGS84ToMeters(value[0], value[1]);
				Place();
			}
		}

		internal void Place()
		{
			if(m_Map != null)
				transform.localPosition = m_Map.LocalPosition(m_CoordinatesMeters);
		}
	}

	/// <summary>
	/// The marker of the device's location.
	/// </summary>
	public class LocationMarker : Marker
	{
	}
}
