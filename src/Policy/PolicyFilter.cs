/*
 * Holds a serializable filter rule made of an operator name, a field name and a comparison value,
 * all stored as strings under "op", "lval" and "rval". MatchOperator and MatchType parse the
 * stored strings into enums on each read and store enum names on write. Matches applies the
 * operator's comparison to the given string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Belrabex.Utilities.Configuration;

namespace Belrabex.Utilities.Policy
{
    [DataContract]
    public class PolicyFilter
    {
        [DataMember(Name = "op", IsRequired = true)]
        private string _matchOperator;

        [DataMember(Name = "lval", IsRequired = true)]
        private string _matchField;

        [DataMember(Name = "rval", IsRequired = true)]
        public string MatchData;

        /// <summary>
        /// Equal and NotEqual use case-sensitive string Equals, and Contains tests for a substring.
        /// For example, Contains with "abcdef" against "cd" is true. An operator missing from this
        /// table makes the indexer in Matches throw.
        /// </summary>
        private static readonly Dictionary<PolicyMatchOperator, Func<string, string, bool>> Matchers = new Dictionary
            <PolicyMatchOperator, Func<string, string, bool>>
            {
                { PolicyMatchOperator.Equal, (a, b) => a.Equals(b) },
                { PolicyMatchOperator.NotEqual, (a, b) => !a.Equals(b) },
                { PolicyMatchOperator.Contains, (a, b) => a.Contains(b) }
            };

        public PolicyMatchOperator MatchOperator
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get { return _matchOperator.ToEnum<PolicyMatchOperator>(); }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _matchOperator = value.ToString(); }
        }

        /// <summary>
        /// Matches never reads this value, so the caller must pick which string to pass in.
        /// </summary>
        public PolicyMatchType MatchType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _matchField.ToEnum<PolicyMatchType>(); }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _matchField = value.ToString(); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Matches(string what)
        {
            // The argument is the left-hand side and MatchData is the right-hand side. The
            // operator string is parsed again on every call.
            return Matchers[MatchOperator].Invoke(what, MatchData);
        }
    }
}
