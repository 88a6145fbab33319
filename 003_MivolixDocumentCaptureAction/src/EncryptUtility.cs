using System;
using System.Security.Cryptography;
using System.Xml;

namespace Mivolix.Action
{
    /// <summary>
    /// The reading side that only PicasaAction uses, beside the EncryptUtility it links.
    /// </summary>
    partial class EncryptUtility
    {
        public enum SymmetricAlgorithmType
        {
            Des
        }

        /// <summary>
        /// Returns a reader for an element that WriteEncodeTextToXml wrote: an empty element reads
        /// back empty, and a text that was written as it is (encryption failed) is returned as it
        /// is. WriteEncodeTextToXml has one cipher, so that is the one read back whatever the type.
        /// </summary>
        public static XmlElementProcessor CreateDecryptTextReaderProcessor(string password, SymmetricAlgorithmType type)
        {
            return delegate(XmlReader reader)
            {
                string text = reader.ReadElementContentAsString();
                if (text.Length == 0)
                {
                    return text;
                }
                try
                {
                    return DecryptString(text, password);
                }
                catch (CryptographicException)
                {
                    return text;
                }
                catch (FormatException)
                {
                    return text;
                }
            };
        }
    }
}
