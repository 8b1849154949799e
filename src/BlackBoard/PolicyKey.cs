/*
 * A blackboard key pairing a StringKey path with a PolicyAspect; two keys match when both parts
 * match, and since StringKey lower-cases its text, paths that differ only in letter case give the
 * same key.
 */
namespace Belrabex.Utilities.BlackBoard
{
    using System;
    using System.Runtime.Serialization;

    using static Belrabex.Utilities.CommonHeimdalData;

    using Belrabex.Utilities.Configuration;

    [DataContract]
    public class PolicyKey : BBKey
    {
        [DataMember]
        private readonly StringKey path;

        [DataMember]
        private readonly PolicyAspect key;

        public PolicyKey(StringKey key, PolicyAspect keyaspect)
        {
            this.path = key;
            this.key = keyaspect;
        }

        public override string ToString()
        {
            return this.path + "." + this.key;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(null, obj))
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type test: only an object whose runtime type is exactly PolicyKey can match.
            if (obj.GetType() != typeof(PolicyKey))
            {
                return false;
            }

            return this.Equals((PolicyKey)obj);
        }

        public bool Equals(PolicyKey other)
        {
            if (object.ReferenceEquals(null, other))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            return object.Equals(other.path, this.path) && object.Equals(other.key, this.key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The path's hash is weighted by 397 before the XOR; unchecked lets the product
                // wrap on overflow.
                return (this.path.GetHashCode() * 397) ^ this.key.GetHashCode();
            }
        }
    }
}
