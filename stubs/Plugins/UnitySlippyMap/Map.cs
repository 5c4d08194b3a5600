// Stand-in for the UnitySlippyMap plug-in's map (UnitySlippyMap.Map, its layers and OSMTileLayer): keeps markers and layers and places markers from their WGS84 coordinates; fetches no tiles.
using System.Collections.Generic;
using UnityEngine;
using UnitySlippyMap.GUI;
using UnitySlippyMap.Input;

namespace UnitySlippyMap
{
	/// <summary>
	/// A slippy map: the one per scene, made when first asked for.
	/// Placement: coordinates go through the spherical Mercator projection (GeoHelpers.WGS84ToMeters); a tile is 256
	/// units wide at every zoom, so one unit is GeoHelpers.MetersPerUnit(CurrentZoom) metres (one tile pixel). The map lies
	/// on its XZ plane (x east, z north) with CenterWGS84 at its origin; markers are its children placed there.
	/// Each frame, the GUI delegate runs in OnGUI and tells the input delegate (run in Update, when inputs are enabled)
	/// whether the GUI took the input.
	/// </summary>
	public class Map : MonoBehaviour
	{
		private static Map s_Instance;

		private readonly List<Marker> m_Markers = new List<Marker>();
		private readonly List<Layer> m_Layers = new List<Layer>();
		private double[] m_CenterWGS84 = new double[] { 0d, 0d };
		private double[] m_CenterMeters = new double[] { 0d, 0d };
		private float m_CurrentZoom = 15f;
		private float m_MinZoom = 3f;
		private float m_MaxZoom = 19f;
		private bool m_WasInputInterceptedByGUI;

		public static Map Instance
		{
			get
			{
				if(s_Instance == null)
					s_Instance = new GameObject("[Map]").AddComponent<Map>();
				return s_Instance;
			}
		}

		protected void Awake()
		{
			if(s_Instance == null)
				s_Instance = this;
		}

		protected void OnDestroy()
		{
			if(s_Instance == this)
				s_Instance = null;
		}

		public Camera CurrentCamera { get; set; }

		public GUIDelegate GUIDelegate { get; set; }

		public InputDelegate InputDelegate { get; set; }

		public bool InputsEnabled { get; set; }

		/// <summary> Whether the plug-in's own zoom buttons would be shown; none are drawn here. </summary>
		public bool ShowGUIControls { get; set; }

		/// <summary> Whether the map would follow the device's location; the setting is kept, nothing follows it here. </summary>
		public bool UseLocation { get; set; }

		public float MinZoom
		{
			get { return m_MinZoom; }
			set { m_MinZoom = value; }
		}

		public float MaxZoom
		{
			get { return m_MaxZoom; }
			set { m_MaxZoom = value; }
		}

		public float CurrentZoom
		{
			get { return m_CurrentZoom; }
			set
			{
				m_CurrentZoom = Mathf.Clamp(value, m_MinZoom, m_MaxZoom);
				PlaceMarkers();
			}
		}

		/// <summary>
		/// The centre of the map, { longitude, latitude } in degrees.
		/// </summary>
		public double[] CenterWGS84
		{
			get { return new double[] { m_CenterWGS84[0], m_CenterWGS84[1] }; }
			set
			{
				m_CenterWGS84 = new double[] { value[0], value[1] };
				m_CenterMeters = GeoHelpers.WGS84ToMeters(value[0], value[1]);
				PlaceMarkers();
			}
		}

		/// <summary>
		/// Adds a T marker to go, names go, makes it a child of the map and places it at its coordinates ({ longitude, latitude }).
		/// </summary>
		public T CreateMarker<T>(string name, double[] coordinatesWGS84, GameObject go) where T : Marker
		{
			go.name = name;
			go.transform.parent = transform;
			T marker = go.AddComponent<T>();
			marker.m_Map = this;
			marker.CoordinatesWGS84 = coordinatesWGS84;
			m_Markers.Add(marker);
			return marker;
		}

		public T CreateLayer<T>(string name) where T : Layer
		{
			GameObject go = new GameObject(name);
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			T layer = go.AddComponent<T>();
			layer.m_Map = this;
			m_Layers.Add(layer);
			return layer;
		}

		/// <summary>
		/// Zooms in (or out when negative) at zoomSpeed levels a second, for this frame.
		/// </summary>
		public void Zoom(float zoomSpeed)
		{
			CurrentZoom = m_CurrentZoom + zoomSpeed * Time.deltaTime;
		}

		/// <summary>
		/// Destroys the markers and layers; the map and its settings stay.
		/// </summary>
		public void Release()
		{
			foreach(Marker marker in m_Markers)
			{
				if(marker != null)
					Object.Destroy(marker.gameObject);
			}
			foreach(Layer layer in m_Layers)
			{
				if(layer != null)
					Object.Destroy(layer.gameObject);
			}
			m_Markers.Clear();
			m_Layers.Clear();
		}

		protected void Update()
		{
			if(InputsEnabled && InputDelegate != null)
				InputDelegate(this, m_WasInputInterceptedByGUI);
			m_WasInputInterceptedByGUI = false;
		}

		protected void OnGUI()
		{
			if(GUIDelegate != null && GUIDelegate(this))
				m_WasInputInterceptedByGUI = true;
		}

		/// <summary>
		/// Moves the centre by a displacement in map units (as a drag on the screen would, one unit a pixel).
		/// </summary>
		internal void Pan(float unitsX, float unitsY)
		{
			double metersPerUnit = GeoHelpers.MetersPerUnit(m_CurrentZoom);
			double[] meters = new double[] { m_CenterMeters[0] + unitsX * metersPerUnit, m_CenterMeters[1] + unitsY * metersPerUnit };
			CenterWGS84 = GeoHelpers.MetersToWGS84(meters[0], meters[1]);
		}

		internal Vector3 LocalPosition(double[] meters)
		{
			double metersPerUnit = GeoHelpers.MetersPerUnit(m_CurrentZoom);
			return new Vector3((float)((meters[0] - m_CenterMeters[0]) / metersPerUnit), 0f, (float)((meters[1] - m_CenterMeters[1]) / metersPerUnit));
		}

		private void PlaceMarkers()
		{
			m_Markers.RemoveAll(marker => marker == null);
			foreach(Marker marker in m_Markers)
			{
				marker.Place();
			}
		}
	}

	/// <summary>
	/// A layer of the map, a child GameObject of it.
	/// </summary>
	public abstract class Layer : MonoBehaviour
	{
		internal Map m_Map;
	}

	/// <summary>
	/// The OpenStreetMap tile layer: keeps its tile server; no tile is fetched (that would only be drawn).
	/// </summary>
	public class OSMTileLayer : Layer
	{
		public string BaseURL { get; set; }
	}
}
