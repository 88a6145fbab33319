/*
 * Recognises a single action type id, built from a fixed string, and rebuilds a FacebookActionImpl
 * by XML-deserializing the file named by the caller. Any other id gives null.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using FacebookAction;

namespace Mivolix.Action
{
    public class ActionFactory : IActionFactory
    {
        /// <summary>
        /// This id is built from the same string as FacebookActionImpl.TypeId, so the factory
        /// accepts saved actions of that type.
        /// </summary>
        private readonly Guid m_TypeId = new Guid(StringTable.aa(2041195608));

        #region IActionFactory Members

        public virtual bool IsSupportedType(Guid typeId)
        {
            return typeId == m_TypeId;
        }

        /// <summary>
        /// Deserializing goes through FacebookActionImpl.ReadXml. File and XML errors are not
        /// caught here and reach the caller.
        /// </summary>
        public virtual IAction Create(Guid typeId,string fileName)
        {
            if (!IsSupportedType(typeId))
            {
                return null;
            }

            XmlSerializer xs = new XmlSerializer(typeof(Mivolix.DocumentCapture.Action.FacebookActionImpl));
            using (StreamReader sr = new StreamReader(fileName))
            {
                return (Mivolix.DocumentCapture.Action.FacebookActionImpl)xs.Deserialize(sr);
            }
        }

        public Guid[] GetSupportedTypeId()
        {
            return new Guid[] { m_TypeId };
        }
        #endregion
    }
}
