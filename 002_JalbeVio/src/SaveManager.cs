/*
 * Holds registered SaveFile objects by reference and builds the main save lazily from pattern
 * entries, forwarding value reads and writes to it. Callers add entries with AddPatternEntry, then
 * CreateMainSave registers and loads the file, after which the pattern is closed. WriteSaves
 * flushes every dirty file unless saving is disabled. A separate string key/value store uses an
 * in-memory dictionary on Xbox One and PS4 and PlayerPrefs elsewhere.
 */
namespace JalbeVio
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	using UnityEngine;


	//////////////////////////////////////////////////////////////////////////
	// SaveManager Class
	//////////////////////////////////////////////////////////////////////////
    public sealed class SaveManager : ManagerBase<SaveManager>
	{
		//////////////////////////////////////////////////////////////////////////////
		// Delegates
		//////////////////////////////////////////////////////////////////////////
		public delegate void OnMainSaveLoadedDlg();

		
		//////////////////////////////////////////////////////////////////////////////
		// Statics
		//////////////////////////////////////////////////////////////////////////
		public static OnMainSaveLoadedDlg OnMainSaveLoaded = null;
		

		////////////////////////////////////////////////////////////////////////
		// Members
		////////////////////////////////////////////////////////////////////////
		public int SAVE_REVISION;
		
		public bool m_SaveReady;
		private string m_MainSaveName = "MainSave";
		private SaveFile m_CurrentSaveFile;
		/// <summary>
		/// This and m_AllowModifyExtension are read only when the main save is created, so their
		/// setters must run before the first AddPatternEntry.
		/// </summary>
		private SaveFile.EOutputMode m_OutputMode = SaveFile.EOutputMode.Xml;
		private bool m_AllowModifyExtension = true;
		private bool m_DoNotSave = false;
		private Hashtable m_SaveFiles = new Hashtable();
		/// <summary>
		/// Backs the key/value calls on Xbox One and PS4. It stays null until Initialize, so on
		/// those platforms those calls need Initialize first.
		/// </summary>
		private Dictionary<string, string> s_saveData = null;


		////////////////////////////////////////////////////////////////////////
		// Create
		////////////////////////////////////////////////////////////////////////
        private SaveManager()
        {
        }


        public static new XKObject CreateInstance()
        {
            // Returns the stored singleton if one exists. Otherwise it registers this method as
            // constructor if missing, with a warning, and builds a new instance.
            if ( SingletonConstructor.ContainsInstance( typeof( SaveManager ) ) )
            {
                return SingletonConstructor.GetInstanceTable( typeof( SaveManager ) );
            }

            if (!SingletonConstructor.ContainsConstructor(typeof(SaveManager)))
            {
                XKLog.Log("Warning", "SaveManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(SaveManager), new SingletonConstructor.Construct(SaveManager.CreateInstance));
            }

		    return new SaveManager();
        }


		////////////////////////////////////////////////////////////////////////
		// System Methods
		////////////////////////////////////////////////////////////////////////
		public override void Initialize()
		{
			base.Initialize();


			// Set up only on the first call, so repeated Initialize calls keep the stored pairs.
			if (s_saveData == null)
			{
				s_saveData = new Dictionary<string, string>();
				m_SaveReady = true;
			}
		}


		public override void Update()
		{
			base.Update();
		}


		////////////////////////////////////////////////////////////////////////
		// Methods
		////////////////////////////////////////////////////////////////////////
		public void AddPatternEntry( string key, object defaultValue )
		{
			AddPatternEntry( key, defaultValue, 0 );
		}


		public void AddPatternEntry( string key, object defaultValue, int revision )
		{
			if ( m_CurrentSaveFile == null )
			{
				// Looks for a registered main save first and creates one only if absent.
				// SAVE_REVISION becomes its file revision, so changing it makes an existing main
				// save be discarded on load.
				m_CurrentSaveFile = (SaveFile) m_SaveFiles[ m_MainSaveName ];

				if ( m_CurrentSaveFile == null )
				{
					m_CurrentSaveFile = new SaveFile( m_MainSaveName, m_OutputMode, SAVE_REVISION, false, m_AllowModifyExtension );
				}
			}

			m_CurrentSaveFile.AddPatternEntry( key, defaultValue, revision );
		}


		public void RegisterSave(object reference, SaveFile file)
		{
			// The reference is set before Initialize, so load messages name it and later pattern
			// additions to this file are refused. Hashtable.Add throws for a reference already
			// registered, after this file has already loaded and written.
			file.Reference = reference;
			file.Initialize();
			m_SaveFiles.Add( reference, file );
		}


		public void CreateMainSave()
		{
			// Registers only a file already created by AddPatternEntry. With no pattern entries
			// nothing happens, and value calls have no current file.
			if ( m_CurrentSaveFile != null
				  && m_CurrentSaveFile.SaveName == m_MainSaveName )
			{
				RegisterSave( m_MainSaveName, m_CurrentSaveFile );
			}
		}


		public void SetValue( string key, object value )
		{
			// Before CreateMainSave the file's table is still empty, so values set here are logged
			// as unknown keys.
			if ( m_CurrentSaveFile.IsValid( "SaveManager.CurrentSaveFile" ) )
			{
				m_CurrentSaveFile.SetValue( key, value );
			}
		}


		public object GetValue( string key )
		{
			if ( m_CurrentSaveFile.IsValid( "SaveManager.CurrentSaveFile" ) )
			{
				return m_CurrentSaveFile.GetValue( key );
			}

			return null;
		}
		
		
		public SaveFile GetSaveFile( object reference )
		{
			SaveFile saveFile = (SaveFile) m_SaveFiles[ reference ];
			
			saveFile.IsValid( "SaveManager.GetSaveFile." + reference );
			
			return saveFile;
		}
		
		
		public void WriteSaves()
		{
			// Blocks every file write. Otherwise each file writes only if it is dirty.
			if ( m_DoNotSave )
			{
				return;
			}

			foreach ( SaveFile save in m_SaveFiles.Values )
			{
				save.WriteSave();
			}

			// Runs Initialize when the key/value store was never set up.
			if ( !m_SaveReady )
			{
				Initialize();
			}
		}


		public void ResetSave(object reference)
		{
			SaveFile saveFile = (SaveFile) m_SaveFiles[ reference ];
			if ( saveFile.IsValid( "SaveManager." + reference ) )
			{
				saveFile.ResetSave();
				// ResetSave already wrote the defaults; this call writes again only if that write
				// threw and left the file dirty.
				saveFile.WriteSave();
			}
		}


		public void ResetAllSaves()
		{
			foreach ( object key in m_SaveFiles.Keys )
			{
				ResetSave( key );
			}
		}


		public string MainSaveName
		{
			get { return m_MainSaveName; }
		}


		public bool DoNotSave
		{
			set { m_DoNotSave = value; }
		}


		public SaveFile.EOutputMode OutputMode
		{
			set { m_OutputMode = value; }
		}


		public bool AllowModifyExtension
		{
			set { m_AllowModifyExtension = value; }
		}

		private const char KEY_SEP = '|';
		private static char[] PAIR_SEP = new char[] { '<', '>' };
		public bool HasKey(string key)
		{
			// Both paths answer with "" from GetSaveDataValue for a missing key.
			if (Application.platform == RuntimePlatform.XboxOne || Application.platform == RuntimePlatform.PS4)
			{
				return s_saveData.ContainsKey(key);
			}
			else
			{
				return PlayerPrefs.HasKey(key);
			}
		}

		public string GetSaveDataValue(string key)
		{
			if (Application.platform == RuntimePlatform.XboxOne || Application.platform == RuntimePlatform.PS4)
			{
				if (s_saveData.ContainsKey(key))
				{
					return s_saveData[key];
				}

				return "";
			}
			else
			{
				return PlayerPrefs.GetString(key, "");
			}
		}

		public void SetSaveDataValue(string key, string value)
		{
			if (Application.platform == RuntimePlatform.XboxOne || Application.platform == RuntimePlatform.PS4)
			{
				s_saveData[key] = value.ToString();
			}
			else
			{
				PlayerPrefs.SetString(key, value.ToString());
			}
		}

		public void FireMainSaveLoaded()
		{
			if (OnMainSaveLoaded != null)
			{
				OnMainSaveLoaded();
			}
		}
    }
}
