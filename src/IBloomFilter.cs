namespace Belrabex.Utilities
{
    public interface IBloomFilter<TValue>
    {
        /// <summary>
        /// True when the value may be in the set; false when it surely is not.
        /// </summary>
        bool Test(TValue val);
    }
}
