// Replaces the KeyCzar signing library, which no package registry serves. It holds only the members
// that Belrabex.Utilities calls, and it verifies for real: an RSA (PKCS#1 v1.5, SHA-256) signature
// of the data is checked against the primary public key that the Reader's metadata and key JSON give.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace KeyCzarSharp
{
    /// <summary>
    /// Source of key metadata and of the key JSON of each version.
    /// </summary>
    public interface Reader
    {
        string GetKey(int version);

        string GetMetadata();
    }

    public class Verifier
    {
        private readonly RSAParameters _primaryKey;

        /// <summary>
        /// Takes the version whose status is PRIMARY in the metadata, and reads the modulus and the
        /// public exponent of the first key in that version's key JSON.
        /// </summary>
        public Verifier(Reader reader)
        {
            var json = new JavaScriptSerializer();
            var metadata = json.Deserialize<Dictionary<string, object>>(reader.GetMetadata());
            var primary = ((IEnumerable)metadata["versions"]).Cast<Dictionary<string, object>>()
                .First(v => "PRIMARY".Equals(v["status"]));
            var keys = json.Deserialize<Dictionary<string, object>>(reader.GetKey((int)primary["versionNumber"]));
            var key = (Dictionary<string, object>)((IEnumerable)keys["keys"]).Cast<Dictionary<string, object>>().First()["primaryKey"];
            _primaryKey = new RSAParameters
            {
                Modulus = Convert.FromBase64String((string)key["modulus"]),
                Exponent = Convert.FromBase64String((string)key["publicExponent"])
            };
        }

        /// <summary>
        /// False for a signature that does not decode, that is not as long as the modulus, or that
        /// the primary key did not make.
        /// </summary>
        public bool Verify(byte[] data, string signature)
        {
            try
            {
                var sig = Util.Decode(signature);
                if (sig.Length != _primaryKey.Modulus.Length)
                {
                    return false;
                }

                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(_primaryKey);
                    return rsa.VerifyData(data, "SHA256", sig);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return false;
            }
        }
    }

    public static class Util
    {
        /// <summary>
        /// Decodes web-safe base64 ('-' and '_' for '+' and '/'), with or without padding.
        /// </summary>
        public static byte[] Decode(string data)
        {
            var text = data.Trim().Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }
    }
}
