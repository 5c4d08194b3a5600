/*
 * Converts Hashtables to and from an XML element tree, and through MiniJson to and from JSON text.
 * ToXML appends a Hashtable element holding one Pair per entry with a non-null value, each with
 * Key and Value children tagged by a Type attribute, and StringSerializer supplies the text.
 * HashtableFromXML walks those Pair children and hands each Key and Value node to XMLParse, which
 * resolves the Type attribute, seeds an instance and lets StringSerializer fill it from the node
 * text. Nested Hashtable values recurse in both directions, so the writer and reader must keep the
 * same element names.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace JalbeVio.Data
{
    public static class CollectionSerializer
    {
        /// <summary>
        /// Serialize any non primitive class into XML object within an Hashtable data structure
        /// </summary>
        /// <param name="obj">Hashtable as Key-Value pair</param>
        /// <param name="xmlDoc">Root XmlDocument as storage</param>
        /// <param name="node">Root Xml Node</param>
        public static void ToXML(this Hashtable obj, XmlDocument xmlDoc, XmlNode node)
        {
            var xmlTable = (XmlElement)xmlDoc.CreateElement("Hashtable");
            node.AppendChild(xmlTable);

            // Count is taken from every key before XMLWrite drops pairs with a null value, so it
            // can exceed the number of Pair elements; HashtableFromXML does not read it and counts
            // child nodes instead.
            var count = xmlDoc.CreateAttribute("Count");
            count.Value = obj.Keys.Count.ToString();
            xmlTable.Attributes.Append(count);

            // Pair order follows the Hashtable's enumeration order, which is not guaranteed to be
            // insertion order.
            var pairEnum = obj.GetEnumerator();
            while (pairEnum.MoveNext())
            {
                XMLWrite(pairEnum, xmlDoc, xmlTable);
            }
        }

        public static string ToJson(this object obj, bool indent = false)
        {
            return obj.ToJson(indent, -1);
        }

        public static string ToJson(this object obj, bool indent, int decimalPrecision)
        {
            // The bool becomes MiniJson's integer indent argument, 0 when indenting and -1
            // otherwise; the one-argument overload passes -1 as decimalPrecision.
            return MiniJson.JsonEncode(obj, indent ? 0 : -1, decimalPrecision);
        }

        /// <summary>
        /// Deserialize an Hashtable from the given XML node that contains an Hashtable object node
        /// </summary>
        /// <param name="HashTableNode">Hashtable object XML Node with its Key-Value child nodes</param>
        /// <returns>Deserialized Hashtable</returns>
        public static Hashtable HashtableFromXML(this XmlNode HashTableNode)
        {
            XmlNode Table=null;
            // Accepts either the Hashtable element itself or a wrapper whose first child is taken
            // as the table, so passing the node given to ToXML works when the Hashtable element is
            // its first child; a wrapper with no children leaves Table null.
            if (HashTableNode.Name != "Hashtable")
            {
                if (HashTableNode.ChildNodes.Count > 0)
                {
                    Table = HashTableNode.FirstChild ;
                }
            }
            else
            {
                Table = HashTableNode;
            }

            if (Table != null)
            {
                var parsedTable = new Hashtable();
                // Each child is treated as a Pair with Key and Value children, and Hashtable.Add
                // throws ArgumentException if two pairs parse to equal keys.
                for (int i = 0; i < Table.ChildNodes.Count; i++)
                {
                    XmlNode key = Table.ChildNodes[i].SelectSingleNode("Key");
                    XmlNode value = Table.ChildNodes[i].SelectSingleNode("Value");
                    parsedTable.Add(XMLParse(key),XMLParse(value));
                }
                return parsedTable;
            }
            else
            {
                // After logging, Debug.Break pauses the Unity editor, and the method still returns
                // null, so callers must handle a null table.
                XKLog.LogRed("Error", "XMLNode read as Hastable "+HashTableNode.Name+" is invalid, please check it's loading way");
                Debug.Break();
            }
            return null;
        }

        public static Hashtable HashtableFromJson(this string json)
        {
            return json.HashtableFromJson(false);
        }

        public static Hashtable HashtableFromJson(this string json, bool highPrecisionNumber)
        {
            // The as cast turns any decoded result that is not a Hashtable into null instead of
            // throwing.
            return MiniJson.JsonDecode(json, highPrecisionNumber) as Hashtable;
        }

        #region XML Internal Serializer

        private static void XMLWrite(IDictionaryEnumerator pair, XmlDocument xmlDoc, XmlNode tableNode)
        {
            // Entries with a null value are not written at all, so they are lost on a round trip;
            // this check also guards the GetType call on the value below.
            if (pair.Value == null)
                return;
            var pairNode = (XmlElement)xmlDoc.CreateElement("Pair");
            tableNode.AppendChild(pairNode);

            var keyNode = (XmlElement)xmlDoc.CreateElement("Key");
            pairNode.AppendChild(keyNode);
            XmlAttribute keyType = xmlDoc.CreateAttribute("Type");
            keyType.Value = CollectionSerializer.TypeName(pair.Key.GetType());
            keyNode.Attributes.Append(keyType);
            keyNode.InnerText = StringSerializer.SerializeS(pair.Key, xmlDoc, tableNode);
            
            var valueNode = (XmlElement)xmlDoc.CreateElement("Value");
            pairNode.AppendChild(valueNode);

            XmlAttribute valueType = xmlDoc.CreateAttribute("Type");
            valueType.Value = CollectionSerializer.TypeName(pair.Value.GetType());
            valueNode.Attributes.Append(valueType);
            // For a nested Hashtable the returned string is not used as text; XMLParse later reads
            // such a value from a Hashtable child element of the Value node.
            if (pair.Value is Hashtable)
            {
                StringSerializer.SerializeS(pair.Value, xmlDoc, valueNode);
            }
            else
            {
                valueNode.InnerText = StringSerializer.SerializeS(pair.Value, xmlDoc, valueNode);
            }
        }

        /// <summary>
        /// Check the Key-Value pair type by read the included Type Attribute, and parse the XML node into an instanciated member
        /// Throw a break to the client if the read type is not supported
        /// </summary>
        /// <param name="node">XML Key or Value node</param>
        /// <returns>Deserialized Key or Value</returns>
        private static object XMLParse(XmlNode node) { return CollectionSerializer.XMLParse(node, node.GetValueType()); }

        /// <summary>
        /// Parse the XML node into an instanciated member by a given type
        /// Throw a break to the client if the given type is not supported
        /// </summary>
        /// <param name="node">XML Key or Value node</param>
        /// <param name="type">Desired Value type</param>
        /// <returns>Deserialized Key or Value</returns>
        private static object XMLParse(XmlNode node, Type type)
        {
            int idx = 0;
            object instanciatedMember = null;
            // A declared type of object defers to the node's own Type attribute through the
            // one-argument overload.
            if (type == typeof(object))
            {
                return CollectionSerializer.XMLParse(node);
            }
            else if (type == typeof(string))
            {
                // Each supported primitive and Vector3 gets a boxed default of the exact type as
                // the seed that UnSerializeS fills by ref; structs are listed explicitly because
                // GetConstructor(Type.EmptyTypes) in the fallback branch does not report a
                // parameterless constructor for them.
                instanciatedMember = (string)"";
            }
            else if (type == typeof(bool))
            {
                instanciatedMember = (bool)false;
            }
            else if (type == typeof(float))
            {
                instanciatedMember = (float)0f;
            }
            else if (type == typeof(double))
            {
                instanciatedMember = (double)0d;
            }
            else if (type == typeof(long))
            {
                instanciatedMember = (long)0L;
            }
            else if (type == typeof(int))
            {
                instanciatedMember = (int)0;
            }
            else if (type == typeof(uint))
            {
                instanciatedMember = (uint)0;
            }
            else if (type == typeof(short))
            {
                instanciatedMember = (short)0;
            }
            else if (type == typeof(byte))
            {
                instanciatedMember = (byte)0;
            }
            else if (type == typeof(Vector3))
            {
                instanciatedMember = new Vector3();
            }
            else if (type == typeof(Hashtable))
            {
                return CollectionSerializer.HashtableFromXML(node.SelectSingleNode("Hashtable"));
            }
            else
            {
                // Any other type needs a public parameterless constructor so Activator can create
                // the instance to fill; otherwise the error is logged, the editor pauses and null
                // is returned.
                if (type.GetConstructor(Type.EmptyTypes) == null)
                {
                    XKLog.LogRed("CollectionSerializer::Unserialized - Type Need to be Hardcoded, or need Constructor(void) : " + type);
                    Debug.Break();
                    return null;
                }
                else
                {
                    instanciatedMember = Activator.CreateInstance(type);
                }
            }
            StringSerializer.UnSerializeS(node.InnerText, ref idx, ref instanciatedMember);
            return instanciatedMember;
        }
        
        private static Type GetValueType(this XmlNode node)
        {
            // A missing Type attribute, or a name Misc.GetType cannot resolve, logs, breaks and
            // returns null.
            if (node.Attributes["Type"] == null)
            {
                XKLog.LogRed("CollectionSerializer::Unserialized - No type Attribute Found");
                Debug.Break();
                return null;
            }
            Type type = Misc.GetType(node.Attributes["Type"].Value);
            if (type != null)
            {
                return (Type)type;
            }
            else
            {
                XKLog.LogRed("CollectionSerializer::Unserialized - "+node.Attributes["Type"].Value+" is unsupported");
                Debug.Break();
            }
            return null;
        }

        private static string TypeName(Type type)
        {
            string assemblyName = "";
            // AssemblyQualifiedName is type, assembly, Version, Culture, PublicKeyToken separated
            // by commas; keeping the first two parts stores a name such as System.Int32 with
            // mscorlib but without version, culture or key token.
            string[] name = type.AssemblyQualifiedName.Split(',');
            if (name.Length > 2)
                assemblyName = name[0] + ", " + name[1];
            else
                assemblyName = type.AssemblyQualifiedName;
            return assemblyName;
        }

        #endregion
    }
}
