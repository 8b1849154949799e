/*
 * Checks the gzip helpers, the zipping of trace files, the AES helpers against the framework's own
 * CBC encryption, and SecurityUtility's string and file encryption and checksums. Data repeats one
 * phrase 50 times, about 900 bytes, so compression must make it smaller. The trace test points
 * CommonHeimdalData's static directories at a temporary folder and restores them in finally, so
 * later tests see the original paths even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zip;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class CompressionAndEncryptionTests
    {
        private static readonly byte[] Data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("endpoint security ", 50)));

        [Fact]
        public void GzipRoundTripsAndTracesAreZipped()
        {
            int compressedLength, inputLength;
            // Compress reports the length of the array it returns. Decompress reports the length
            // of the input it read.
            var compressed = Compression.Compress(Data, out compressedLength);
            Assert.Equal(compressed.Length, compressedLength);
            Assert.True(compressed.Length < Data.Length);
            Assert.Equal(Data, Compression.Decompress(compressed, out inputLength));
            Assert.Equal(compressed.Length, inputLength);

            var commonData = CommonHeimdalData.HeimdalCommonDataDirectory;
            var traces = CommonHeimdalData.TraceDirectory;
            using (var folder = new TempFolder())
            {
                CommonHeimdalData.HeimdalCommonDataDirectory = folder.Path;
                CommonHeimdalData.TraceDirectory = Directory.CreateDirectory(Path.Combine(folder.Path, "trace")).FullName;
                try
                {
                    File.WriteAllText(Path.Combine(CommonHeimdalData.TraceDirectory, "service.log"), "log");
                    File.WriteAllText(Path.Combine(CommonHeimdalData.TraceDirectory, "webtrace.log"), "web");
                    // The stale text is not a zip. The entries read below list just the two logs,
                    // so Ziptraces must replace this file rather than add to it.
                    folder.File("Traceweb.zip", "stale");

                    Compression.Ziptraces();

                    using (var zip = ZipFile.Read(Path.Combine(folder.Path, "Traceweb.zip")))
                    {
                        Assert.Equal(new[] { "service.log", "webtrace.log" }, zip.Entries.Select(e => Path.GetFileName(e.FileName)).OrderBy(n => n));
                    }

                    // Once zipped, webtrace.log is expected to be gone from the trace folder.
                    Assert.False(File.Exists(Path.Combine(CommonHeimdalData.TraceDirectory, "webtrace.log")));
                }
                finally
                {
                    CommonHeimdalData.HeimdalCommonDataDirectory = commonData;
                    CommonHeimdalData.TraceDirectory = traces;
                }
            }
        }

        [Fact]
        public void AesAndGzipHelpersRoundTrip()
        {
            // The key is the bytes 1 to 32, which makes it a 256-bit AES key.
            var algo = Encrypt.getEncryptionAlgorithm(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());
            var encrypted = Encrypt.encrypt(algo, Data);
            // encrypt writes the 16-byte IV first. The rest must equal the framework's CBC
            // encryption with the same key and IV.
            Assert.Equal(algo.IV, encrypted.Take(16));
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                using (var framework = aes.CreateEncryptor(algo.Key, algo.IV))
                {
                    Assert.Equal(framework.TransformFinalBlock(Data, 0, Data.Length), encrypted.Skip(16));
                }
            }
            Assert.Equal(Data, Encrypt.decrypt(algo, encrypted));
            // decrypt reads the IV from its input, so another instance with the same key reads it too.
            var other = Encrypt.getEncryptionAlgorithm(algo.Key);
            // A second instance made from the same key decrypts the output, because the IV travels
            // in the first 16 bytes of the encrypted data.
            Assert.Equal(Data, Encrypt.decrypt(other, encrypted));
            Assert.Equal(Data, Encrypt.decompress(Encrypt.compress(Data)));
        }

        [Fact]
        public void SecurityUtilityEncryptsStringsAndFilesAndComputesChecksums()
        {
            var utility = SecurityUtility.CreateSecurityUtilityObject();
            var encrypted = utility.EncryptString("secret");
            Assert.NotEqual("secret", encrypted);
            // Two encryptions of the same text differ, yet a separate instance decrypts them, so
            // the instances share the key while each result differs.
            Assert.NotEqual(encrypted, utility.EncryptString("secret"));
            Assert.Equal("secret", SecurityUtility.CreateSecurityUtilityObject().DecryptString(encrypted));
            // Empty input gives an empty string, not an encrypted empty value.
            Assert.Equal("", utility.EncryptString(""));

            using (var folder = new TempFolder())
            {
                var plain = folder.File("plain.txt", "abc");
                var sealedFile = Path.Combine(folder.Path, "sealed.txt");
                var opened = Path.Combine(folder.Path, "opened.txt");
                utility.EncryptFile(plain, sealedFile);
                utility.DecryptFile(sealedFile, opened);
                Assert.NotEqual("abc", File.ReadAllText(sealedFile));
                Assert.Equal("abc", File.ReadAllText(opened));
                // A missing source or a damaged encrypted file is reported to the caller.
                Assert.Throws<FileNotFoundException>(() => utility.EncryptFile(Path.Combine(folder.Path, "gone.txt"), sealedFile));
                // Dropping the first two characters damages the encrypted text, and decrypting it
                // must then throw a cryptographic error.
                var damaged = folder.File("damaged.txt", File.ReadAllText(sealedFile).Substring(2));
                Assert.ThrowsAny<CryptographicException>(() => utility.DecryptFile(damaged, opened));
                // This is the MD5 of "abc" in uppercase hex. A missing file gives an empty string
                // instead of an exception.
                Assert.Equal("900150983CD24FB0D6963F7D28E17F72", SecurityUtility.CalculateChecksum(plain));
                Assert.Equal("", SecurityUtility.CalculateChecksum(Path.Combine(folder.Path, "missing")));
            }

            // MD5Encrypt gives the same digest as the file checksum, but in lowercase hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SecurityUtility.MD5Encrypt("abc"));
            // For the same text this differs from the file checksum, and the test pins the exact
            // value.
            Assert.Equal("CE1473CF80C6B3FDA8E3DFC006ADC315", SecurityUtility.CalculateStringChecksum("abc"));
        }
    }
}
