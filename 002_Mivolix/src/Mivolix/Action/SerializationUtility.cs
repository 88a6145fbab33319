using System;
using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Action
{
    /// <summary>
    /// Helpers for hand-written IXmlSerializable reading and writing.
    /// </summary>
    static class SerializationUtility
    {
        public static void WriteBooleanElement(XmlWriter writer, string elementName, bool value)
        {
            writer.WriteStartElement(elementName);
            writer.WriteValue(value);
            writer.WriteEndElement();
        }


        public static void SkipElement(XmlReader reader)
        {
            reader.Skip();
        }

        /// <summary>
        /// Dispatches each child element of rootName to its handler and skips unknown ones. Each
        /// handler must advance the reader past its element, or the loop never moves on.
        /// </summary>
        public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> nodeTable,string rootName)
        {
            int startDepth = reader.Depth;
            // An empty root such as <root/> has no end tag, and reading past it ends the parse.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            // Checked first, so a root with no children ends at its own end tag.
            while (startDepth != reader.Depth || reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(rootName))
            {
                if (nodeTable.ContainsKey(reader.Name))
                {
                    nodeTable[reader.Name]();
                }
                else
                {
                    SkipElement(reader);
                }
                // Stops on end of input, so a truncated document just ends the parse and the
                // closing tag is not consumed.
                if (reader.EOF)
                {
                    return;
                }
            }
            reader.ReadEndElement();
        }
    }
}
