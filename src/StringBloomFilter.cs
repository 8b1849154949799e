/*
 * Specialises BloomFilter<string> with two string hashes, djb2 and an ELF-style hash. Its
 * factories build a filter either from a serialized bit table, read from a byte array or a file,
 * or by adding each line of a text file. The base class receives the bits or table size, the key
 * count and m, and takes it from there.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace Belrabex.Utilities
{

    public class StringBloomFilter : BloomFilter<string>
    {
        private static byte[] LoadFile(string path)
        {
            byte[] bytes = null;
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(fileStream))
                {
                    bytes = reader.ReadBytes((int)fileStream.Length);
                }
            }
            return bytes;
        }

        /// <summary>
        /// Expected layout: a 2-byte header value, a 4-byte key count and a 4-byte bit count m, all
        /// big-endian, then the bit bytes. Reversing on little-endian hosts turns big-endian into
        /// host order for BitConverter.
        /// </summary>
        public static StringBloomFilter CreateFilterFromByteArray(byte[] bytes)
        {
            using (BinaryReader bits = new BinaryReader(new MemoryStream(bytes)))
            {
                byte[] bffile_episilon = bits.ReadBytes(2);  // beginning of file
                byte[] bytes_c = bits.ReadBytes(4);
                byte[] bytes_m = bits.ReadBytes(4);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bffile_episilon);
                    Array.Reverse(bytes_c);
                    Array.Reverse(bytes_m);
                }
                ushort num = BitConverter.ToUInt16(bffile_episilon, 0);
                uint key_count = BitConverter.ToUInt32(bytes_c, 0);
                uint numBits = BitConverter.ToUInt32(bytes_m, 0);

                // Reads m/8+1 bytes: m = 1000 reads 126 bytes (1008 bits), and m = 1024 reads 129.
                // BitArray takes bit 0 of byte 0 as index 0. ReadBytes returns fewer bytes,
                // without throwing, if the data ends early.
                var bitArray = new System.Collections.BitArray(bits.ReadBytes((int)numBits / 8 + 1)); //(len/8 + 1)

                return new StringBloomFilter(bitArray, (int)key_count, numBits);
            }

        }

        public static StringBloomFilter CreateFilterFromBloomFile(string path)
        {
            byte[] bytes = StringBloomFilter.LoadFile(path);
            return StringBloomFilter.CreateFilterFromByteArray(bytes);
        }

        //Creates a StringBloomFilter from a raw dump of strings
        public static StringBloomFilter CreateBloomFilter(string rawDumpPath, int k, uint m)
        {
            // Passes m as both the table size and m, with k as the key count.
            var filter = new StringBloomFilter(m, k, m);
            foreach (string s in File.ReadAllLines(rawDumpPath))
            {
                // File.ReadAllLines already splits on line breaks, so each line holds no '\n'.
                // TrimStart drops only leading spaces, so the line " abc " is added as "abc ".
                filter.Add(s.TrimEnd('\n').TrimStart(' '));
            }
            return filter;
        }

        //Creates a StringBloomFilter from a file with limited number of entries
        public static StringBloomFilter CreateFilter(string path, uint k, uint m)
        {
            // Unlike CreateBloomFilter, the table size is m * 8, e.g. m = 1000 gives 8000. The
            // uint product wraps for m above uint.MaxValue / 8.
            var filter = new StringBloomFilter((m * 8), (int)k, m);
            foreach (string s in File.ReadAllLines(path))
                filter.Add(s.TrimEnd('\n').TrimStart(' '));
            return filter;
        }
       
        public StringBloomFilter(uint tableSize, int nKeys, uint m) : base(tableSize, nKeys, m) { }

        //Creates StringBloomFilter from BitArray
        public StringBloomFilter(BitArray bitArray, int nKeys, uint m) : base(bitArray, nKeys, m) { }

        //Hash Function djb2
        public override ulong CreateHash1(string s)
        {
            // djb2: each step is hash * 33 + c starting at 5381, so "a" (97) gives 5381*33 + 97 =
            // 177670. ulong overflow wraps silently.
            ulong hash = 5381;
            for (int i = 0; i < s.Length; i++)
            {
                hash = (hash << 5) + hash + s[i];
            }
            return hash;
        }

        //Hash function ELF
        public override ulong CreateHash2(string s)
        {
            ulong hash = 0;
            ulong x;
            foreach (char c in s)
            {
                // Shifts in each character four bits at a time; "ab" gives 97, then 97*16 + 98 =
                // 1650.
                hash = (hash << 4) + c;
                // When bits 28–31 are set, their nibble is folded into bits 4–7 and then cleared
                // from the top.
                if ((x = hash & 0xF0000000L) != 0)
                {
                    hash ^= (x >> 24);
                    hash ^= x;
                }
            }
            return hash;
        }
    }
}
