/*
 * Describes one policy as a name, an untyped value and a writable flag for data contract
 * serialization. The KnownType list names the types Value may hold.
 */
using System.Runtime.Serialization;

namespace Belrabex.Utilities.Policy
{
    [KnownType(typeof(System.TimeSpan))]
    [KnownType(typeof(int))]
    [KnownType(typeof(bool))]
    [KnownType(typeof(System.DateTime))]
    [KnownType(typeof(System.Net.IPAddress))]
    [KnownType(typeof(Belrabex.Utilities.Configuration.ExceptionList))]
    [KnownType(typeof(string))]
    [DataContract]
    public class PolicySettingsItem
    {
        [DataMember(Name = "name", IsRequired = true)]
        public string Name;

        /// <summary>
        /// Not required, so a record may omit the value.
        /// </summary>
        [DataMember(Name = "value", IsRequired = false)]
        public object Value;

        [DataMember(Name = "writable", IsRequired = true)]
        public bool Writable;
    }
}
