/*
 * Provides symmetric encryption with CBC mode and PKCS7 padding, plus GZip compression helpers.
 * encrypt puts the algorithm's IV in front of the ciphertext, and decrypt reads that IV back from
 * the first block, so with the same key the output of one is the input of the other. Compression
 * and encryption are separate calls, so undoing them must run the reverse steps in the opposite
 * order.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;


namespace Belrabex.Utilities
{
    public class Encrypt
    {
        public static byte[] ReadAllBytes(System.IO.Stream s)
        {
            var mem = new System.IO.MemoryStream();
            // Reads in 100-byte chunks until Read returns zero and gathers them in memory.
            byte[] buffer = new byte[100];
            while (true)
            {
                int bytesRead = s.Read(buffer, 0, buffer.Length);

                if (bytesRead <= 0)
                    break;

                mem.Write(buffer, 0, bytesRead);
            }
            return mem.ToArray();
        }

        public static SymmetricAlgorithm getEncryptionAlgorithm(byte[] key)
        {
            SymmetricAlgorithm algo = Rijndael.Create();
            algo.Mode = CipherMode.CBC;
            algo.Padding = PaddingMode.PKCS7;
            // A 128-bit block fixes the IV at 16 bytes, which is the length decrypt strips from
            // the front.
            algo.BlockSize = 128; //in bits
            algo.KeySize = 256; // in bits
            algo.Key = key;
            // The IV is drawn once here, and encrypt reuses algo.IV, so every encrypt call made
            // with the same object uses the same IV.
            algo.GenerateIV();
            return algo;
        }

        public static byte[] encrypt(SymmetricAlgorithm algo, byte[] cleartext)
        {
            byte[] bytes;
            using (ICryptoTransform encryptor = algo.CreateEncryptor())
            {
                bytes = encryptor.TransformFinalBlock(cleartext, 0, cleartext.Length);
            }
            // Layout is IV then ciphertext; for example, 20 bytes of cleartext pad to 32, giving
            // 48 bytes in total.
            byte[] encryptedBytes = new byte[algo.IV.Length + bytes.Length];
            Array.Copy(algo.IV, 0, encryptedBytes, 0, algo.IV.Length);
            Array.Copy(bytes, 0, encryptedBytes, algo.IV.Length, bytes.Length);
            return encryptedBytes;
        }
        public static byte[] compress(byte[] buffer)
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so that ms stays readable after Close, which writes the GZip
            // trailer before ToArray is called.
            GZipStream encoder = new GZipStream(ms, CompressionMode.Compress, true);
            encoder.Write(buffer, 0, buffer.Length);
            encoder.Close();
            return ms.ToArray();
        }
        public static byte[] decrypt(SymmetricAlgorithm algo, byte[] ciphertext)
        {
            byte[] bytes;
            // The input is what encrypt writes: the IV, then the ciphertext.
            byte[] iv = new byte[algo.BlockSize / 8];
            Array.Copy(ciphertext, 0, iv, 0, iv.Length);
            using (ICryptoTransform encryptor = algo.CreateDecryptor(algo.Key, iv))
            {
                // Decrypts everything after the IV; a wrong key or altered bytes usually fail the
                // padding check with a CryptographicException.
                bytes = encryptor.TransformFinalBlock(ciphertext, iv.Length, ciphertext.Length - iv.Length);
            }
            return bytes;
        }

        public static byte[] decompress(byte[] buffer)
        {
            MemoryStream ms = new MemoryStream(buffer);
            GZipStream encoder = new GZipStream(ms, CompressionMode.Decompress); 
            // The decompressed length is not known in advance, so the stream is read to its end.
            byte[] result = ReadAllBytes(encoder);
            encoder.Close();
            return result;
        }

      
       



    }
}
