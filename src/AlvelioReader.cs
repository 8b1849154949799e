/*
 * Supplies a fixed, in-memory verification key set to the KeyCzarSharp library through its Reader
 * interface, so signatures can be checked without reading key files from disk. The metadata
 * describes one primary RSA public key, version 1, for verifying only. GetKey returns the key JSON
 * stored under that version number.
 */
using System.Collections.Generic;
using KeyCzarSharp;

namespace Belrabex.Utilities
{
    public class AlvelioReader : Reader
    {
        private const string MetadataJson = "{\"encrypted\": false, \"versions\": [{\"status\": \"PRIMARY\", \"versionNumber\": 1, \"exportable\": false}], \"type\": \"RSA_PUB\", \"name\": \"Alvelio Signing Key\", \"purpose\": \"VERIFY\"}";

        private readonly static Dictionary<int, string> VersionToPublicKeyMap = new Dictionary<int, string>
            {
                {1 , "{\"keys\":[{\"primaryKeyString\": \"MIIBCgKCAQEA9tex7VOOveZQQSOLhmLsUqbpWffU37k7TpoQFMt9tc1qn2punda2YSlOifWe6S2Yhr6prjg8G6qok/Uu5s4t9mEglsTXcjoyxctHJBc3J9vYKKjtpaiWMeNI5dGe+Dr97RbPd8NdxEPCHAKsHegAIuJ0KlIq1wjnwUv5Eu08B6soKz/XXLX2tTWeMdU4kXpgpxOjRBiy7tkdnBvxdzKX6EwNQPaF/jLSRX2QGWgM34yTqflkTZo8DRSG1EQkDWsEYKFToyuGeJsQPZAbiYhgQ01BUo+7zSk26gjiPZo0XkIdM97NH1RSA2LkKinvsZ8Y+RL4bfvjnokY3qSw+BhtyQIDAQAB\",\"event\":\"STRENGTHEN\",\"primaryKey\":{\"length\":2048, \"modulus\":\"ELc14jT3zLMb4sgS1T1w/Only3mWVks9FMbiaJAahdM9qVrgOXNB/ejvDoS6IKVlIAi6tK8pFDT0qpJ07/9eSNBtvKORtRZRSH3aRl6yF/r2e36uDE/Tdx/ydjKWtm2IQl/8PI/heRYMGmED9V+jgQxlDmzaAixar3kocI84JzwDGVKiudJMyw+Ox3ger8ASpwXnTIJjLZj4krN6fT6FydWe1PBMt7EXAmaDaRv+Wa+sPnly5SjaJjeXCjcYB01LktRrCWaJl6OuDmD8u4AXzEgV1EaK4d4LtPYFM7+/F8qsyyjjnaLLC8Vwcor9rhHmyN08++NJh4cmycGeUv5lzQ==\",\"publicExponent\":\"AQAB\"}}]}"}
            };

        public string GetKey(int version)
        {
            // Only version 1 is present, so any other version number makes the dictionary indexer
            // throw KeyNotFoundException.
            return VersionToPublicKeyMap[version];
        }

        public string GetMetadata()
        {
            return MetadataJson;
        }
    }
}
