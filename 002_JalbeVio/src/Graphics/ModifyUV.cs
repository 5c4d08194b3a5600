/*
 * Remaps a mesh's UVs (first or second channel) into one sprite's rectangle inside a texture
 * atlas. The rectangle is a static SpriteData field, found by reflection on a type whose name
 * comes from the sheet name, which is either the override or the renderer's main texture name.
 * Initialize resolves the sprite and sheet names, takes the mesh (cloning it in edit mode), looks
 * up the atlas type through the shared s_AtlasTable cache and applies the rectangle. ApplyUVs
 * first divides out the rectangle and flips it baked in last time, so the mapping can be changed
 * repeatedly. OnDisable maps back to the full range and OnEnable reapplies the sprite; a vertex
 * colour buffer with per-corner accessors is also kept.
 */
using UnityEngine;
using System.Collections;
using System;

namespace JalbeVio.Graphics
{
	[AddComponentMenu( "FenmetraTools/Graphics/ModifyUV" )]
	public class ModifyUV : XKBehaviour 
	{
		//---------------------------------------------------------------------------
		#region Serialized Variables

		[SerializeField] private string	m_OverridenName			= "";
		/// <summary>
		/// The sprite name is cut at the first occurrence of this text, e.g. "Coin_01" with "_"
		/// becomes "Coin"; empty means no cut.
		/// </summary>
		[SerializeField] private string	m_CleanNameFrom			= "";
		[SerializeField] private string	m_OverridenSheetName		= "";
		/// <summary>
		/// Same cut as m_CleanNameFrom, applied to the sheet name.
		/// </summary>
		[SerializeField] private string	m_CleanSheetNameFrom		= "";
		[SerializeField] private bool		m_ReverseX					= false;
		[SerializeField] private bool		m_ReverseY					= false;
		/// <summary>
		/// When true, the second UV channel is rewritten instead of the first.
		/// </summary>
		[SerializeField] private bool		m_SecondUVsChanel			= false;
		/// <summary>
		/// Fraction trimmed from each side of the sprite rectangle; ModifyUVs clamps it to 0..0.5.
		/// </summary>
		[SerializeField] private float	m_OverScale					= 0.0f;
		/// <summary>
		/// When false, Initialize still sets m_Init but leaves the UVs untouched.
		/// </summary>
		[SerializeField] private bool 	m_ModifyUVAtStart			= true;

		#endregion

		//---------------------------------------------------------------------------
		#region Members

		private string			m_SpriteName	= "";
		private string			m_SheetName		= "";
		private Type			m_AtlasType		= null;
		/// <summary>
		/// Rectangle currently baked into the mesh UVs; (0,0) and (1,1) mean the UVs are in their
		/// unmapped state.
		/// </summary>
		private Vector2			m_UVPos			= new Vector2(0,0);
		private Vector2			m_UVSize			= new Vector2(1,1);
		private bool			m_Init			= false;
		/// <summary>
		/// Flips baked in by the last ApplyUVs, undone before the next mapping.
		/// </summary>
		private bool			m_ReversedX		= false;
		private bool			m_ReversedY		= false;
		private Mesh			m_Mesh			= null;
		/// <summary>
		/// Edit-mode mesh from before cloning, restored by RevertUVs.
		/// </summary>
		private Mesh			m_OriginalMesh	= null;
		/// <summary>
		/// Vertex colour buffer; the corner properties read and write its first four entries by
		/// ECorner value.
		/// </summary>
		private Color[]		m_Colors			= null;

		#endregion

		//---------------------------------------------------------------------------
		#region Static Members

		static private Hashtable s_AtlasTable = new Hashtable();
		/// <summary>
		/// Last rectangle applied to each Mesh object by any instance, so that a repeated request
		/// for the same rectangle is skipped.
		/// </summary>
		static private Hashtable s_MeshesModified = new Hashtable();

		struct UVData
		{
			public Vector2 UVPos;
			public Vector2 UVSize;
			public UVData( Vector2 pos, Vector2 size ) { UVPos = pos; UVSize = size; }
		}

		private enum ECorner
		{
			BottomLeft = 0,
			BottomRight,
			TopLeft,
			TopRight,
			Count
		}

		#endregion

		//---------------------------------------------------------------------------
		#region XKBehaviour

		protected override void Start()
		{
			base.Start();

			Initialize();
		}

