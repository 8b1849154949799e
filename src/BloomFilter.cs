/*
 * A Bloom filter over a fixed bit array: each value maps to nKeys positions from two
 * subclass-supplied hashes, Add sets them and Test reports a possible member only when all are
 * set.
 */
namespace Belrabex.Utilities
{
    using System.Collections;
    using System.Linq;

    public abstract class BloomFilter<TValue> : IBloomFilter<TValue>
    {
        private BitArray bitArray;

        private uint m;

        private int nKeys;

        public abstract ulong CreateHash1(TValue val);

        public abstract ulong CreateHash2(TValue val);

        public BloomFilter(uint tableSize, int nKeys, uint m)
        {
            this.nKeys = nKeys;
            this.bitArray = new BitArray((int)tableSize);
            this.m = m;
        }

        public BloomFilter(BitArray bitArray, int nKeys, uint m)
        {
            this.nKeys = nKeys;
            this.bitArray = bitArray;
            this.m = m;
        }

        public bool Test(TValue val)
        {
            // False means the value was never added; true can also come from bits set by other
            // values.
            return this.CreateHashes(val).All(o =>
                this.bitArray[o]);
        }

        public bool Add(TValue val)
        {
            bool anyChanges = true;
            int[] hashes = this.CreateHashes(val);
            foreach (var o in hashes)
            {
                if (!this.bitArray[o])
                {
                    anyChanges = false;
                    this.bitArray[o] = true;
                }
            }

            // True only when every position was already set, so the value already tested present;
            // setting any new bit returns false.
            return anyChanges;
        }

        public virtual int[] CreateHashes(TValue val)
        {
            var hashValue1 = this.CreateHash1(val);
            var hashValue2 = this.CreateHash2(val);

            var result = new int[this.nKeys];
            for (ulong n = 1; n <= (ulong)this.nKeys; n++)
            {
                // Position n is (h1 + n*h2) mod m, e.g. h1=7, h2=3, m=10, nKeys=3 gives 0, 3, 6;
                // an m above the table size can index past the array and throw.
                result[n - 1] = (int)((hashValue1 + (n * hashValue2)) % this.m);
            }

            return result;
        }
    }
}
