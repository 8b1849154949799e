/*
 * A blackboard key built from text, stored in lower case so lookups ignore letter case:
 * StringKey("Foo") equals StringKey("foo") and hashes the same.
 */
namespace Belrabex.Utilities.BlackBoard
{
    using System;
    using System.Runtime.Serialization;

    using static Belrabex.Utilities.CommonHeimdalData;

    [DataContract]
    public class StringKey : BBKey
    {
        [DataMember]
        private readonly string key;

        public StringKey(string key)
        {
            // ToLower follows the current culture, and a null argument throws here.
            this.key = key.ToLower();
        }

        public override bool Equals(object obj)
        {
            if (obj is StringKey)
            {
                return this.Equals((StringKey)obj);
            }

            // Anything that is not a StringKey goes to the base class comparison.
            return base.Equals(obj);
        }

        public bool Equals(StringKey other)
        {
            if (object.ReferenceEquals(null, other))
            {
                return false;
            }

            return object.ReferenceEquals(this, other) || object.Equals(other.key, this.key);
        }

        public override int GetHashCode()
        {
            if (this.key == null)
            {
                return 0;
            }

            return this.key.GetHashCode();
        }

        public override string ToString()
        {
            return this.key;
        }

        /// <summary>
        /// Same as the constructor, so the same lower-casing and null rule apply.
        /// </summary>
        public static StringKey FromString(string s)
        {
            return new StringKey(s);
        }
    }
}
