using System;
using System.Xml.Serialization;
using System.IO;
using Mivolix.DocumentCapture.Action;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the Google Photos upload action for the one type id it recognises, restoring its
    /// settings from an XML file written by PicasaActionImpl.Save.
    /// </summary>
    public class PicasaActionFactory : IActionFactory
    {
        private readonly Guid m_TypeId = new Guid(StringTable.Get(1299738987));

        #region IActionFactory Members

        public virtual bool IsSupportedType(Guid typeId)
        {
            return typeId == m_TypeId;
        }

        /// <summary>
        /// Returns null for an unsupported type id; otherwise the file must hold XML that
        /// PicasaActionImpl.ReadXml accepts.
        /// </summary>
        public virtual IAction Create(Guid typeId, string fileName)
        {
            if (!IsSupportedType(typeId))
            {
                return null;
            }

            XmlSerializer xs = new XmlSerializer(typeof(PicasaActionImpl));
            using (StreamReader sr = new StreamReader(fileName))
            {
                return (PicasaActionImpl)xs.Deserialize(sr);
            }
        }

        public Guid[] GetSupportedTypeId()
        {
            return new Guid[] { m_TypeId };
        }
        #endregion
    }
}
