/*
 * Stands in for an IDictionary<string, bool> in which every key reports as present and true while
 * nothing is stored. Lookups such as ContainsKey, the indexer, TryGetValue and Contains all
 * succeed with true, and writes, adds and clears are ignored. Code that checks ContainsKey and
 * then the indexer, as RegistryDebugFlags does with its monitored dictionary, would find every
 * flag on. Count is 0 and enumeration yields nothing, so code that iterates sees no entries.
 */
namespace Belrabex.Utilities.Configuration.DebugFlags
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class TrueDict : ICollection<KeyValuePair<string, bool>>, IDictionary<string, bool>
    {
        public bool ContainsKey(string key)
        {
            return true;
        }

        /// <summary>
        /// Reads always give true, and writes are discarded.
        /// </summary>
        public bool this[string key]
        {
            get
            {
                return true;
            }

            set
            {
            }
        }

        public void Add(string key, bool value)
        {
        }

        /// <summary>
        /// Reports a removal without changing anything, so a later lookup of the same key still
        /// gives true.
        /// </summary>
        public bool Remove(string key)
        {
            return true;
        }

        public bool TryGetValue(string key, out bool value)
        {
            value = true;
            return true;
        }

        /// <summary>
        /// Keys is empty while Values holds one true, so the two collections differ in size.
        /// </summary>
        public ICollection<string> Keys
        {
            get
            {
                return new Collection<string>();
            }
        }

        public ICollection<bool> Values
        {
            get
            {
                Collection<bool> list = new Collection<bool>();
                list.Add(true);
                return list;
            }
        }

        /// <summary>
        /// Enumerates a fresh empty Dictionary, so no entries are ever yielded.
        /// </summary>
        public IEnumerator<KeyValuePair<string, bool>> GetEnumerator()
        {
            return new Dictionary<string, bool>().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Add(KeyValuePair<string, bool> item)
        {
        }

        public void Clear()
        {
        }

        public bool Contains(KeyValuePair<string, bool> item)
        {
            return true;
        }

        /// <summary>
        /// Writes nothing into the array, which matches a Count of 0.
        /// </summary>
        public void CopyTo(KeyValuePair<string, bool>[] array, int arrayIndex)
        {
        }

        public bool Remove(KeyValuePair<string, bool> item)
        {
            return true;
        }

        public int Count
        {
            get
            {
                return 0;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }
    }
}
