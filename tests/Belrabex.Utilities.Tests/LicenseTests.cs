/*
 * Checks that licence loading and signature verification refuse their input. Loading from a string
 * or a file throws TypeInitializationException, which means a static initializer of a type
 * involved throws here. The registry store has no licence, and forged signatures fail
 * verification.
 */
using System;
using System.Text;
using Belrabex.Utilities.Licensing;
using Belrabex.Utilities.Storage;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// Builds a header, the data and then the signature. For example, "hello" gives
        /// "v=1,len=5\nhello" followed by the signature; len counts characters, which equal bytes
        /// in ASCII.
        /// </summary>
        private static byte[] Signed(string data, string signature) =>
            Encoding.ASCII.GetBytes("v=1,len=" + data.Length + "\n" + data + signature);

        [Fact]
        public void EveryLicenceIsRefused()
        {
            var text = "{\"features\":[\"" + CommonHeimdalData.License.CorpLicenseFlag + "\"]}";
            Assert.Throws<TypeInitializationException>(() => License.FromString(text));
            using (var folder = new TempFolder())
            {
                Assert.Throws<TypeInitializationException>(() => License.FromFile(folder.File("license.txt", text)));
            }

            Assert.Throws<LicenseDoesntExistException>(() => new LicenseRegistryStorage().GetLicense());
        }

        [Fact]
        public void SignedDataIsRefusedUnlessTheBuiltInKeyMadeTheSignature()
        {
            // Decode takes the URL-safe alphabet, with '_' in place of '/', and needs no padding.
            Assert.Equal(Encoding.ASCII.GetBytes("hello?"), KeyCzarVerifier.Decode("aGVsbG8_"));

            var forged = Convert.ToBase64String(new byte[256]).Replace('+', '-').Replace('/', '_');
            var random = new byte[256];
            new Random(1).NextBytes(random);
            // A zero-filled signature in the URL-safe alphabet, a seeded random one in the
            // standard alphabet, text that is not base64 and an empty string all fail with
            // KeyCzarVerifyException.
            foreach (var signature in new[] { forged, Convert.ToBase64String(random), "not base64!", "" })
            {
                Assert.Throws<KeyCzarVerifyException>(() => KeyCzarVerifier.Instance.Verify(Signed("hello", signature)));
            }

            // Data without a header fails with some exception, and a len that is not a number
            // fails while parsing the header.
            Assert.ThrowsAny<Exception>(() => KeyCzarVerifier.Instance.Verify(Encoding.ASCII.GetBytes("hello")));
            Assert.Throws<FormatException>(() => KeyCzarVerifier.Instance.Verify(Encoding.ASCII.GetBytes("v=1,len=five\nhello")));
        }
    }
}
