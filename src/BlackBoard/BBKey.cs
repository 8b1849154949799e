/*
 * Empty data-contract base for blackboard keys; the KnownType attributes let the serializer accept
 * FeatureKey, StringKey and PolicyKey wherever a BBKey is declared.
 */
using System.Runtime.Serialization;
using Belrabex.Utilities.Configuration;
using Belrabex.Utilities.Licensing;
using Belrabex.Utilities.State;

namespace Belrabex.Utilities.BlackBoard
{
    [KnownType(typeof (FeatureKey))]
    [KnownType(typeof (StringKey))]
    [KnownType(typeof (PolicyKey))]
    [DataContract()]
    public class BBKey
    {
    }
}
