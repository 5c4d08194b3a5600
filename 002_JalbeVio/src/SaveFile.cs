/*
 * Keeps one named save as a table of keyed entries, each holding a revision and a value, and
 * stores it as a JSON, XML or binary file under a "Saves" folder. Defaults are declared first with
 * AddPatternEntry. Initialize then copies them into the live table, loads any existing file over
 * them, and writes back if anything changed. Loading discards the whole file when its stored file
 * revision differs from the pattern's. Per key, it keeps, upgrades or resets values whose revision
 * differs. SetValue and GetValue reach only keys present in the pattern, and WriteSave writes only
 * while the table is marked dirty.
 */
namespace JalbeVio
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Xml;
	using System.Runtime.CompilerServices;

	using UnityEngine;

	using JalbeVio.Data;
	using System;


	public class SaveFile
		: XKObject
	{
		//////////////////////////////////////////////////////////////////////////////
		// Subtypes
		//////////////////////////////////////////////////////////////////////////
		public enum EOutputMode
		{
			Json,
			Xml,
			Binary,
			Encrypted = Binary, // the game's name: the binary form, unreadable as text
		}

		/// <summary>
		/// ReloadSaveTable calls this for a stored key whose revision differs from the pattern's.
		/// It receives the stored revision and value plus the pattern revision and default, and its
		/// return value becomes the key's value in the live table.
		/// </summary>
		public delegate object UpgradeKeyDlg( object key, int saveRevision, object saveValue, int patternRevision, object patternValue );


		//////////////////////////////////////////////////////////////////////////////
		// Constants
		//////////////////////////////////////////////////////////////////////////
		private const string c_Tag = "Save";
		/// <summary>
		/// Reserved pattern key holding the save revision given to the constructor; a loaded file
		/// whose value differs is deleted and rebuilt from defaults.
		/// </summary>
		private const string c_FileRevision = "FileRevision";
		/// <summary>
		/// Inner keys of every entry table in both m_Pattern and m_SaveTable: c_KeyValue holds the
		/// value and c_KeyRevision the entry's revision.
		/// </summary>
		private const string c_KeyValue = "Value";
		private const string c_KeyRevision = "Rev";

		//////////////////////////////////////////////////////////////////////////////
		// Statics
		//////////////////////////////////////////////////////////////////////////
		private static string s_CustomSavePath = "";


		//////////////////////////////////////////////////////////////////////////////
		// Members
		//////////////////////////////////////////////////////////////////////////
		private object m_Reference;
		private string m_SaveName = "";
		private EOutputMode m_OutputMode = EOutputMode.Xml;
		private bool m_SaveOnCloud;
		private bool m_AllowModifyExtension = true;
		private bool m_HighPrecisionNumber;
		/// <summary>
		/// WriteSave does nothing while this is false, and clears it only after a write returns
		/// without throwing.
		/// </summary>
		private bool m_IsDirty;
		/// <summary>
		/// Defaults: each key maps to a table of revision and value. No entries can be added once
		/// Reference has been set.
		/// </summary>
		private Hashtable m_Pattern = new Hashtable();
		/// <summary>
		/// Live values built from shallow clones of the pattern entries, so each key has its own
		/// revision/value table while the default value objects start out shared with the pattern.
		/// </summary>
		private Hashtable m_SaveTable = new Hashtable();
		private UpgradeKeyDlg m_UpgradeKey;


		//////////////////////////////////////////////////////////////////////////////
		// Init
		//////////////////////////////////////////////////////////////////////////
		public SaveFile( string saveName, EOutputMode outputMode, bool saveOnCloud, int saveRevision, bool highPrecisionNumber, bool allowModifyExtension )
		{
			m_SaveName = saveName;
			m_SaveOnCloud = saveOnCloud;
			m_HighPrecisionNumber = highPrecisionNumber;
			m_OutputMode = outputMode;
			m_AllowModifyExtension = allowModifyExtension;

			// The file revision is stored as an ordinary pattern entry at key revision 0, so it is
			// saved and loaded like any other value.
			AddPatternEntry( c_FileRevision, saveRevision );
		}


		public SaveFile( string saveName, EOutputMode outputMode, int saveRevision, bool highPrecisionNumber, bool allowModifyExtension )
			: this( saveName, outputMode, false, saveRevision, highPrecisionNumber, allowModifyExtension )
		{
		}


		public SaveFile( string saveName, EOutputMode outputMode, int saveRevision = 0 )
			: this( saveName, outputMode, false, saveRevision, false, true )
		{
		}


		public override void Initialize()
		{
			base.Initialize();

			// The table must be built before loading, because ReloadSaveTable only overwrites
			// entries that already exist in it.
			CreateSaveTable();

			// In Binary Mode, the Editor defaults to Json for inspection.
			// Json save has priority before Binary
			if ( m_AllowModifyExtension && UnityEngine.Application.isEditor
				&& m_OutputMode == EOutputMode.Binary )
			{
				m_OutputMode = EOutputMode.Json;

				// If no JSON copy exists, the mode falls back to Binary; a JSON file found here
				// keeps every later load and write on the .json path.
				if ( !IO.FileExists( GetFilePath( true ) ) )
				{
					m_OutputMode = EOutputMode.Binary;
				}
			}

			if ( IO.FileExists( GetFilePath( true ) ) )
			{
				try
				{
					// Any exception while loading is caught below. Marking the table dirty makes
					// the final WriteSave overwrite the unreadable file with the current table.
					LoadSave();
				}
				catch ( System.Exception e )
				{
					XKLog.Log( "Error", "SaveFile.LoadSave() failed - Recreating deprecated save file: '" + m_Reference + "' - " + e.Message );
					m_IsDirty = true;
				}
			}
			else
			{
				m_IsDirty = true;
			}

			// Runs on every path but writes only when loading, or the absence of a file, left the
			// table dirty.
			WriteSave();
		}


		public void AddPatternEntry( string key, object defaultValue )
		{
			AddPatternEntry( key, defaultValue, 0 );
		}


        public void AddPatternEntry( string key, object defaultValue, int revision )
		{
			// Reference is set just before registration initializes the file, so a later entry
			// would be missing from the already-loaded table; it is logged and refused.
			if ( m_Reference != null )
            {
				XKLog.Log( "Error", "SaveFile.AddPatternEntry cannot add new entries as the save file was already registered and initialized - Pattern Key: " + key );
                return;
            }

			// Duplicate keys are logged and ignored, keeping the first default and revision.
			if ( m_Pattern.ContainsKey( key ) )
			{
				XKLog.Log( "Error", "SaveFile.Pattern already contains key: " + key );
				return;
			}

			Hashtable obj = new Hashtable();
			obj.Add( c_KeyRevision, revision );
			obj.Add( c_KeyValue, defaultValue );
			m_Pattern.Add( key, obj );
		}


		//////////////////////////////////////////////////////////////////////////////
		// Methods
		//////////////////////////////////////////////////////////////////////////
		public void SetValue( string key, object value )
		{
			key = key.Replace( "'", "'" );

			// Keys exist only after Initialize has copied the pattern. Unknown keys are logged and
			// never added.
			if ( m_SaveTable.ContainsKey( key ) )
			{
				WriteValue( m_SaveTable, key, value );
				m_IsDirty = true;
			}
			else
			{
				XKLog.Log( "Error", "SaveFile.SaveTable does not contain key: " + key );
			}
		}


		public object GetValue( string key )
		{
			// Returns null both for an unknown key, after logging, and for a stored null value.
			if ( m_SaveTable.ContainsKey( key ) )
			{
				return ReadValue( m_SaveTable, key );
			}

			XKLog.Log( "Error", "SaveFile.SaveTable does not contain key: " + key );

			return null;
		}


		//////////////////////////////////////////////////////////////////////////////
		// IO
		//////////////////////////////////////////////////////////////////////////
		public void ResetSave()
		{
			DeleteSave();

			// DeleteSave clears the dirty flag, so it is set again here to make WriteSave put the
			// fresh defaults on disk.
			m_IsDirty = true;

			WriteSave();
		}


		public void DeleteSave()
		{
			// Deletes only the file at the current mode's path; a copy saved under another
			// extension stays in place.
			switch ( m_OutputMode )
			{
				case EOutputMode.Json:
				case EOutputMode.Xml:
				case EOutputMode.Binary:
				{
					string path = GetFilePath( true );

					if ( IO.FileExists( path ) )
					{
						IO.DeleteFile( path );
					}
				}
				break;

				default:
				{
					XKLog.Log( "Error", "No ESaveOutputMode Set" );
					Debug.Break();
				}
				break;
			}

			// With the file gone, the table returns to pattern defaults and the flag is cleared.
			CreateSaveTable();

			m_IsDirty = false;
		}



		//////////////////////////////////////////////////////////////////////////////
		// Save
		//////////////////////////////////////////////////////////////////////////
		public void LoadSave()
		{
			// Reads the file at the current mode's path and hands it to the matching parser, each
			// of which ends in ReloadSaveTable.
			switch ( m_OutputMode )
			{
				case EOutputMode.Json:
				{
					string file;
					IO.LoadFile( GetFilePath( true ), out file );

					LoadJsonSave( file );
				}
				break;

				case EOutputMode.Xml:
				{
					string file;
					IO.LoadFile( GetFilePath( true ), out file );

					LoadXmlSave( file );
				}
				break;

				case EOutputMode.Binary:
				{
					byte[] file;
					IO.LoadFile( GetFilePath( true ), out file );

					LoadBinarySave( file );
				}
				break;

				default:
				{
					XKLog.Log( "Error", "No ESaveOutputMode Set" );
					Debug.Break();
				}
				break;
			}
		}


		//////////////////////////////////////////////////////////////////////////////
		// Save
		//////////////////////////////////////////////////////////////////////////
		public void WriteSave()
		{
			if ( !m_IsDirty )
			{
				return;
			}

			try
			{
				switch ( m_OutputMode )
				{
					case EOutputMode.Json:
					{
						WriteJsonSave( m_SaveTable );
					}
					break;

					case EOutputMode.Xml:
					{
						WriteXmlSave( m_SaveTable );
					}
					break;

					case EOutputMode.Binary:
					{
						WriteBinarySave( m_SaveTable );
					}
					break;

					default:
					{
						XKLog.Log( "Error", "ESaveOutputMode ot handled: " + m_OutputMode );
						Debug.Break();
					}
					break;
				}

				// On an exception this line is skipped and the flag stays set, so the next
				// WriteSave tries again.
				m_IsDirty = false;
			}
			catch ( System.Exception e )
			{
				XKLog.Log( "Error", e.Message );
			}
		}




		private void CreateSaveTable()
		{
			// Clearing first keeps keys from an earlier build from surviving.
			m_SaveTable.Clear();
			foreach ( var key in m_Pattern.Keys )
			{
				m_SaveTable.Add( key, ( (Hashtable) m_Pattern[ key ] ).Clone() );
			}
		}

		private bool ShouldDeleteFile( Hashtable table )
		{
			// Example: constructed with saveRevision 3, a file storing 2 returns true. A file
			// lacking the key entirely also returns true.
			if ( table.ContainsKey( c_FileRevision ) )
			{
				int patternValue = (int) ReadValue( m_Pattern, c_FileRevision );
				int saveValue = (int) ReadValue( table, c_FileRevision );

				return ( patternValue != saveValue );
			}

			return true;
		}

		private void ReloadSaveTable( Hashtable table )
		{
			int count = 0;

			// A null table leaves the defaults in place without marking dirty.
			if ( table == null )
			{
				XKLog.Log( "Error", "Hashtable Unreadable in " + m_OutputMode + " Save" );
				return;
			}

			// Delete Changed file
			if ( ShouldDeleteFile( table ) )
			{
				XKLog.Log( c_Tag, "Recreating deprecated save file: '" + m_Reference + "'" );
				// DeleteSave resets the table and clears the flag, so the flag is set afterwards
				// to get the defaults written out.
				DeleteSave();
				m_IsDirty = true;
				return;
			}


			// Stored keys the pattern no longer has are not copied, and marking dirty rewrites the
			// file without them.
			foreach ( var key in table.Keys )
			{
				if ( key.IsValid( "SaveManager.ReloadSaveTable.key" )
					 && m_Pattern.ContainsKey( key ) )
				{
					int keyRevision = ReadRevision( table, key );
					int patternRevision = ReadRevision( m_Pattern, key );

					// With the same revision, the stored value replaces the default. Otherwise the
					// upgrade delegate decides, or with none the default from CreateSaveTable
					// stays.
					if ( patternRevision == keyRevision )
					{
						WriteValue( m_SaveTable, key, ReadValue( table, key ) );
					}
					else if ( m_UpgradeKey != null )
					{
						object upgradeValue = m_UpgradeKey.Invoke( key, keyRevision, ReadValue( table, key ), patternRevision, ReadValue( m_Pattern, key ) );
						WriteValue( m_SaveTable, key, upgradeValue );
						m_IsDirty = true;
					}
					else
					{
						XKLog.Log( c_Tag, "Resetting value to default as KeyRevision changed: " + keyRevision + " vs " + patternRevision );
						m_IsDirty = true;
					}

					count++;
				}
				else
				{
					XKLog.Log( c_Tag, "Removing deprecated value from table: " + key );
					m_IsDirty = true;
				}
			}

			// Example: a pattern of 5 keys (the file revision included) and a file holding 4 of
			// them gives count 4, so the missing default gets written.
			if ( count != m_Pattern.Count )
			{
				XKLog.Log( c_Tag, "Upgrading save file with new entries" );
				m_IsDirty = true;
			}
		}


		//////////////////////////////////////////////////////////////////////////
		// JSON
		//////////////////////////////////////////////////////////////////////////
		private void LoadJsonSave( string file )
		{
			// An empty file returns without touching the table, leaving the defaults from
			// CreateSaveTable.
			if ( string.IsNullOrEmpty( file ) )
			{
				XKLog.Log( "Error", "string file is Null Or Empty" );
				return;
			}

			Hashtable table = CollectionSerializer.HashtableFromJson( file, m_HighPrecisionNumber );

			ReloadSaveTable( table );
		}


		private void LoadXmlSave( string file )
		{
			XmlDocument xmlDoc = new XmlDocument();

			using ( var reader = new System.IO.StringReader( file ) )
			{
				xmlDoc.Load( reader );
			}

			// Expects the SaveGame root written by WriteXmlSave with a Hashtable node beneath. A
			// missing node makes this line throw, which Initialize catches.
			XmlNode dataSaveNode = xmlDoc.SelectSingleNode( "SaveGame" ).SelectSingleNode( "Hashtable" );

			Hashtable table = CollectionSerializer.HashtableFromXML( dataSaveNode );

			ReloadSaveTable( table );
		}


		private void LoadBinarySave( byte[] file )
		{
			if ( file == null )
			{
				XKLog.Log( "Error", "string file is Null Or Empty" );
				return;
			}

			// The cast yields null when the parsed root is not a Hashtable, and ReloadSaveTable
			// then logs and ignores it.
			Hashtable table = TypedBinarySerializer.ParseBinary( file ) as Hashtable;

			ReloadSaveTable( table );
		}


		private void WriteJsonSave( Hashtable save )
		{
			string json = CollectionSerializer.ToJson( save, true );

			if ( string.IsNullOrEmpty( json ) )
			{
				XKLog.Log( "Error", "Failed to convert save to JSON file" );
				return;
			}

			// Folder and file name are passed separately; GetFilePath(false) is the folder alone.
			IO.SaveFile( GetFilePath( false ), ( m_SaveName + GetExtension() ), json );
		}


		private void WriteXmlSave( Hashtable save )
		{
			using ( var textWriter = new System.IO.StringWriter() )
			{
				XmlDocument xmlDoc = new XmlDocument();

				XmlNode rootNode = xmlDoc.CreateElement( "SaveGame" );
				xmlDoc.AppendChild( rootNode );

				CollectionSerializer.ToXML( save, xmlDoc, rootNode );

				xmlDoc.Save( textWriter );
				
				IO.SaveFile( GetFilePath( false ), ( m_SaveName + GetExtension() ), textWriter.ToString() );
			}
		}


		private void WriteBinarySave( Hashtable save )
		{
			List<byte> result = TypedBinarySerializer.ToBinary( save );
			IO.SaveFile( GetFilePath( false ), ( m_SaveName + GetExtension() ), result.ToArray() );
		}




		//////////////////////////////////////////////////////////////////////////////
		// Utils
		//////////////////////////////////////////////////////////////////////////
		private string GetExtension()
		{
			// The same extension is used for reading and writing, so switching modes points at a
			// different file.
			string result = "";

			switch ( m_OutputMode )
			{
				case EOutputMode.Binary:
				{
					result = ".bin";
				}
				break;

				case EOutputMode.Json:
				{
					result = ".json";
				}
				break;

				case EOutputMode.Xml:
				{
					result = ".xml";
				}
				break;
			}

			return result;
		}


		private string GetSavePath()
		{
			// A non-empty custom path overrides both the cloud and the local location.
			string path = s_CustomSavePath;

			if ( string.IsNullOrEmpty( path ) )
			{
				path = m_SaveOnCloud ? Device.CloudDataPath : Application.persistentDataPath;
			}

			// Example: a local main save in XML resolves to persistentDataPath + "/Saves", and
			// GetFilePath(true) appends "/MainSave.xml".
			path += "/Saves";

			return path;
		}


		private string GetFilePath( bool addFileNameAndExtension )
		{
			string path = GetSavePath();

			if ( addFileNameAndExtension )
			{
				path += "/" + m_SaveName + GetExtension();
			}

			return path;
		}



		/// <summary>
		/// Returns null for a missing key, and ReadRevision below returns 0, so an absent key reads
		/// as revision 0.
		/// </summary>
		private object ReadValue( Hashtable table, object key )
		{
			Hashtable stable = (Hashtable) table[ key ];
			if ( stable != null )
			{
				return stable[ c_KeyValue ];
			}

			return null;
		}


		private int ReadRevision( Hashtable table, object key )
		{
			Hashtable stable = (Hashtable) table[ key ];
			if ( stable != null )
			{
				return (int) stable[ c_KeyRevision ];
			}

			return 0;
		}


		private void WriteValue( Hashtable table, object key, object value )
		{
			// Does nothing for a key with no entry, so it never adds keys to a table.
			Hashtable stable = (Hashtable) table[ key ];
			if ( stable != null )
			{
				stable[ c_KeyValue ] = value;
			}
		}


		/// <summary>
		/// SaveManager.RegisterSave assigns this before Initialize, after which AddPatternEntry
		/// refuses new entries.
		/// </summary>
		public object Reference
		{
			set { m_Reference = value; }
		}

		public string SaveName
		{
			get { return m_SaveName; }
		}
	}
}
