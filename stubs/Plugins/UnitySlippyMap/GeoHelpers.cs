// Stand-in for the UnitySlippyMap plug-in's geographic helpers (UnitySlippyMap.GeoHelpers): the spherical Mercator projection (EPSG:900913).
using System;

namespace UnitySlippyMap
{
	public static class GeoHelpers
	{
		private const double c_EarthRadius = 6378137d;
		private const double c_OriginShift = Math.PI * c_EarthRadius;

		/// <summary>
		/// Projects a place to spherical Mercator metres: returns { x (east), y (north) }.
		/// </summary>
		public static double[] WGS84ToMeters(double lon, double lat)
		{
			double x = lon * c_OriginShift / 180d;
			double y = Math.Log(Math.Tan((90d + lat) * Math.PI / 360d)) / (Math.PI / 180d);
			y = y * c_OriginShift / 180d;
			return new double[] { x, y };
		}

		internal static double[] MetersToWGS84(double x, double y)
		{
			double lon = x / c_OriginShift * 180d;
			double lat = y / c_OriginShift * 180d;
			lat = 180d / Math.PI * (2d * Math.Atan(Math.Exp(lat * Math.PI / 180d)) - Math.PI / 2d);
			return new double[] { lon, lat };
		}

		/// <summary>
		/// Metres in one map unit at a zoom: the Earth's circumference over 256 units a tile times 2^zoom tiles.
		/// </summary>
		internal static double MetersPerUnit(float zoom)
		{
			return 2d * c_OriginShift / (256d * Math.Pow(2d, zoom));
		}
	}
}
