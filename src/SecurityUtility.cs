/*
 * Encrypts and decrypts bytes, strings and text files with Rijndael using a 256-bit key, CBC mode
 * and PKCS7 padding, and computes MD5 hex digests of strings and files. Instances come only from
 * the static factories. The parameterless factory derives a 32-byte key from a SHA-512 digest of a
 * fixed seed and passes it to the key overload, which reuses one algorithm object per key from a
 * static pool. Byte encryption puts a fresh IV in front of its output, and decryption reads the IV
 * back from that prefix. The string methods wrap this in UTF-8 and lowercase hex, and the file
 * methods wrap the string methods.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Reflection;
using log4net;

namespace Belrabex.Utilities
{
    /// <summary>
    /// Security utility class is used for AES256 or other algorithms encryption and decryption
    /// Only the same service instance able to decrypt and encrypt the certain data
    /// Also used for file checksum calculation due to simple interface
    /// </summary>
    public class SecurityUtility
    {
        private const Int32 _IV_BLOCK_SIZE_BIT = 128;
        private const Int32 _KEY_SIZE_BIT = 256;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Keyed by the Base64 form of the key, so every instance created with equal key bytes
        /// shares one algorithm object, including its IV property, which EncryptByteArray and
        /// DecryptByteArray overwrite on each call.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string,SymmetricAlgorithm> aesPool = new System.Collections.Generic.Dictionary<string, SymmetricAlgorithm>();

        private static readonly Byte[] seed = Encoding.ASCII.GetBytes("UHU9D0ZGJKUJGOV2PG5DJ34G65DF");

        private readonly SymmetricAlgorithm _aesEngine;

        /// <summary>
        /// Hide the constructor for SecurityUtility 
        /// </summary>
        /// <param name="symmetricAlgorithm"></param>
        private SecurityUtility(SymmetricAlgorithm symmetricAlgorithm)
        {
            _aesEngine = symmetricAlgorithm;
        }

        /// <summary>
        /// Create security utility static object, using default hardcoded key...
        /// This shoudln't be used!
        /// </summary>
        /// <returns></returns>
        public static SecurityUtility CreateSecurityUtilityObject()
        {
            // SHA-512 yields 64 bytes, and only the first 32 are copied below, which matches the
            // 256-bit key size set on the algorithm.
            HashAlgorithm hash = SHA512.Create();
            hash.TransformFinalBlock(seed, 0, seed.Length);
            byte[] hashData = hash.Hash;

            byte[] encryptionKey = new byte[32];
            Array.Copy(hashData, 0, encryptionKey, 0, encryptionKey.Length);

            return CreateSecurityUtilityObject(encryptionKey);
        }

        private static SymmetricAlgorithm CreateSymmetricAlgorithmTemplateObject()
        {
            // A 128-bit block size means a 16-byte IV, and DecryptByteArray relies on that size
            // when it splits the IV prefix off its input.
            SymmetricAlgorithm aes = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, KeySize = _KEY_SIZE_BIT, BlockSize = _IV_BLOCK_SIZE_BIT };
            return aes;
        }
        /// <summary>
        /// Create security utility object with supplied key 
        /// </summary>
        /// <param name="encryptionKey">Set key that has 
        /// 
        /// 256 bits</param>
        /// <returns></returns>
        public static SecurityUtility CreateSecurityUtilityObject(Byte[] encryptionKey)
        {
            SymmetricAlgorithm aes=null;
            string encryptionKeyAsString=Convert.ToBase64String(encryptionKey);
            // A key seen before returns its pooled algorithm; otherwise a new one is built, given
            // the key and cached. Setting Key throws for lengths the algorithm rejects, before
            // anything is added to the pool.
            if (aesPool == null || !aesPool.TryGetValue(encryptionKeyAsString, out aes))
            {
                aes = CreateSymmetricAlgorithmTemplateObject();
                aes.Key = encryptionKey;
                aesPool.Add(encryptionKeyAsString, aes);
            }
            return new SecurityUtility(aes);
        }

        /// <summary>
        /// Create the string md5 checksum for string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static String CalculateStringChecksum(String data)
        {

            // Hashes the UTF-16 little-endian bytes of the string, so the digest differs from one
            // taken over UTF-8 or ASCII bytes of the same text; each of the 16 digest bytes
            // becomes two uppercase hex digits, giving 32 characters.
            MD5 md5 = MD5.Create();
            Byte[] data_Array = Encoding.Unicode.GetBytes(data);

            StringBuilder sBuilder = new StringBuilder();

            foreach (Byte b in md5.ComputeHash(data_Array))
            {
                sBuilder.Append(b.ToString("x2").ToUpper());
            }

            return sBuilder.ToString();
        }

        /// <summary>
        /// Create the md5 checksum for file
        /// </summary>
        /// <param name="filepath">The file to calculate checksum</param>
        /// <returns></returns>
        public static String CalculateChecksum(String filepath)
        {

            MD5 md5 = MD5.Create();
            StringBuilder sBuilder = new StringBuilder();
            FileStream fs=null;
            try
            {
                fs = File.OpenRead(filepath);
                foreach (Byte b in md5.ComputeHash(fs))
                {
                    sBuilder.Append(b.ToString("x2").ToUpper());
                }
            }
            catch (Exception e)
            {
                // Open and read failures are logged at debug level and swallowed, so the method
                // returns an empty string when the file could not be opened.
                log.Debug("File:" + filepath  + " couldn't be opened" , e);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }

            return sBuilder.ToString();
        }

        public byte[] EncryptByteArray(byte[] byteArray)
        {
            // A new random IV on each call makes two encryptions of the same bytes differ; the IV
            // is read back right away so the prefix matches what the encryptor uses.
            _aesEngine.GenerateIV();
            byte[] IV = _aesEngine.IV;
            byte[] returnByteArray;
            using (ICryptoTransform enc = _aesEngine.CreateEncryptor())
            {
                returnByteArray = enc.TransformFinalBlock(byteArray, 0, byteArray.Length);
            }
            //Place the IV at the beggining
            byte[] returnByteArrayWithIV = new byte[IV.Length + returnByteArray.Length];
            // Output is the 16-byte IV followed by the ciphertext. For example, 5 input bytes pad
            // to 16 and give 32 bytes in total, while 16 input bytes gain a full padding block and
            // give 48 bytes.
            Array.Copy(IV, 0, returnByteArrayWithIV, 0, IV.Length);
            Array.Copy(returnByteArray, 0, returnByteArrayWithIV, IV.Length, returnByteArray.Length);
            return returnByteArrayWithIV;
        }

        public byte[] DecryptByteArray(byte[] byteArray)
        {
            //get the IV
            byte[] IV = new byte[_aesEngine.BlockSize / 8];

            // Input must begin with the 16-byte IV written by EncryptByteArray; a shorter array
            // makes Array.Copy throw.
            Array.Copy(byteArray, 0, IV, 0, IV.Length);
            _aesEngine.IV = IV;

            byte[] returnByteArray = new byte[byteArray.Length - IV.Length];
            using (ICryptoTransform dec = _aesEngine.CreateDecryptor())
            {
                // Only the bytes after the prefix are decrypted. A wrong key or altered data
                // usually shows up as a CryptographicException when the padding is removed.
                returnByteArray = dec.TransformFinalBlock(byteArray, IV.Length, byteArray.Length - IV.Length);
            }

            return returnByteArray;
        }

        private string _byteArrayToHex(byte[] barray)
        {
            // Convert.ToString(b, 16) gives lowercase digits with no leading zero, so padding
            // turns byte 10 into "0a" and keeps every byte at two characters.
            StringBuilder sb = new StringBuilder(barray.Length * 2);
            foreach (byte b in barray)
            {
                //hex format
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return sb.ToString();
        }

        private byte[] _hexToByteArray(string hex)
        {
            // An odd-length string gets a leading zero so the pairs line up: "abc" becomes "0abc"
            // and parses to 0x0A, 0xBC. Any non-hex pair makes Convert.ToByte throw
            // FormatException.
            if (hex.Length % 2 != 0)
                hex = "0" + hex;

            byte[] b = new byte[(hex.Length + 1) / 2];
            for (int i = 0; i < hex.Length; i += 2)
            {
                b[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return b;
        }

        public string EncryptString(string input)
        {
            string ret = input;
            // Null and empty input come back unchanged. Otherwise, for example, "hi" gives 2 UTF-8
            // bytes, 16 IV bytes plus 16 cipher bytes, and 64 hex characters.
            if (input != null && !input.Equals(String.Empty))
            {
                byte[] arrBytesInput = Encoding.UTF8.GetBytes(input);
                byte[] arrBytesOutput = EncryptByteArray(arrBytesInput);
                ret = _byteArrayToHex(arrBytesOutput);
            }
            return ret;
        }

        public string DecryptString(string encryptedString)
        {
            string ret = encryptedString;
            // Mirrors EncryptString: null or empty passes through, and anything else must be hex
            // produced by EncryptString with the same key.
            if (encryptedString != null && !encryptedString.Equals(String.Empty))
            {
                byte[] arrOutBytes = _hexToByteArray(encryptedString);
                byte[] arrDestBytes = DecryptByteArray(arrOutBytes);
                ret = Encoding.UTF8.GetString(arrDestBytes);
            }

            return ret;
        }

        public void EncryptFile(string sourceFileName, string encryptedFileName)
        {
            try
            {
                //first load file stream
                string fileText;
                using (FileStream sourceStream = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(sourceStream))
                    {
                        // The whole file is read as text and encrypted as one string, so the
                        // destination holds hex text rather than raw cipher bytes; an empty source
                        // yields an empty destination.
                        fileText = EncryptString(sr.ReadToEnd());
                    }
                }
                // FileMode.Create truncates an existing destination or creates a new one.
                using (FileStream destinationStream = new FileStream(encryptedFileName, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter cw = new StreamWriter(destinationStream))
                    {
                        cw.Write(fileText);
                    }
                }
            }
            catch (Exception e)
            {
                log.Debug(e.ToString());
                throw;
            }
        }

        public void DecryptFile(string encryptedFileName, string decryptedFileName)
        {
            try
            {
                string fileText;
                using (FileStream destinationStream = new FileStream(encryptedFileName, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(destinationStream))
                    {
                        // Expects the hex text written by EncryptFile with the same key; the
                        // decrypted UTF-8 text is then written out as plain text.
                        fileText = DecryptString(sr.ReadToEnd());
                    }
                }
                using (FileStream destinationStream = new FileStream(decryptedFileName, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter cw = new StreamWriter(destinationStream))
                    {
                        cw.Write(fileText);
                    }
                }
            }
            catch (Exception e)
            {
                log.Debug(e.ToString());
                throw;
            }
        }

        public static string MD5Encrypt(string clearString)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            // Unlike the checksum methods, this hashes bytes in the platform default encoding and
            // returns 32 lowercase hex digits after removing the dashes that BitConverter puts
            // between bytes. The result is a digest and cannot be turned back into the input.
            byte[] clearBytes = System.Text.Encoding.Default.GetBytes(clearString);
            byte[] cipherBytes = md5.ComputeHash(clearBytes);
            return System.Text.RegularExpressions.Regex.Replace(BitConverter.ToString(cipherBytes), "-", "").ToLower(); 
        }
    }

}