		/// <summary>
		/// Maps the UVs back to the full (0,0)-(1,1) range; OnEnable calls ModifyUVs to bring the
		/// sprite back, and both do nothing until Initialize has succeeded.
		/// </summary>
		void OnDisable()
		{
			if(m_Init)
				ApplyUVs(new Vector2(0,0), new Vector2(1,1), false);
		}
		
		void OnEnable()
		{
			if(m_Init)
				ModifyUVs();
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy();
			if(m_Mesh != null)
				s_MeshesModified.Remove(m_Mesh);
			// The per-object copies that MeshFilter.mesh makes carry "Instance" in their name, so
			// shared mesh assets are not destroyed here.
			if(m_Mesh != null && m_Mesh.name.Contains("Instance"))
				Destroy(m_Mesh);
			if(m_OriginalMesh != null && m_OriginalMesh.name.Contains("Instance"))
				Destroy(m_OriginalMesh);
			m_Mesh = null;
			m_OriginalMesh = null;
		}

		#endregion

		//---------------------------------------------------------------------------
		#region Accessors

		public string	Name			{ get { return m_OverridenName;	} set { SetSpriteName(value);	} }
		public string	SheetName		{ get { return m_OverridenSheetName;	} set { SetSheetName(value);	} }
		
		public string OverridenName		{ get { return m_OverridenName;		} set { m_OverridenName		= value;	} }
		public string CleanSheetNameFrom	{ get { return m_CleanSheetNameFrom;	} set { m_CleanSheetNameFrom = value;	} }
		public bool ReverseX				{ get { return m_ReverseX;		} set { m_ReverseX = value;		} }
		public bool ReverseY				{ get { return m_ReverseY;		} set { m_ReverseY = value;		} }
		public bool SecondUVsChanel		{ get { return m_SecondUVsChanel;	} set { m_SecondUVsChanel = value;	} }
		public float OverScale				{ get { return m_OverScale;		} set { m_OverScale = value; }		}
		public bool ModifyUVAtStart			{ get { return m_ModifyUVAtStart;	} set { m_ModifyUVAtStart = value; }	}
		/// <summary>
		/// Edits to this buffer reach the mesh only through ApplyColors.
		/// </summary>
		public Color[] Colors				{ get { return m_Colors;			} set { m_Colors = value; }			}

		/// <summary>
		/// Without a colour buffer, the getters return white and the setters do nothing.
		/// </summary>
		public Color	BottomLeft			{ get { return GetColor(ECorner.BottomLeft);	} set { SetColor(ECorner.BottomLeft,  value);	} }
		public Color	TopLeft				{ get { return GetColor(ECorner.TopLeft);	} set { SetColor(ECorner.TopLeft, value);		} }
		public Color	BottomRight			{ get { return GetColor(ECorner.BottomRight);	} set { SetColor(ECorner.BottomRight, value);	} }
		public Color	TopRight			{ get { return GetColor(ECorner.TopRight);	} set { SetColor(ECorner.TopRight, value);	} }

		#endregion

		//---------------------------------------------------------------------------
		#region Interface : ModifyUV

		public void SetSpriteName(string spriteName, bool modifyUVs = true)
		{
			m_OverridenName = spriteName;

			m_SpriteName = ComputeSpriteName();

			if(modifyUVs)
				ModifyUVs();
		}

		/// <summary>
		/// Also re-resolves the atlas type through s_AtlasTable, so a later ModifyUVs reads fields
		/// from the new sheet.
		/// </summary>
		public void SetSheetName(string sheetName, bool modifyUVs = true)
		{
			m_OverridenSheetName = sheetName;

			m_SpriteName = ComputeSpriteName();
			m_SheetName = ComputeSheetName();

			m_AtlasType = GetClassFromName ( m_SheetName );

			if(modifyUVs)
				ModifyUVs();
		}
		
		/// <summary>
		/// The flips are stored before the remap, so ApplyUVs undoes the old flips and applies
		/// these.
		/// </summary>
		public void SetName(string spriteName, bool reverseX, bool reverseY, bool modifyUVs = true)
		{
			m_ReverseX		= reverseX;
			m_ReverseY		= reverseY;

			SetSpriteName(spriteName, modifyUVs);
		}
		
		public void SetName(string sheetName, string spriteName, bool reverseX, bool reverseY, bool modifyUVs = true)
		{
			m_OverridenSheetName = sheetName;
			m_SheetName	= ComputeSheetName();
			m_AtlasType = GetClassFromName ( m_SheetName );

			SetName(spriteName, reverseX, reverseY, modifyUVs);
		}
		
