/*
 * Writes each pair as an item element holding a key element and a value element, and ReadXml
 * expects exactly that shape back. Each key and each value goes through an XmlSerializer made for
 * its own type. Neither method writes or reads past the wrapper element that the calling
 * serializer supplies.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mivolix.Action.Tools
{
    /// <summary>
    /// Dictionary that XmlSerializer can write and read, as a list of item elements holding a key
    /// and a value.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        const string ItemElement = "item";
        const string KeyElement = "key";
        const string ValueElement = "value";

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty wrapper has no end tag, so after stepping past it the method must return
            // before the loop and the final ReadEndElement.
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty)
            {
                return;
            }
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Each item must hold the key before the value, and ReadStartElement throws on any
                // other element name.
                reader.ReadStartElement(ItemElement);
                reader.ReadStartElement(KeyElement);
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement(ValueElement);
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // The indexer lets a repeated key overwrite the earlier value, and entries already
                // in the dictionary are kept.
                this[key] = value;
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag, so the outer reader continues at the next node.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement(ItemElement);
                writer.WriteStartElement(KeyElement);
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement(ValueElement);
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
