/*
 * A bloom filter whose Test ignores its input and always returns the boolean passed to the
 * constructor.
 */
namespace Belrabex.Utilities
{
    public class StaticBloomFilter : IBloomFilter<string>
    {
        readonly bool _value;

        public StaticBloomFilter(bool value)
        {
            _value = value;
        }

        public bool Test(string val)
        {
            return _value;
        }

        public override string ToString()
        {
            return string.Format("StaticBloomFilter: {0}", _value);
        }
    }
}
