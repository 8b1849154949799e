/*
 * A blackboard key made of a Features value and a FeatureAspect; two keys match when both parts
 * match, so it can index the blackboard's dictionaries and be serialized as a data contract.
 */
namespace Belrabex.Utilities.BlackBoard
{
    using System;
    using System.Runtime.Serialization;

    using Belrabex.Utilities.Licensing;

    [DataContract]
    public class FeatureKey : BBKey
    {
        [DataMember]
        private readonly Features fea;

        [DataMember]
        private readonly FeatureAspect key;

        public FeatureKey(Features features, FeatureAspect featureAspect)
        {
            this.fea = features;
            this.key = featureAspect;
        }

        public override string ToString()
        {
            return this.fea + "." + this.key;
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

            // Uses is, so an instance of a subclass of FeatureKey can compare equal when both
            // parts match.
            return obj is FeatureKey && this.Equals((FeatureKey)obj);
        }

        public bool Equals(FeatureKey other)
        {
            if (object.ReferenceEquals(null, other))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            return object.Equals(other.fea, this.fea) && object.Equals(other.key, this.key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the first hash by 397 before the XOR keeps equal part hashes from
                // cancelling to zero as a plain XOR would; unchecked lets the product wrap instead
                // of throwing on overflow.
                return (this.fea.GetHashCode() * 397) ^ this.key.GetHashCode();
            }
        }
    }
}