		/// <summary>
		/// Returns false without setting m_Init when the mesh, the atlas type or the first remap
		/// fails, so a later call tries again. A missing renderer is only logged.
		/// </summary>
		public bool Initialize()
		{
			if(m_Init)
				return true;

			m_SheetName = ComputeSheetName();
			m_SpriteName	= ComputeSpriteName();
			
			Renderer rd	= GetComponent<Renderer>();
			if(rd.IsValid("ModifyUV.renderer"))
			{
				m_Mesh = ExtractMeshFromRenderer();
				
				if(m_Mesh == null)
				{
					XKLog.LogRedWithContext("Error", "ModifyUV.Mesh is invalid", this);
					return false;
				}

				// In edit mode the mesh is cloned and the clone put on the renderer, so UV edits
				// land on the copy; the original is kept for RevertUVs.
				if(!Application.isPlaying)
				{
					m_OriginalMesh = m_Mesh;
					m_Mesh = Instantiate(m_Mesh);
					SetMeshOnRenderer(m_Mesh);
				}
			}
			else
			{
				XKLog.LogRedWithContext("Error", "Initialize: " + name + " - Renderer is null", this);
			}
			
			// An empty sheet name leaves m_AtlasType unchanged, which is null on a first run and
			// so leads to the error below.
			if(m_SheetName != "")
			{
				m_AtlasType = GetClassFromName( m_SheetName );
			}
			
			if(m_AtlasType == null)
			{
				string log = "Missing script type ('" + m_SheetName + "'), please add it using the PushClassToAtlasTable function";
				XKLog.LogWithContext("Error", log, gameObject);
				
				return false;
			}
			
			if(m_ModifyUVAtStart)
				if(!ModifyUVs())
					return false;

			m_Init = true;

			return true;
		}

		/// <summary>
		/// The sprite name must be a public field of the atlas type. It is read with a null target,
		/// so it must be static and hold a SpriteData with the UV rectangle.
		/// </summary>
		public bool ModifyUVs()
		{
			if(m_AtlasType == null)
				return false;

			Vector2 pixelPos = Vector2.zero;
			Vector2 pixelSize = new Vector2(1.0f, 1.0f);
	
			System.Reflection.FieldInfo f = m_AtlasType.GetField( m_SpriteName );
			if(f != null)
			{
				SpriteData data = (SpriteData)f.GetValue( null );
				
				if(data != null)
				{
					pixelPos	= data.m_UVPos;
					pixelSize	= data.m_UVSize;
				}
				else
				{
					XKLog.LogWithContext("Error", "SpriteData is null on '" + name + "' / '" + m_SpriteName + "' - " + m_AtlasType, this);
					return false;
				}
			}
			else
			{
				XKLog.LogWithContext("Error", "FieldInfo is null on '" + name + "' / '" + m_SpriteName + "' - " + m_AtlasType, this);
				return false;
			}

			// Example: pos (0.5,0.25), size (0.25,0.25), OverScale 0.1 gives pos (0.525,0.275) and
			// size (0.2,0.2), trimming 0.025 from every edge.
			if(m_OverScale > 0)
			{
				// The clamp is written back to the field, so an out-of-range value is rewritten.
				m_OverScale = Mathf.Clamp(m_OverScale, 0, 0.5f);
				pixelPos += ( pixelSize * m_OverScale );
				pixelSize *= 1 - 2 * m_OverScale;
			}

			return ApplyUVs(pixelPos, pixelSize, false);
		}

		/// <summary>
		/// If initialization fails the component is disabled; its OnDisable does nothing because
		/// m_Init is still false.
		/// </summary>
		public void EnsureUVs()
		{
			if(!m_Init && enabled)
			{
				if(!Initialize())
					enabled = false;
			}
		}

