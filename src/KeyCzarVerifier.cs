/*
 * Checks a signed message and returns its payload. The input is a text header line, a newline
 * byte, then the payload immediately followed by its signature. The header gives a version and the
 * payload length, and that length splits the remainder. The KeyCzarSharp Verifier that checks the
 * signature is built once over the embedded AlvelioReader keys, when the singleton is first
 * requested.
 */
using System;
using System.Linq;
using KeyCzarSharp;
using log4net;
using System.Reflection;

namespace Belrabex.Utilities
{
    public class KeyCzarVerifier
    {
        private static KeyCzarVerifier _instance;
        private static Verifier _verifier;
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static KeyCzarVerifier Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new KeyCzarVerifier();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private so callers go through Instance; this is where the shared verifier gets built.
        /// </summary>
        private KeyCzarVerifier()
        {
            _verifier = new Verifier(new AlvelioReader());
        }

        
        private void Log(string message, params object[] args)
        {
        }

        public byte[] Verify(byte[] dataIn)
        {
            Log("Data in: {0}", System.Text.Encoding.ASCII.GetString(dataIn));
            // Byte 10 is the newline; the header is every byte before the first one, or the whole
            // input if there is none.
            var dataHeader = dataIn.TakeWhile(a => a != 10).ToArray();

            Log("Data Header: {0}", System.Text.Encoding.ASCII.GetString(dataHeader));
            var header = ReadHeader(dataHeader);

            Log("v {0} len: {1}", header.v, header.len);

            // Skip(1) drops the newline itself; with no newline the rest is empty.
            var rest = dataIn.SkipWhile(a => a != 10).Skip(1).ToArray();

            Log("Data Rest: {0}", System.Text.Encoding.ASCII.GetString(rest));

            // Example: with len=5 and a rest of 'hello' followed by the signature text, 'hello' is
            // the payload and the remaining bytes are the signature; if len exceeds the rest, Take
            // returns fewer bytes without error.
            var recoveredData = rest.Take(header.len).ToArray();
            
            Log("Data: {0}", System.Text.Encoding.ASCII.GetString(recoveredData));
            
            var sig = rest.Skip(header.len).ToArray();

            Log("Sig: {0}", System.Text.Encoding.ASCII.GetString(sig));
            
            // The signature is handed over as ASCII text; a false result throws, so this method
            // returns data only after it has verified.
            if (!_verifier.Verify(recoveredData, System.Text.Encoding.ASCII.GetString(sig)))
            {
                throw new KeyCzarVerifyException("Verification failure of data");
            }

            return recoveredData;
            
        }

        internal class Header
        {
            public int v;
            public int len;
        }

        private KeyCzarVerifier.Header ReadHeader(byte[] a)
        {
            Log("Header:{0}", string.Join("", new[] { "\n", System.Text.Encoding.ASCII.GetString(a), "\n" }).Replace('=', ':'));

            // Expects comma-separated name=value pairs with the version first and the length
            // second, e.g. 'v=1,len=5' gives v 1 and len 5; names are not checked, and a missing
            // pair or non-numeric value throws.
            var parts = System.Text.Encoding.ASCII.GetString(a).Split(',');
            Header header = new Header();

            header.v = int.Parse(parts[0].Split('=')[1]);
            header.len = int.Parse(parts[1].Split('=')[1]);

            return header;
        }

        public static byte[] Decode(string data)
        {
            return Util.Decode(data);
        }
    }
}
