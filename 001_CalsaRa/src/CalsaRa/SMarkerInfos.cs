/*
 * Value type holding a marker's city id, name, coordinates and zoom. The constructor takes
 * latitude before longitude but stores the GPS array longitude first, as EGPS indexes it. Since
 * the array is a reference, copies of the struct share it.
 */
namespace CalsaRa
{
	public struct SMarkerInfos
	{
		public enum EGPS : byte
		{
			Longitude = 0,
			Latitude = 1
		}

		private string	m_CityId;
		private string	m_CityName;
		private double[]	m_GPS;
		private readonly byte	m_Zoom;

		public SMarkerInfos(string cityId, string cityName, double latitude, double longitude, byte zoom)
		{
			m_CityId	= cityId;
			m_CityName	= cityName;
			m_GPS		= new double[] { longitude, latitude };
			m_Zoom		= zoom;
		}

		public string CityId
		{
			get { return m_CityId; }
			set { m_CityId = value;}
		}
		public string CityName
		{
			get { return m_CityName; }
			set { m_CityName = value;}
		}

		public double[] GPS
		{
			get { return m_GPS; }
			set { m_GPS = value;}
		}
		public byte Zoom
		{
			get { return m_Zoom; }
		}
	}
}