		public void ForceInitialize()
		{
			if(!m_Init)
			{
				// The object is activated only for the call and then returned to its previous
				// state; OnEnable does nothing while m_Init is false.
				bool active = gameObject.activeSelf;
				if(!active) gameObject.SetActive(true);

				Initialize();

				gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// In edit mode this also puts the original mesh back on the renderer and drops the
		/// reference to it, while m_Init stays true.
		/// </summary>
		public bool RevertUVs()
		{
			if ( !m_Init )
				return false;

			bool bRet = ApplyUVs( new Vector2( 0, 0 ), new Vector2( 1, 1 ), true );

			if ( !Application.isPlaying )
			{
				m_Mesh = m_OriginalMesh;
				SetMeshOnRenderer( m_Mesh );
				m_OriginalMesh = null;
			}

			return bRet;
		}

		#endregion

		//---------------------------------------------------------------------------
		#region Interface : ModifyColors

		public void CreateColorBuffer()
		{
			// A buffer that already has one entry per vertex is kept; otherwise a new all-white
			// one is made, which needs m_Mesh to be set.
			if(m_Mesh != null && m_Colors != null && m_Colors.Length == m_Mesh.uv.Length)
				return;
			m_Colors = new Color[ m_Mesh.uv.Length ];
			for(int i=0; i<m_Colors.Length; ++i)
				m_Colors[i] = Color.white;
		}

		public void ApplyColors()
		{
			if(m_Mesh != null)
				m_Mesh.colors = m_Colors;
		}

		#endregion

		//---------------------------------------------------------------------------
		#region Static Methods

		static public void PushClassToAtlasTable(System.Type t, bool log)
		{
			if(t == null)
			{
				XKLog.Log("Error", "Undefined type t");
				return;
			}

			var t_str = t.ToString();
			if(t_str.Contains("."))
			{
				var splittedtype = t_str.Split( '.' );
				t_str = splittedtype[splittedtype.Length - 1];
			}

			if(s_AtlasTable.Contains(t_str))
			{
				if(log)
					XKLog.Log("Error", ("AtlasTable already contains '" + t_str + "'"));
				return;
			}

			s_AtlasTable.Add( t_str, t );
		}

		static public void PushClassToAtlasTable(System.Type t)
		{
			PushClassToAtlasTable(t, false);
		}

		/// <summary>
		/// True when the atlas type has a public field with that name; the field's type is not
		/// checked.
		/// </summary>
		public bool ContainsTexture( string texName )
		{
			return m_AtlasType != null && m_AtlasType.GetField( texName ) != null;
		}

		#endregion

		//---------------------------------------------------------------------------
		#region Private Methods

		private Type GetClassFromName ( string str )
		{
			// The name is cleaned before the cache lookup, so cache keys are cleaned names.
			str	= CleanObjectName(str);

			if ( !s_AtlasTable.Contains(str) )
			{
				System.Type t = Misc.GetType (str);

				if (t == null)
					XKLog.LogWithContext ("Error", "Unable to transform '" + str + "' to a type", transform);
				else
					s_AtlasTable.Add ( str, t );
			}

			return (System.Type)s_AtlasTable[str];
		}

		private void CleanFrom(ref string toClean, string suffixCleaner)
		{
			// Keeps the text before the first occurrence of suffixCleaner. If it does not occur,
			// Split returns the whole string and nothing changes.
			if(!string.IsNullOrEmpty(suffixCleaner))
			{
				string[] results = toClean.Split(new string[] { suffixCleaner }, System.StringSplitOptions.None);
				if(results.Length > 0)
				{
					toClean = results[0];
				}
				else
					XKLog.Log("Error", "ModifyUV.CleanFrom() failed - '" + toClean + "' does not contain '" + suffixCleaner + "'");
			}
		}

		private string ComputeSpriteName ()
		{
			string spriteName = name;

			if(!string.IsNullOrEmpty(m_OverridenName))
				spriteName = m_OverridenName;

			spriteName = CleanObjectName( spriteName );
			
			CleanFrom(ref spriteName, m_CleanNameFrom);

			return spriteName;
		}

		/// <summary>
		/// Uses the override, else the main texture name of the shared material, else of the
		/// material instance. It stays empty when there is no renderer.
		/// </summary>
		private string ComputeSheetName ()
		{
			string sheetName	= "";
			
			if(!string.IsNullOrEmpty(m_OverridenSheetName))
				sheetName = m_OverridenSheetName;
			else if(GetComponent<Renderer>() != null)
			{
				if(GetComponent<Renderer>().sharedMaterial != null)
				{
					if(GetComponent<Renderer>().sharedMaterial.mainTexture != null)
						sheetName = GetComponent<Renderer>().sharedMaterial.mainTexture.name;
				}
				else if (GetComponent<Renderer>().material != null && GetComponent<Renderer>().material.mainTexture != null)
					sheetName = GetComponent<Renderer>().material.mainTexture.name;
			}

			CleanFrom(ref sheetName, m_CleanSheetNameFrom);

			return sheetName;
		}

		private Mesh ExtractMeshFromRenderer ()
		{
			Mesh mesh = null;

			// A skinned renderer's sharedMesh is always returned. For a MeshFilter, play mode
			// takes the per-object copy from .mesh and edit mode takes sharedMesh, which
			// Initialize then clones.
			if(GetComponent<Renderer>().GetType() == typeof(SkinnedMeshRenderer))
			{
				mesh = (GetComponent<Renderer>() as SkinnedMeshRenderer).sharedMesh;
				return mesh;
			}
			MeshFilter mf = GetComponent<MeshFilter>();
			if(mf != null)
			{
				if(!Application.isPlaying)
					mesh = mf.sharedMesh;
				else
					mesh = mf.mesh;
				return mesh;
			}

			XKLog.LogWithContext ("Error", "ModyfyUV.ExtractMesh - Unhandled renderer type: " + GetComponent<Renderer>().GetType(), GetComponent<Renderer>());

			return mesh;
		}

		private void SetMeshOnRenderer(Mesh mesh)
		{
			if(GetComponent<Renderer>().GetType() == typeof(SkinnedMeshRenderer))
				(GetComponent<Renderer>() as SkinnedMeshRenderer).sharedMesh = mesh;
			else
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				if(mf != null)
				{
					if(!Application.isPlaying)
						mf.sharedMesh = mesh;
					else
						mf.mesh = mesh;
				}
				else
					XKLog.LogWithContext ("Error", "ModyfyUV.ExtractMesh - Unhandled renderer type: " + GetComponent<Renderer>().GetType(), GetComponent<Renderer>());
			}
		}

		/// <summary>
		/// For each vertex: subtract the old position, divide by the old size, undo the old flips,
		/// apply the new flips, then scale into the new rectangle. Example: old pos (0.5,0), size
		/// (0.5,0.5), uv (0.75,0.25) gives (0.5,0.5); new pos (0,0.5), size (0.25,0.25) gives
		/// (0.125,0.625).
		/// </summary>
		private bool ApplyUVs(Vector2 pos, Vector2 size, bool fromReverse)
		{
			if(m_Mesh == null)
				return false;

			UVData data = new UVData ( pos, size );

			if(!s_MeshesModified.ContainsKey( m_Mesh ))
				s_MeshesModified.Add ( m_Mesh, data );
			else
			{
				UVData cachedData = (UVData)s_MeshesModified[m_Mesh];
				// The rectangle and the flips are compared, and a match returns false without
				// touching the UVs.
				if( pos == cachedData.UVPos &&
					size == cachedData.UVSize &&
					m_ReverseX == m_ReversedX && m_ReverseY == m_ReversedY )
					return false;
				
				// This re-enters ApplyUVs with the identity rectangle and fromReverse true,
				// which stops further nesting.
				if(!fromReverse)
					ApplyUVs( new Vector2( 0, 0 ), new Vector2( 1, 1 ), true );

				s_MeshesModified[m_Mesh] = data;
			}

			// Mesh.uv and uv2 return copies, so the array has to be assigned back at the end.
			Vector2[] uvs = m_SecondUVsChanel ? m_Mesh.uv2 : m_Mesh.uv;

			for(int i=0; i<uvs.Length; ++i)
			{
				uvs[i] -= m_UVPos;

				// An axis with zero size is not divided, which avoids dividing by zero.
				if(m_UVSize.x > 0)
					uvs[i].x /= m_UVSize.x;
				if(m_UVSize.y > 0)
					uvs[i].y /= m_UVSize.y;

				if(m_ReversedX)
					uvs[i].x = 1 - uvs[i].x;
				if(m_ReversedY)
					uvs[i].y = 1 - uvs[i].y;

				if(m_ReverseX)
					uvs[i].x = 1 - uvs[i].x;
				if(m_ReverseY)
					uvs[i].y = 1 - uvs[i].y;

				uvs[i] = pos + new Vector2(uvs[i].x * size.x, uvs[i].y * size.y);
			}

			m_UVPos = pos;
			m_UVSize = size;
			m_ReversedX = m_ReverseX;
			m_ReversedY = m_ReverseY;

			if(m_SecondUVsChanel)
				m_Mesh.uv2 = uvs;
			else
				m_Mesh.uv = uvs;

			return true;
		}

		/// <summary>
		/// Ignored when the buffer is missing or too short for the corner index.
		/// </summary>
		private void SetColor( ECorner corner, Color32 value )
		{
			if(m_Colors != null && m_Colors.Length > (int)corner)
				m_Colors[(int)corner] = value;
		}

		private Color GetColor( ECorner corner )
		{
			if(m_Colors != null && m_Colors.Length > (int)corner)
				return m_Colors[(int)corner];
			return Color.white;
		}

		#endregion
	}
}
