/*
 * Loads per-language text tables from XML text assets into a lazily created singleton, cleans each
 * entry, reshapes Arabic entries into joined right-to-left display order, and answers lookups by
 * text ID with a configurable missing-text policy. Lookups, language loads and charset pushes go
 * through CheckInstance, and the constructor it runs loads the saved charset, builds the digit
 * list and loads the system language. Parsing runs through SmallXmlParser, which calls
 * OnStartElement for each element. Each Text entry then passes through CleanSpecialChars,
 * ForceEndLine, ReplaceNonBreakableSpaces and Trim before it is stored, and TransformArabicStrings
 * rewrites the whole table afterwards. In the Windows editor, characters seen in text are gathered
 * into a sorted charset that is saved as a resource and written as compressed chars= ranges into
 * bmfc font config files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using JalbeVio.Data;

namespace JalbeVio
{
	/// <summary>
	/// Singleton text table that also acts as the parser's content handler, so parsed elements land
	/// directly in m_LocalizedTexts.
	/// </summary>
	public class Localization : XKObject, JalbeVio.Data.SmallXmlParser.IContentHandler
	{
		/// <summary>
		/// Chooses what GetLocalizedText returns when an ID is unknown or its text is empty; any
		/// value the switch does not handle, such as Count, leaves the result empty.
		/// </summary>
		public enum EMissingTextBehaviour
		{
			KeepEmpty = 0,
			DisplayKey,
			DefaultString,
			Count,
		}

		/// <summary>
		/// Position of a letter relative to the letters it joins with, used by CheckCharPosition to
		/// pick a form in GiveMyCharBack.
		/// </summary>
		public enum ECharSituation
		{
			eIsolated = 0,
			eInitial,
			eMedial,
			eFinal,
		}

		public delegate void OnLoadLanguageDlg();
		/// <summary>
		/// Raised after every successful LoadLanguage, including each language loaded while
		/// building a custom charset.
		/// </summary>
		public static OnLoadLanguageDlg OnLoadLanguage;

        /// <summary>
        /// Set at the start of the constructor, before any loading, so calls made during
        /// construction see an instance and do not create a second one.
        /// </summary>
        private static Localization s_Instance = null;
		private static bool s_GenerateCustomCharset = false;
		private static bool s_CleanMultiWhiteSpace = false;
		private static bool s_LogCheckValidity = true;
		/// <summary>
		/// Read by GetLocalizedText for both the unknown-ID case and the empty-text case.
		/// </summary>
		private static EMissingTextBehaviour s_MissingCase = EMissingTextBehaviour.KeepEmpty;
		/// <summary>
		/// Format strings where {0} receives the text ID; the key variant is used for unknown IDs
		/// and the value variant for IDs whose text is empty.
		/// </summary>
		private static string s_MissingKeyString = "Missing TextId ({0})";
		private static string s_MissingValueString = "Missing Translation ({0})";
		/// <summary>
		/// Only true in the Windows editor; it gates every charset write and bmfc update.
		/// </summary>
		private bool m_IsEditor = false;
        /// <summary>
        /// Maps text ID strings to their cleaned, and for Arabic reshaped, display strings; it is
        /// cleared at the start of every language load.
        /// </summary>
        private Hashtable m_LocalizedTexts = new Hashtable();
		private string m_Language = "English";
		/// <summary>
		/// Ordered list of collected characters, sorted before saving; m_CharTable holds the same
		/// characters as keys for quick duplicate checks, and only AddCharToCharset adds to both so
		/// they stay in step.
		/// </summary>
		private List<char> m_Charset = new List<char>();
		/// <summary>
		/// Digits '0' to '9', written into bmfc files whose path contains "Numbers" instead of the
		/// full charset.
		/// </summary>
		private List<char> m_Numbers = new List<char>();
		private Hashtable m_CharTable = new Hashtable();

		/// <summary>
		/// Order matters: the saved charset is loaded first so a regenerated charset extends it,
		/// and the current language is loaded last because CreateCustomCharset loads and clears
		/// every language table on its way through.
		/// </summary>
		private Localization()
		{
			// Assigned before anything else so that TransformArabicString, reached through
			// LoadLanguage, finds an instance in CheckInstance instead of recursing into a new
			// constructor.
			s_Instance = this;

			m_IsEditor = Application.platform == RuntimePlatform.WindowsEditor;

			LoadCharset();
			CreateNumbersCharset();

			if (s_GenerateCustomCharset && m_IsEditor)
			{
				CreateCustomCharset();
				XKLog.Log("Info", "Custom charset exported");
			}

			m_Language = GetLanguageInternal();
			LoadLanguage(m_Language);
		}

		/// <summary>
		/// Write-only; there is no getter.
		/// </summary>
		public static EMissingTextBehaviour MissingCase { set{ s_MissingCase = value; } }

        /// <summary>
        /// Creates the singleton on first use; the constructor performs the initial language load,
        /// so the first lookup pays that cost.
        /// </summary>
        private static void CheckInstance()
        {
            if (s_Instance == null)
            {
                s_Instance = new Localization();
            }
        }

		/// <summary>
		/// Returns three strings: the reshaped text, a diacritic string and a second diacritic
		/// string, each holding one placeholder or mark per base letter. Text with no character in
		/// the IsArabic ranges comes back as itself with two empty strings. In the editor,
		/// addToCharset adds every character of all three results to the charset and saves only if
		/// the charset grew.
		/// </summary>
		public static string[] TransformArabicString(string str, bool addToCharset)
		{
			string[] transformedString = null;
			bool containsArabicCharacters = false;

			CheckInstance();

			if (s_Instance == null)
			{
				return transformedString;
			}

			// Detect if it's an arabic string
			for (int i = 0; i < str.Length; i++)
			{
				if (IsArabic(str[i]))
				{
					containsArabicCharacters = true;
					break;
				}
			}

			// A single matching character is enough to reshape the whole string, Latin parts
			// included.
			if (containsArabicCharacters)
			{
				transformedString = CheckCharPosition(str);

				// Reversing the characters and then the line order reverses each line while
				// keeping lines in their order: "ab\ncd" becomes "dc\nba" and then "ba\ndc".
				for (int i = 0; i < 3; i++)
				{
					transformedString[i] = ReverseStringCharacters(transformedString[i]);
					transformedString[i] = ReverseStringLines(transformedString[i]);
				}
			}
			else
			{
				transformedString = new string[3];
				transformedString[0] = str;
				transformedString[1] = "";
				transformedString[2] = "";
			}

			if (s_Instance.m_IsEditor)
			{
				if (addToCharset)
				{
					int charCountBeforeAdding = s_Instance.m_Charset.Count;
					for (int j = 0; j < 3; j++)
					{
						string str2 = transformedString[j];
						for (int k = 0; k < str2.Length; k++)
						{
							s_Instance.AddCharToCharset(str2[k]);
						}
					}

					// Comparing counts avoids rewriting the charset file and bmfc files when
					// nothing new was added.
					if (charCountBeforeAdding != s_Instance.m_Charset.Count)
					{
						s_Instance.SaveCharset();
					}
				}
			}

			return transformedString;
		}

		/// <summary>
		/// Returns the enum name of the OS language, such as "French", which LoadLanguage uses
		/// directly as the asset name.
		/// </summary>
		private string GetLanguageInternal()
		{
			return Application.systemLanguage.ToString();
		}

		/// <summary>
		/// Characters already in m_CharTable and the character 0 are ignored, so the charset holds
		/// each nonzero character once.
		/// </summary>
		private void AddCharToCharset(char c)
		{
			if (m_CharTable.Contains(c) == false)
			{
				if(c == 0)
                {
					return;
                }
				else
                {
					m_Charset.Add(c);
					m_CharTable.Add(c, c);
				}
			}
		}

		private void ExtractCharsetFromString(string str)
		{
			for (int i = 0; i < str.Length; i++)
			{
				AddCharToCharset(str[i]);
			}
		}

		/// <summary>
		/// Runs over the values after TransformArabicStrings, so reshaped presentation forms are
		/// collected, not the raw input letters.
		/// </summary>
		private void ExtractCharsetFromLocalizedTexts()
		{
			foreach (string str in m_LocalizedTexts.Values)
			{
				ExtractCharsetFromString(str);
			}
		}

		/// <summary>
		/// Sorting is required because CreateCharsFromCharset only merges runs of consecutive codes
		/// in ascending order. The file holds the characters followed by a "CharCount:" line and is
		/// written under the Resources folder, where LoadCharset reads it back.
		/// </summary>
		private void SaveCharset()
		{
			StringBuilder arrayString = new StringBuilder();
			m_Charset.Sort();
          	arrayString.Append(m_Charset.ToArray());
			arrayString.Append("\n\nCharCount: " + m_Charset.Count);
			JalbeVio.Data.IO.SaveFile(Application.dataPath + "/Resources/Localization", "CustomCharTable.xml", System.Text.Encoding.UTF8.GetBytes(arrayString.ToString()));

			// When the older single config file is found, only a warning is logged and the Font
			// folder is created; the file itself is left in place.
			if (JalbeVio.Data.IO.FileExists("..\\Documents\\Config\\FontConfigFile.bmfc"))
			{
				XKLog.Log("Warning", "A single bmfc file is no longer valid. Please use ..\\Documents\\Font\\*.bmfc instead");
				// Do not remove config file, to allow user backup before manual remove
				JalbeVio.Data.IO.CreateDirectory(Application.dataPath + "/../../Documents/Font");
			}

			UpdateBMFCFiles();
		}

		/// <summary>
		/// Adds every character of the saved table text to the charset; a missing asset leaves the
		/// charset empty.
		/// </summary>
		private void LoadCharset()
		{
			TextAsset resCharTable = Resources.Load("Localization/CustomCharTable") as TextAsset;
			
			if (resCharTable != null)
			{
				string charset = resCharTable.text;
			
				for (int i = 0; i < charset.Length; i++)
				{
					AddCharToCharset(charset[i]);
				}
			}
		}

        /// <summary>
        /// Starts with codes 1 to 255, then loads every SystemLanguage value below Unknown without
        /// English fallback, so only languages with an asset add characters. Each load clears the
        /// text table, which is why the constructor loads the real language afterwards.
        /// </summary>
        private void CreateCustomCharset()
		{
            // Add All Standard Chars
			for (int i = 1; i < 256; i++)
			{
                AddCharToCharset((char)i);
			}

			// Load Languages & Extract chars
			for (int i = 0; i < (int)(SystemLanguage.Unknown); i++)
			{
				if (LoadLanguage(((SystemLanguage)i).ToString(), false))
				{
					ExtractCharsetFromLocalizedTexts();
				}
			}
        
			// Save Charset
			SaveCharset();
        }

		private void CreateNumbersCharset()
		{
			for (char c = '0'; c <= '9'; c++)
			{
				m_Numbers.Add(c);
			}
		}

		/// <summary>
		/// Builds a new table instead of editing m_LocalizedTexts in place, because changing a
		/// Hashtable while enumerating its keys throws. Only the reshaped text is kept; both
		/// diacritic strings are dropped.
		/// </summary>
		private void TransformArabicStrings()
		{
			Hashtable htNewTable = new Hashtable();
			foreach (string key in m_LocalizedTexts.Keys)
			{
				string[] transformedString = TransformArabicString((string)m_LocalizedTexts[key], false);
				htNewTable.Add(key, transformedString[0]);
			}
			m_LocalizedTexts = htNewTable;
		}

		private static string ReverseStringCharacters(string str)
		{
			string inverted = "";
			for (int i = str.Length - 1; i >= 0; i--)
			{
				inverted += str[i];
			}
			return inverted;
		}

		/// <summary>
		/// Splits on '\n' and joins the parts in reverse order: "a\nb\nc" becomes "c\nb\na". A
		/// string without '\n' is returned unchanged.
		/// </summary>
		private static string ReverseStringLines(string str)
		{
			string inverted = "";
			string[] substrings = str.Split('\n');
			int i = substrings.Length - 1;
			for (; i > 0; i--)
			{
				inverted += substrings[i] + '\n';
			}
			inverted += substrings[i];
			return inverted;
		}

		/// <summary>
		/// Looks in LocalizationNet's asset bundle first, then Resources, and with fallback true
		/// tries English. The table is cleared before any lookup, so a failed load leaves it empty
		/// and returns false. On success the XML is parsed into the table, Arabic entries are
		/// reshaped, m_Language is set and OnLoadLanguage fires.
		/// </summary>
		private bool LoadLanguage(string language, bool fallback)
		{
			string filename = language.ToString();
			string filecontent = null;

			m_LocalizedTexts.Clear();

            // Uses asset bundle if exist
			if (LocalizationNet.LocalizationBundle != null)
            {
				TextAsset localizedText = LocalizationNet.LocalizationBundle.LoadAsset(filename) as TextAsset;
				if (localizedText != null)
                {
					filecontent = localizedText.text;
                }
            }

			// A bundle asset that is missing or has empty text both fall through to Resources.
			if (string.IsNullOrEmpty(filecontent))
            {
				string resourcespath = "Localization/" + filename;
				TextAsset localizedText = (TextAsset)Resources.Load(resourcespath);
				if (localizedText == null)
				{
					// Without fallback, a missing asset returns false before parsing, which
					// CreateCustomCharset relies on to skip languages that have no asset.
					if (fallback == true)
					{
						// English as default
						language = "English";
						localizedText = (TextAsset)Resources.Load("Localization/" + language.ToString());
						m_Language = language;
						
						if (localizedText == null)
						{
							XKLog.Log("Errors", "Unable to find: " + resourcespath + " neither english");
							return false;
						}
						else
						{
							filecontent = localizedText.text;
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					filecontent = localizedText.text;
				}
			}

			JalbeVio.Data.SmallXmlParser parser = new JalbeVio.Data.SmallXmlParser();
			// Parse calls OnStartElement for each element, so the table is filled before the next
			// line runs.
			parser.Parse(new JalbeVio.Data.Reader(filecontent), this);
		
			TransformArabicStrings();
			
			m_Language = language;
			
			if (OnLoadLanguage != null)
			{
				OnLoadLanguage();
			}

			return true;
		}

		// UPDATE BMFC Format
		private void UpdateBMFCFiles()
		{
			bool bHasUpdated = false;
			List<string> newChars = CreateCharsFromCharset(m_Charset);
			List<string> numChars = CreateCharsFromCharset(m_Numbers);
			List<string> newFile = new List<string>();
			string[] filePathes = null;


			// Update previous bmfc format saved in document with new one
			JalbeVio.Data.IO.GetFilePathes("..\\Documents\\Font", "*.bmfc", out filePathes);
			// A null result means no files were found, and no file is touched.
			if(filePathes != null)
            {
				for(int i = 0; i < filePathes.Length; i++)
                {
					string[] content = File.ReadAllLines(filePathes[i]);
					bHasUpdated = false;
					newFile.Clear();

					for(int j = 0; j < content.Length; j++)
                    {
						// Update Chars
						if(content[j].ToLowerInvariant().StartsWith("chars=".ToLowerInvariant()))
                        {
							if (!bHasUpdated)
							{
								// Load numbers in Numbers bmfc
								if (filePathes[i].Contains("Numbers"))
								{
									newFile.AddRange(numChars);
								}
								else
								{
									newFile.AddRange(newChars);
								}
								bHasUpdated = true;
							}
							
						}
						else
                        {
							newFile.Add(content[j]);
                        }
                    }

					File.WriteAllLines(filePathes[i], newFile.ToArray());
				}
            }

			// Force Cleanup
			Misc.FreeMem(true, false, 0);
		}

		// Compress chars like 1,2,3,4,7,8,9 into 1-4,7-9
		private List<string> CreateCharsFromCharset(List<char> charset)
		{
			string str = "";
			int start = int.MinValue;
			int end = int.MinValue;
			List<string> lines = new List<string>();
			
			for (int i = 0; i < charset.Count; i++)
			{
				int currChar = charset[i];
				
				// Only the first character sets start here; afterwards start is reset each time a
				// run is closed.
				if (start == int.MinValue)
				{
					start = currChar;
				}
				
				// end holds the previous code, so equality with end + 1 means the run continues
				// and nothing is written.
				if (currChar != end + 1)
				{
					PushCharsToList(lines, ref str);
					
					if (start != end)
					{
						// Skips the first iteration, where end is still int.MinValue and no run
						// has been closed yet.
						if (end != int.MinValue)
						{
							str += start.ToString(CultureInfo.InvariantCulture)
								+ "-" + end.ToString(CultureInfo.InvariantCulture);
							start = currChar;
						}
					}
					else
					{
						str += start.ToString(CultureInfo.InvariantCulture);
						start = currChar;
					}
				}
				
				// Last iteration
				if (i == charset.Count - 1)
				{
					PushCharsToList(lines, ref str);
					if (start != currChar)
					{
						str += start.ToString(CultureInfo.InvariantCulture)
							+ "-" + currChar.ToString(CultureInfo.InvariantCulture);
					}
					else
					{
						str += start.ToString(CultureInfo.InvariantCulture);
					}
					PushCharsToList(lines, ref str);
				}
				
				end = currChar;
			}
			
			return lines;
		}

		/// <summary>
		/// Adds str as one chars= line and empties it; an empty str adds nothing, so repeated calls
		/// are harmless.
		/// </summary>
		private void PushCharsToList(List<string> lst, ref string str)
		{
			if (str.Length > 0)
			{
				lst.Add("chars=" + str);
				str = "";
			}
		}

        /// <summary>
        /// Returns true when the ID exists, even if its text is empty. With DefaultString, an
        /// unknown ID "X" gives s_MissingKeyString formatted with "X", while a known but empty ID
        /// gives s_MissingValueString instead. With KeepEmpty the result is "". This overload never
        /// logs unknown IDs.
        /// </summary>
        public static bool GetLocalizedText(string textId, out string localizedText)
        {
			bool ret = false;
			localizedText = "";

            if (Contains(textId, false))
            {
                localizedText = (string)s_Instance.m_LocalizedTexts[ textId ];
				ret = true;
            }

			if(ret)
			{
				if(string.IsNullOrEmpty(localizedText))
				{
					switch(s_MissingCase)
					{
					case EMissingTextBehaviour.KeepEmpty:
						break;
					case EMissingTextBehaviour.DisplayKey:
						localizedText = textId;
						break;
					case EMissingTextBehaviour.DefaultString:
						localizedText = string.Format(s_MissingValueString, textId);
						break;
					}
				}
			}
			else if(string.IsNullOrEmpty(localizedText))
			{
				switch(s_MissingCase)
				{
				case EMissingTextBehaviour.KeepEmpty:
					break;
				case EMissingTextBehaviour.DisplayKey:
					localizedText = textId;
					break;
				case EMissingTextBehaviour.DefaultString:
					localizedText = string.Format(s_MissingKeyString, textId);
					break;
				}
			}

			return ret; 
        }

		public static string GetLocalizedText(string textId)
		{
			string rslt;
			GetLocalizedText(textId, out rslt);
			return rslt;
		}

		/// <summary>
		/// Logs unknown IDs when s_LogCheckValidity is set; use the two-argument overload with
		/// false for silent checks.
		/// </summary>
		public static bool Contains(string textId)
		{
			return Contains(textId, true);
		}

        public static bool Contains(string textId, bool log)
        {
			CheckInstance();
            if (s_Instance != null && s_Instance.m_LocalizedTexts.Contains(textId))
            {
                return true;
            }
			
			if (log)
			{
				if (s_LogCheckValidity)
				{
					XKLog.Log("Error", "Unknown text ID : " + textId);
				}
			}

            return false;
        }

        /// <summary>
        /// True for codes in three half-open ranges: 0x600–0x6FF, 0x750–0x77F and 0x8A0–0x8FF.
        /// </summary>
        public static bool IsArabic(char c)
        {
			return (c >= (char)0x600 && c < (char)0x700) || (c >= (char)0x750 && c < (char)0x780) || (c >= (char)0x8A0 && c < (char)0x900);
        }

        /// <summary>
        /// Uses the enum name as the asset name, for example SystemLanguage.French loads
        /// "Localization/French".
        /// </summary>
        public static bool LoadLanguage(SystemLanguage language)
        {
			return LoadLanguage(language.ToString());
        }

		/// <summary>
		/// Always allows the English fallback.
		/// </summary>
		public static bool LoadLanguage(string language)
		{
            CheckInstance();

			if (s_Instance != null)
			{
				return s_Instance.LoadLanguage(language, true);
			}
			
			return false;
		}

		/// <summary>
		/// Does nothing outside the editor; in the editor it saves and updates the bmfc files after
		/// every call, even when all characters were already present.
		/// </summary>
		public static void PushToCharset(char [] chars)
		{
			CheckInstance();

			if (s_Instance == null || s_Instance.m_IsEditor == false)
			{
				return;
			}

			for (int i = 0; i < chars.Length; i++)
			{
                s_Instance.AddCharToCharset(chars[i]);
			}
			s_Instance.SaveCharset();
		}

		#region IContentHandler

		public void OnStartParsing(JalbeVio.Data.SmallXmlParser parser)
		{
			
		}

        /// <summary>
        /// The document has been completly parsed.
        /// </summary>
        /// <param name="parser">Source parser.</param>
        public void OnEndParsing(JalbeVio.Data.SmallXmlParser parser)
        {

        }

        /// <summary>
        /// Only "Text" elements are read, and the attributes are taken by position: the first is
        /// the ID and the second the text, whatever their names. The cleaning steps run in order:
        /// character replacement, line breaks, non-breaking spaces, then trimming. A duplicate ID
        /// keeps the first text and logs an error.
        /// </summary>
        public void OnStartElement(string name, JalbeVio.Data.SmallXmlParser.IAttrList attrs)
		{
			if(name == "Text")
            {
				string textId = attrs.GetValue(0);
				string localizedText = attrs.GetValue(1);
				if (textId != null && localizedText != null)
				{
					List<char> chars = new List<char>(localizedText);
					CleanSpecialChars(chars);
					ForceEndLine(chars);
					ReplaceNonBreakableSpaces(chars);
					localizedText = new string(chars.ToArray());
					localizedText = Trim(localizedText);

					if (!m_LocalizedTexts.Contains(textId))
					{
						m_LocalizedTexts.Add(textId, localizedText);
					}
					else
					{
						XKLog.Log("Errors", "You have entered the same entry twice: " + textId);
					}
				}
				else
				{
					XKLog.Log("Errors", "Some elements were not readable due to a Null pointer");
				}
			}
		}
        
        /// <summary>
        /// An Element has been completly parsed.
        /// </summary>
        /// <param name="name">Name of the Element that is being closed.</param>
        public void OnEndElement(string name)
        {

        }

        /// <summary>
        /// A processing instruction has been parsed.
        /// </summary>
        /// <param name="name">The name of the processing instruction.</param>
        /// <param name="text">The body of the text</param>
        public void OnProcessingInstruction( string name, string text )
        {

        }

        /// <summary>
        /// Content has been parsed.
        /// </summary>
        /// <param name="text">The Raw text.</param>
        public void OnChars(string text)
        {

        }

        /// <summary>
        /// Whitespace that is not in the root element is found.
        /// </summary>
        /// <param name="text">The Raw text.</param>
        public void OnIgnorableWhitespace(string text)
        {

        }
		#endregion

		#region ARABIC
		/// <summary>
		/// For each base letter, finds the nearest non-diacritic neighbours on both sides. The
		/// letter joins forward if the next one is not punctuation, and backward if the previous
		/// one is not punctuation, not a letter that never joins forward, and not the form produced
		/// for 1569. It then picks medial, initial, final or isolated. A diacritic adds itself to
		/// the second string and the diacritic after it, or a placeholder, to the third, consuming
		/// that second diacritic.
		/// </summary>
		static private string[] CheckCharPosition(string coranVerse)
		{
			char[] chars = coranVerse.ToCharArray();
			string convertedString = "";
			string diacriticString = "";
			string firstDiacriticPosition = "";
			for (int i = 0; i < chars.Length; ++i)
			{
				char nextChar = '\0';
				char currcharacter = chars[i];
				char nextCharacter = '\0';
				char prevprevCharacter = '\0';
				int nextCharacterIndex = -1;
				bool hasNextChar = false;
				bool hasPrevChar = false;
				int j = i + 1;
				int k = i - 1;
				while (j < chars.Length && IsDiacritic(chars[j])) { j++; }
				if (j < chars.Length)
				{
					hasNextChar = !IsPunctuation(chars[ j ]);
					nextCharacter = chars[ j ];
					nextCharacterIndex = j;
				}
				while (k >= 0 && IsDiacritic(chars[k])) { k-- ;}
				if (k >= 0)
				{
					hasPrevChar = !IsPunctuation(chars[k]) && !IsLastChar(chars[k]);
					// The last converted char is compared with the form GiveMyCharBack returns for
					// 1569, which blocks joining after it.
					if (convertedString.Length > 0 & hasPrevChar)
					{
						hasPrevChar = !(convertedString[convertedString.Length - 1] == (char)65152);
					}
					prevprevCharacter = chars[k];
				}
				if (i < chars.Length - 1)
				{
					nextChar = chars[i + 1];
				}
				if(IsDiacritic(currcharacter))
				{
					diacriticString += currcharacter.ToString();
					if (IsDiacritic(nextChar))
					{
						firstDiacriticPosition += nextChar.ToString();
						i++;
					}
                    else
                    {
						firstDiacriticPosition += "⌂";
                    }
				}
                else
                {
					// Zero marks an alef already merged into a lam ligature; it is skipped before
					// any placeholder is added, so the pair counts once in the diacritic strings.
					if (currcharacter == '\0')
					{
						continue;
					}
					// A base letter adds placeholders only when no diacritic follows; otherwise
					// the following diacritic fills both strings.
					if(IsDiacritic(nextChar) == false)
                    {
						diacriticString += "⌂";
						firstDiacriticPosition += "⌂";
                    }
					// A lam followed, past any diacritics, by one of the four alef codes becomes a
					// single ligature. It takes its isolated form when the previous letter is a
					// non-joining letter, whitespace or the string start, and its joined form
					// otherwise.
					if (currcharacter == (char)1604)
					{
						bool isLamAlefIsolated = (prevprevCharacter == ' '
						                          || prevprevCharacter == '\n'
						                          || prevprevCharacter == 0);
						switch(nextCharacter)
						{
						case (char)1575: // Alef simple
							convertedString += LamAlef((char)65275, IsLastChar(prevprevCharacter)
							                           || isLamAlefIsolated || char.IsWhiteSpace(prevprevCharacter)).ToString(); // ﻻ
							// Zeroing the alef makes the later pass skip it; when it sits right
							// after the lam, ++i skips it directly.
							chars[nextCharacterIndex] = '\0';
							if (nextCharacterIndex == i + 1) { ++i; }
							continue;
						case (char)1573: // Alef alif
							convertedString += LamAlef((char)65273, IsLastChar(prevprevCharacter)
							                           || isLamAlefIsolated || char.IsWhiteSpace(prevprevCharacter)).ToString(); // ﻹ
							chars[nextCharacterIndex] = '\0';
							if (nextCharacterIndex == i + 1) { ++i; }
							continue;
						case (char)1571: // Alef fatha
							convertedString += LamAlef((char)65271, IsLastChar(prevprevCharacter)
							                           || isLamAlefIsolated || char.IsWhiteSpace(prevprevCharacter)).ToString(); // ﻷ
							chars[nextCharacterIndex] = '\0';
							if (nextCharacterIndex == i + 1) { ++i; }
							continue;
						case (char)1570: // Alef dam
							convertedString += LamAlef((char)65269, IsLastChar(prevprevCharacter)
							                           || isLamAlefIsolated || char.IsWhiteSpace(prevprevCharacter)).ToString(); // ﻵ
							chars[nextCharacterIndex] = '\0';
							if (nextCharacterIndex == i + 1) { ++i; }
							continue;
						}
					}

					if (hasNextChar && hasPrevChar)
					{
						convertedString += GiveMyCharBack(chars[i], ECharSituation.eMedial).ToString();
					}
					else if (hasNextChar)
					{
						convertedString += GiveMyCharBack(chars[i], ECharSituation.eInitial).ToString();
					}
					else if (hasPrevChar)
					{
						convertedString += GiveMyCharBack(chars[i], ECharSituation.eFinal).ToString();
					}
					else
					{
						convertedString += GiveMyCharBack(chars[i], ECharSituation.eIsolated).ToString();
					}
				}
			}
			return new string[3]{convertedString, diacriticString, firstDiacriticPosition};
		}
		
		/// <summary>
		/// The joined form is the next code point: 65275 stays 65275 when isolated and becomes
		/// 65276 otherwise.
		/// </summary>
		static private char LamAlef(char b, bool isIsolated)
		{
			if(isIsolated)
			{
				return b;
			}
			else
			{
				return (char)((int)b + 1);
			}
		}
		
		/// <summary>
		/// Anything outside 1536–1667 counts as punctuation, including spaces, digits and Latin
		/// letters, so letters next to them do not join; inside that range only the three listed
		/// marks count.
		/// </summary>
		static private bool IsPunctuation(char c)
		{
			if (c >= 1536 && c <=1667)
			{
				switch (c)
				{
				case (char)1567:	// ؟
				case (char)1548:	// ،
				case (char)1563:	// ؛
					return true;
				default:
					return false;
				}
			}
			else
			{
				return true;
			}
		}
		
		/// <summary>
		/// The nine listed codes are treated as marks that sit on a letter; neighbour searches skip
		/// over them.
		/// </summary>
		static private bool IsDiacritic(char c)
		{
			if (c == (char)1611 || c == (char)1612 || c == (char)1613 || c == (char)1614 ||
			    c == (char)1615 || c == (char)1616 || c == (char)1617 || c == (char)1618 ||
			    c == (char)1648)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Maps a base letter to its form for the situation, for example 1576 gives 65169
		/// initially, 65170 medially and 65168 finally. Letters with only a final/medial branch
		/// never join forward and use one form for both. Unlisted letters, and most letters when
		/// isolated, come back unchanged; 1569 is the only one changed in isolated and initial
		/// position.
		/// </summary>
		static private char GiveMyCharBack(char isolateChar, ECharSituation situation)
		{
			char c = isolateChar;
			
			if (isolateChar == (char)1570)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65154; // ﺂ
				}
			}
			
			if (isolateChar == (char)1571)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65156; // ﺄ
				}
			}
			
			if (isolateChar == (char)1572)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65158; // ﺆ
				}
			}
			
			if (isolateChar == (char)1573)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65160; // ﺈ
				}
			}
			
			if (isolateChar == (char)1574)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65163; // ﺋ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65164; // ﺌ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65162; // ﺊ
				}
			}
			
			if (isolateChar == (char)1575)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65166; // ﺎ
				}
			}
			
			if (isolateChar == (char)1576)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65169; // ﺑ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65170; // ﺒ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65168; // ﺐ
				}
			}
			
			if (isolateChar == (char)1577)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65172; // ﺔ
				}
			}
			
			if (isolateChar == (char)1578)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65175; // ﺗ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65176; // ﺘ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65174; // ﺖ
				}
			}
			
			if (isolateChar == (char)1579)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65179; // ﺛ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65180; // ﺜ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65178; // ﺚ
				}
			}
			
			if (isolateChar == (char)1580)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65183; // ﺟ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65184; // ﺠ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65182; // ﺞ
				}
			}
			
			if (isolateChar == (char)1581)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65187; // ﺣ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65188; // ﺤ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65186; // ﺢ
				}
			}
			
			if (isolateChar == (char)1582)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65191; // ﺧ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65192; // ﺨ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65190; // ﺦ
				}
			}
			
			if (isolateChar == (char)1583)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65194; // ﺪ
				}
			}
			
			if (isolateChar == (char)1584)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65196; // ﺬ
				}
			}
			
			if (isolateChar == (char)1585)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65198; // ﺮ
				}
			}
			
			if (isolateChar == (char)1586)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65200; // ﺰ
				}
			}
			
			if (isolateChar == (char)1587)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65203; // ﺳ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65204; // ﺴ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65202; // ﺲ
				}
			}
			
			if (isolateChar == (char)1588)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65207; // ﺷ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65208; // ﺸ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65206; // ﺶ
				}
			}
			
			if (isolateChar == (char)1589)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65211; // ﺻ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65212; // ﺼ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65210; // ﺺ
				}
			}
			
			if (isolateChar == (char)1590)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65215; // ﺿ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65216; // ﻀ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65214; // ﺾ
				}
			}
			
			if (isolateChar == (char)1591)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65219; // ﻃ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65220; // ﻄ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65218; // ﻂ
				}
			}
			
			if (isolateChar == (char)1592)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65223; // ﻇ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65224; // ﻈ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65222; // ﻆ
				}
			}
			
			if (isolateChar == (char)1593)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65227; // ﻋ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65228; // ﻌ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65226; // ﻊ
				}
			}
			
			if (isolateChar == (char)1594)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65231; // ﻏ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65232; // ﻐ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65230; // ﻎ
				}
			}
			
			// skip 1595 to 1600
			if (isolateChar == (char)1601)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65235; // ﻓ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65236; // ﻔ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65234; // ﻒ
				}
			}
			
			if (isolateChar == (char)1602)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65239; // ﻗ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65240; // ﻘ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65238; // ﻖ
				}
			}
			
			if (isolateChar == (char)1603)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65243; // ﻛ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65244; // ﻜ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65242; // ﻚ
				}
			}
			
			if (isolateChar == (char)1604)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65247; // ﻟ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65248; // ﻠ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65246; // ﻞ
				}
			}
			
			if (isolateChar == (char)1605)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65251; // ﻣ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65252; // ﻤ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65250; // ﻢ
				}
			}
			
			if (isolateChar == (char)1606)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65255; // ﻧ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65256; // ﻨ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65254; // ﻦ
				}
			}
			
			if (isolateChar == (char)1607)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65259; // ﻫ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65260; // ﻬ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65258; // ﻪ
				}
			}
			
			if (isolateChar == (char)1608)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65262; // ﻮ
				}
			}
			
			if (isolateChar == (char)1609)
			{
				if (situation == ECharSituation.eFinal || situation == ECharSituation.eMedial)
				{
					c = (char)65264; // ﻰ
				}
			}
			
			if (isolateChar == (char)1569)
			{
				if (situation == ECharSituation.eIsolated || situation == ECharSituation.eInitial)
				{
					c = (char)65152; // ﺀ
				}
			}
			
			if (isolateChar == (char)1610)
			{
				if (situation == ECharSituation.eInitial)
				{
					c = (char)65267; // ﻳ
				}
				else if (situation == ECharSituation.eMedial)
				{
					c = (char)65268; // ﻴ
				}
				else if (situation == ECharSituation.eFinal)
				{
					c = (char)65266; // ﻲ
				}
			}
			
			if (isolateChar == (char)1757)
			{
				return (char)1757;
			}
			else
			{
				return c;
			}
		}

		/// <summary>
		/// Letters, in base and shaped forms, that do not join the letter after them; a letter
		/// following one of them is not given a form joined to its left.
		/// </summary>
		static bool IsLastChar(char c)
		{
			switch(c)
			{
			case (char)1575: // Alef
			case (char)65166: // Alef
			case (char)1570: // Alef
			case (char)1571: // Alef
			case (char)1573: // Alef
			case (char)65160: // Alef
			case (char)1609: // Alef maksura
			case (char)65264: // Alef maksura
			case (char)1572: // Waw hamza
			case (char)65158: // Waw hamza
			case (char)1608: // Waw
			case (char)65262: // Waw
			case (char)1577: // Teh marbuta
			case (char)65172: // Teh marbuta
			case (char)1583: // Dal
			case (char)65194: // Dal
			case (char)1584: // Zal
			case (char)65196: // Zal
			case (char)1585: // Ra
			case (char)65198: // Ra
			case (char)1586: // Zi
			case (char)65200: // Zi
				return true;
			default:
				return false;
			}
		}
		#endregion
		#region Refine Text
		/// <summary>
		/// Walks backwards so removing or inserting at i only shifts characters already visited.
		/// The ellipsis becomes three dots, the quotes become ASCII quotes, and dash-like marks
		/// become '-'. A code 92 character followed by 't' becomes a tab, for example [a, 92, t, b]
		/// gives [a, tab, b].
		/// </summary>
		static void CleanSpecialChars(List<char> str)
		{
			bool previousIsWhiteCharacter = false;
			for (int i = str.Count - 1; i >= 0; i--)
			{
				switch (Convert.ToInt32(str[i]))
				{
				// chars like "..."
				case 8230:
					str.RemoveAt(i);
					str.InsertRange(i, "...");
					break;
				// chars like '
				case 8217:
					str[i] = '\'';
					break;
				// chars like "
				case 8220:
				case 8221:
					str[i] = '"';
					break;
				case 8211: // – / en dash
				case 1645: // ــ / Tatweel for Arabic (long '–' to stretch arabic char)
					str[i] = '-';
					break;
				case 92:
					if (i < str.Count - 1 && str[i + 1] == 't')
					{
						str.RemoveAt(i);
						str[i] = '\t';
					}
					break;
				}
				
				// When enabled, a run of spaces keeps only its rightmost space, because the scan
				// is backwards and every space found left of the first one is removed.
				if (s_CleanMultiWhiteSpace)
				{
					if (str[i] == ' ')
					{
						if (previousIsWhiteCharacter)
						{
							str.RemoveAt(i);
						}
						else
						{
							previousIsWhiteCharacter = true;
						}
					}
					else
					{
						previousIsWhiteCharacter = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Turns code 92 followed by 'n', and '§', into '\n' and removes spaces on both sides of
		/// it. For "ab  " + 92 + "n  cd", the pair becomes '\n' at index 4, two spaces to its right
		/// and two to its left are removed, and i drops by 2 to stay on the newline, giving
		/// "ab\ncd".
		/// </summary>
		static void ForceEndLine(List<char> str)
		{
			for (int i = str.Count - 1; i >= 0; i--)
			{
				var c = Convert.ToInt32(str[i]);
				if (c == 92)
				{
					if (i < str.Count - 1 && str[i + 1] == 'n')
					{
						str.RemoveAt(i);
						str[i] = '\n';
						RemoveRightWhiteSpace(i+1, str);
						i -= RemoveLeftWhiteSpace(i-1, str);
					}
				}
				// Old macro key '§'
				else if (c == 167)
				{
					str[i] = '\n';
					RemoveRightWhiteSpace(i+1, str);
					i -= RemoveLeftWhiteSpace(i-1, str);
				}
			}
		}
		
		/// <summary>
		/// Counts spaces leftwards from idx, removes them and returns the count so the caller can
		/// move its index; a negative idx removes nothing. Only ' ' is removed, not tabs.
		/// </summary>
		static int RemoveLeftWhiteSpace(int idx, List<char> str)
		{
			int removeCount = 0;
			while (idx >= 0 && str[idx] == ' ')
			{
				removeCount++;
				idx--;
			}
			if (removeCount > 0)
			{
				str.RemoveRange(idx+1, removeCount);
			}
			return removeCount;
		}
		
		/// <summary>
		/// Removes the run of spaces starting at idx; idx at or past the end removes nothing.
		/// </summary>
		static int RemoveRightWhiteSpace(int idx, List<char> str)
		{
			int idxStart = idx;
			int removeCount = 0;
			while (idx < str.Count && str[idx] == ' ')
			{
				removeCount++;
				idx++;
			}
			if (removeCount > 0)
			{
				str.RemoveRange(idxStart, removeCount);
			}
			return removeCount;
		}
		
		/// <summary>
		/// A space right before any of the first five listed codes, or right after '-' or '«',
		/// becomes U+00A0 so a line cannot break there. Trim, which runs afterwards, does not
		/// remove U+00A0.
		/// </summary>
		static void ReplaceNonBreakableSpaces(List<char> str)
		{
			char c;
			for (int i = str.Count - 1; i >= 0; i--)
			{
				c = str[i];
				
				switch (Convert.ToInt32(c))
				{
				case 33:
				case 58:
				case 59:
				case 63:
				case 187:
					if (i > 0 && str[i - 1] == ' ')
					{
						str[i - 1] = '\u00A0';
					}
					break;
				case 45: // '-'
				case 171: // '«'
					if (i < str.Count - 1 && str[i + 1] == ' ')
					{
						str[i + 1] = '\u00A0';
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Removes only newlines, tabs and plain spaces from both ends.
		/// </summary>
		static string Trim(string str)
		{
			return str.Trim('\n', '\t', ' ');
		}
		#endregion
	}
}
