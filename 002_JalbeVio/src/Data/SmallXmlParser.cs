using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace JalbeVio.Data
{
    /// <summary>
    /// A small streaming XML parser. It reads a JalbeVio.Data.Reader and reports to an IContentHandler:
    /// elements with their attributes (in document order), text (entities and CDATA decoded), processing
    /// instructions, and whitespace. Comments and DOCTYPE are skipped. Malformed XML throws a
    /// FormatException giving the line and column.
    /// </summary>
    public class SmallXmlParser
    {
        public interface IContentHandler
        {
            void OnStartParsing(SmallXmlParser parser);
            void OnEndParsing(SmallXmlParser parser);
            void OnStartElement(string name, IAttrList attrs);
            void OnEndElement(string name);
            void OnProcessingInstruction(string name, string text);
            void OnChars(string text);
            void OnIgnorableWhitespace(string text);
        }

        public interface IAttrList
        {
            /// <summary>
            /// The value of the i-th attribute in document order; null when there is none.
            /// </summary>
            string GetValue(int i);
        }

        private sealed class AttrList : IAttrList
        {
            public readonly List<string> Names = new List<string>();
            public readonly List<string> Values = new List<string>();

            public string GetValue(int i)
            {
                return i >= 0 && i < Values.Count ? Values[i] : null;
            }
        }

        private Reader m_Reader;
        private IContentHandler m_Handler;
        private readonly Stack<string> m_OpenElements = new Stack<string>();
        private readonly StringBuilder m_Buffer = new StringBuilder();
        private int m_Line;
        private int m_Column;

        public void Parse(Reader reader, IContentHandler handler)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (handler == null) throw new ArgumentNullException("handler");
            m_Reader = reader;
            m_Handler = handler;
            m_OpenElements.Clear();
            m_Buffer.Length = 0;
            m_Line = 1;
            m_Column = 0;

            m_Handler.OnStartParsing(this);
            bool seenRoot = false;
            while (Peek() >= 0)
            {
                if (Peek() == '<')
                {
                    FlushText();
                    Read();
                    ParseMarkup(ref seenRoot);
                }
                else if (Peek() == '&')
                {
                    Read();
                    m_Buffer.Append(ReadReference());
                }
                else
                {
                    m_Buffer.Append((char)Read());
                }
            }
            FlushText();
            if (m_OpenElements.Count > 0) throw Error("missing end tag for '" + m_OpenElements.Peek() + "'");
            if (!seenRoot) throw Error("no root element");
            m_Handler.OnEndParsing(this);
        }

        #region Markup
        private void ParseMarkup(ref bool seenRoot)
        {
            int c = Peek();
            if (c == '?')
            {
                Read();
                string name = ReadName();
                SkipWhitespace();
                string text = ReadUntil("?>");
                m_Handler.OnProcessingInstruction(name, text);
            }
            else if (c == '!')
            {
                Read();
                if (TryConsume("--"))
                {
                    ReadUntil("-->");
                }
                else if (TryConsume("[CDATA["))
                {
                    if (m_OpenElements.Count == 0) throw Error("CDATA outside the root element");
                    string text = ReadUntil("]]>");
                    if (text.Length > 0) m_Handler.OnChars(text);
                }
                else if (TryConsume("DOCTYPE"))
                {
                    SkipDoctype();
                }
                else
                {
                    throw Error("unknown markup '<!'");
                }
            }
            else if (c == '/')
            {
                Read();
                string name = ReadName();
                SkipWhitespace();
                Expect('>');
                if (m_OpenElements.Count == 0 || m_OpenElements.Peek() != name)
                {
                    throw Error("unexpected end tag '" + name + "'");
                }
                m_OpenElements.Pop();
                m_Handler.OnEndElement(name);
            }
            else
            {
                if (m_OpenElements.Count == 0 && seenRoot) throw Error("more than one root element");
                seenRoot = true;
                string name = ReadName();
                AttrList attrs = new AttrList();
                while (true)
                {
                    bool spaced = SkipWhitespace();
                    int next = Peek();
                    if (next == '/')
                    {
                        Read();
                        Expect('>');
                        m_Handler.OnStartElement(name, attrs);
                        m_Handler.OnEndElement(name);
                        break;
                    }
                    if (next == '>')
                    {
                        Read();
                        m_OpenElements.Push(name);
                        m_Handler.OnStartElement(name, attrs);
                        break;
                    }
                    if (!spaced) throw Error("whitespace expected before an attribute");
                    string attrName = ReadName();
                    SkipWhitespace();
                    Expect('=');
                    SkipWhitespace();
                    if (attrs.Names.Contains(attrName)) throw Error("attribute '" + attrName + "' given twice");
                    attrs.Names.Add(attrName);
                    attrs.Values.Add(ReadAttributeValue());
                }
            }
        }

        private string ReadAttributeValue()
        {
            int quote = Read();
            if (quote != '"' && quote != '\'') throw Error("quoted attribute value expected");
            StringBuilder value = new StringBuilder();
            while (true)
            {
                int c = Read();
                if (c < 0) throw Error("unterminated attribute value");
                if (c == quote) break;
                if (c == '<') throw Error("'<' in an attribute value");
                if (c == '&') value.Append(ReadReference());
                else value.Append((char)c);
            }
            return value.ToString();
        }

        private void SkipDoctype()
        {
            int depth = 0;
            while (true)
            {
                int c = Read();
                if (c < 0) throw Error("unterminated DOCTYPE");
                if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == '>' && depth <= 0) return;
            }
        }
        #endregion

        #region Text
        private void FlushText()
        {
            if (m_Buffer.Length == 0) return;
            string text = m_Buffer.ToString();
            m_Buffer.Length = 0;
            bool whitespace = true;
            for (int i = 0; i < text.Length && whitespace; i++)
            {
                whitespace = IsWhitespace(text[i]);
            }
            if (whitespace)
            {
                m_Handler.OnIgnorableWhitespace(text);
            }
            else
            {
                if (m_OpenElements.Count == 0) throw Error("text outside the root element");
                m_Handler.OnChars(text);
            }
        }

        /// <summary>
        /// Decodes an entity or character reference; the '&amp;' is already read.
        /// </summary>
        private string ReadReference()
        {
            StringBuilder name = new StringBuilder();
            while (true)
            {
                int c = Read();
                if (c < 0) throw Error("unterminated reference");
                if (c == ';') break;
                name.Append((char)c);
                if (name.Length > 16) throw Error("reference too long");
            }
            string entity = name.ToString();
            switch (entity)
            {
                case "lt": return "<";
                case "gt": return ">";
                case "amp": return "&";
                case "quot": return "\"";
                case "apos": return "'";
            }
            if (entity.Length > 1 && entity[0] == '#')
            {
                int code;
                bool ok = entity[1] == 'x'
                    ? int.TryParse(entity.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)
                    : int.TryParse(entity.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out code);
                if (ok && code >= 0 && code <= 0x10FFFF) return char.ConvertFromUtf32(code);
            }
            throw Error("unknown reference '&" + entity + ";'");
        }
        #endregion

        #region Reading
        private int Peek()
        {
            return m_Reader.Peek();
        }

        private int Read()
        {
            int c = m_Reader.Read();
            if (c == '\n')
            {
                m_Line++;
                m_Column = 0;
            }
            else if (c >= 0)
            {
                m_Column++;
            }
            return c;
        }

        private static bool IsWhitespace(int c)
        {
            return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\uFEFF'; // a byte order mark counts as whitespace
        }

        private bool SkipWhitespace()
        {
            bool skipped = false;
            while (IsWhitespace(Peek()))
            {
                Read();
                skipped = true;
            }
            return skipped;
        }

        private static bool IsNameChar(int c, bool first)
        {
            if (c < 0) return false;
            char ch = (char)c;
            if (char.IsLetter(ch) || ch == '_' || ch == ':') return true;
            return !first && (char.IsDigit(ch) || ch == '-' || ch == '.');
        }

        private string ReadName()
        {
            if (!IsNameChar(Peek(), true)) throw Error("name expected");
            StringBuilder name = new StringBuilder();
            while (IsNameChar(Peek(), false))
            {
                name.Append((char)Read());
            }
            return name.ToString();
        }

        private void Expect(char expected)
        {
            int c = Read();
            if (c != expected) throw Error("'" + expected + "' expected");
        }

        /// <summary>
        /// Consumes word when the input continues with it. Only called where a mismatch is an error
        /// or where the words tried share no first character with what follows.
        /// </summary>
        private bool TryConsume(string word)
        {
            if (Peek() != word[0]) return false;
            for (int i = 0; i < word.Length; i++)
            {
                if (Read() != word[i]) throw Error("'" + word + "' expected");
            }
            return true;
        }

        /// <summary>
        /// The text up to terminator (consumed, not returned).
        /// </summary>
        private string ReadUntil(string terminator)
        {
            StringBuilder text = new StringBuilder();
            while (true)
            {
                int c = Read();
                if (c < 0) throw Error("'" + terminator + "' expected");
                text.Append((char)c);
                if (text.Length >= terminator.Length && EndsWith(text, terminator))
                {
                    text.Length -= terminator.Length;
                    return text.ToString();
                }
            }
        }

        private static bool EndsWith(StringBuilder text, string end)
        {
            int offset = text.Length - end.Length;
            for (int i = 0; i < end.Length; i++)
            {
                if (text[offset + i] != end[i]) return false;
            }
            return true;
        }

        private FormatException Error(string message)
        {
            return new FormatException(string.Format("SmallXmlParser: {0} (line {1}, column {2})", message, m_Line, m_Column));
        }
        #endregion
    }
}
