/*
 * Encrypts and decrypts files and strings with RijndaelManaged at its default sizes, using a key
 * and IV derived only from a password. Because the salt and the iteration count are fixed, the
 * same password always gives the same key and IV, so each Decrypt method reverses its Encrypt
 * counterpart given only the password. Strings are UTF-8 encoded before encryption and carried as
 * Base64 text. WriteEncodeTextToXml builds on EncryptString to write an XML element whose text is
 * encrypted when possible.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.IO;

namespace Mivolix.Action
{
    partial class EncryptUtility
    {
        /// <summary>
        /// Uses PBKDF2 (Rfc2898DeriveBytes) with 1000 iterations. The key and the IV are
        /// consecutive bytes of one derived stream. With the defaults of a 256-bit key and a
        /// 128-bit block, the key is the first 32 bytes and the IV the next 16. Swapping the two
        /// GetBytes calls would change both values, and existing data would no longer decrypt.
        /// </summary>
        private static void getKeyIV(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            byte[] salt = Encoding.UTF8.GetBytes(StringTable.aa(2041195060));

            Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, salt);
            deriveBytes.IterationCount = 1000;

            key = deriveBytes.GetBytes(keySize / 8);
            iv = deriveBytes.GetBytes(blockSize / 8);
        }

        /// <summary>
        /// The output file is created or overwritten, and the input is read in chunks of 1024
        /// bytes. Leaving the CryptoStream's using block writes the final padded block before
        /// fsCrypt closes. With the default PKCS7 padding, output is rounded up to the next 16
        /// bytes, with a whole extra block on exact multiples: 1000 bytes become 1008, and 1024
        /// become 1040.
        /// </summary>
        public static void EncryptFile(string inputFile, string outputFile, string password)
        {
            using (RijndaelManaged myRijndaelManaged = new RijndaelManaged())
            {
                byte[] key, iv;
                getKeyIV(password, myRijndaelManaged.KeySize, out key, myRijndaelManaged.BlockSize, out iv);

                myRijndaelManaged.Key = key;
                myRijndaelManaged.IV = iv;
                using (FileStream fsCrypt = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
                {
                    ICryptoTransform encryptor = myRijndaelManaged.CreateEncryptor();
                    using (CryptoStream cryptoStream = new CryptoStream(fsCrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (FileStream fsIn = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
                        {
                            byte[] data = new byte[1024];
                            int read;
                            while ((read = fsIn.Read(data, 0, data.Length)) > 0)
                            {
                                cryptoStream.Write(data, 0, read);
                            }
                        }
                    }
                    encryptor.Dispose();
                }
            }
        }

        /// <summary>
        /// The output file is created before any data is decrypted. A wrong password or damaged
        /// input usually shows up as a CryptographicException for bad padding during the final
        /// reads, not at the start.
        /// </summary>
        public static void DecryptFile(string inputFile, string outputFile, string password)
        {
            using (RijndaelManaged myRijndaelManaged = new RijndaelManaged())
            {
                byte[] key, iv;
                getKeyIV(password, myRijndaelManaged.KeySize, out key, myRijndaelManaged.BlockSize, out iv);

                myRijndaelManaged.Key = key;
                myRijndaelManaged.IV = iv;
                using (FileStream fsCrypt = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
                {
                    ICryptoTransform decryptor = myRijndaelManaged.CreateDecryptor();
                    CryptoStream cryptoStream = new CryptoStream(fsCrypt, decryptor, CryptoStreamMode.Read);
                    using (FileStream fsOut = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
                    {
                        byte[] data = new byte[1024];
                        int read;
                        while ((read = cryptoStream.Read(data, 0, data.Length)) > 0)
                        {
                            fsOut.Write(data, 0, read);
                        }
                        cryptoStream.Close();
                        decryptor.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The input must be Base64 produced by EncryptString with the same password. Other text
        /// makes Convert.FromBase64String throw FormatException before any decryption.
        /// </summary>
        internal static string DecryptString(string input, string password)
        {
            using (RijndaelManaged myRijndaelManaged = new RijndaelManaged())
            {
                byte[] key, iv;
                getKeyIV(password, myRijndaelManaged.KeySize, out key, myRijndaelManaged.BlockSize, out iv);

                myRijndaelManaged.Key = key;
                myRijndaelManaged.IV = iv;
                byte[] inputData = Convert.FromBase64String(input);
                using (MemoryStream msInput = new MemoryStream(inputData))
                {
                    ICryptoTransform decryptor = myRijndaelManaged.CreateDecryptor();
                    CryptoStream cryptoStream = new CryptoStream(msInput, decryptor, CryptoStreamMode.Read);
                    using (StreamReader sr = new StreamReader(cryptoStream, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// ToArray is called after the CryptoStream has been disposed, so the final padded block is
        /// already in msCrypt. Calling ToArray inside that using block would lose it. For example,
        /// 5 ASCII characters give 5 bytes, which pad to 16 bytes and then 24 Base64 characters.
        /// </summary>
        public static string EncryptString(string inputString, string password)
        {
            using (RijndaelManaged myRijndaelManaged = new RijndaelManaged())
            {
                byte[] key, iv;
                getKeyIV(password, myRijndaelManaged.KeySize, out key, myRijndaelManaged.BlockSize, out iv);

                myRijndaelManaged.Key = key;
                myRijndaelManaged.IV = iv;
                using (MemoryStream msCrypt = new MemoryStream())
                {
                    ICryptoTransform encryptor = myRijndaelManaged.CreateEncryptor();
                    using (CryptoStream cryptoStream = new CryptoStream(msCrypt, encryptor, CryptoStreamMode.Write))
                    {
                        byte[] input = Encoding.UTF8.GetBytes(inputString);
                        using (MemoryStream msIn = new MemoryStream(input))
                        {
                            byte[] data = new byte[1024];
                            int read;
                            while ((read = msIn.Read(data, 0, data.Length)) > 0)
                            {
                                cryptoStream.Write(data, 0, read);
                            }
                        }
                    }
                    encryptor.Dispose();
                    return Convert.ToBase64String(msCrypt.ToArray());
                }
            }
        }

        /// <summary>
        /// Empty text is written as an empty element without encryption. If encryption throws
        /// CryptographicException, the plain text is written instead. A null text throws at the
        /// Length check.
        /// </summary>
        public static void WriteEncodeTextToXml(XmlWriter writer, string element, string text, string password)
        {
            if (text.Length == 0)
            {
                writer.WriteElementString(element, text);
            }
            else
            {
                try
                {
                    writer.WriteElementString(element, EncryptString(text, password));
                }
                catch (CryptographicException)
                {
                    writer.WriteElementString(element, text);
                }
            }
        }
    }
}
