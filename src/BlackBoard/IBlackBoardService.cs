/*
 * Declares the duplex service contract through which a remote caller reads and writes blackboard
 * values. A service contract cannot hold generic operations, so each value type the service
 * carries gets its own Subscribe and Set operation and a matching callback. The caller picks a
 * Guid per subscription and passes it on Subscribe. Every later callback for that subscription
 * carries the same Guid as idToken, so one callback channel can serve many subscriptions, and
 * Unsubscribe ends one of them by that Guid.
 */
using System;
using System.Net;
using System.ServiceModel;
using Belrabex.Utilities.Configuration;
using Belrabex.Utilities.Licensing;

namespace Belrabex.Utilities.BlackBoard
{
    /// <summary>
    /// The blackboard service's contract: one subscribe and one set operation per value type. A
    /// subscription is named by the caller's id, and changes come back through the callback
    /// contract under that id.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IBlackBoardServiceCallback))]
    public interface IBlackBoardService
    {
        [OperationContract]
        void SubscribeBool(BBKey key, Guid subscriptionId);

        /// <summary>
        /// There is a subscribe operation for licence data but no set operation for it, so through
        /// this contract licence data can only be watched.
        /// </summary>
        [OperationContract]
        void SubscribeLicenseReturnData(BBKey key, Guid subscriptionId);

        [OperationContract]
        void SubscribeString(BBKey key, Guid subscriptionId);

        [OperationContract]
        void SubscribeInt(BBKey key, Guid subscriptionId);

        [OperationContract]
        void SubscribeTimeSpan(BBKey key, Guid subscriptionId);

        [OperationContract]
        void SubscribeExceptionList(BBKey key, Guid subscriptionId);

        [OperationContract]
        void SubscribeIPAddress(BBKey key, Guid subscriptionId);

        /// <summary>
        /// Set operations carry no subscription id, so a set is not tied to the caller's own
        /// subscriptions.
        /// </summary>
        [OperationContract]
        void SetStringValue(BBKey key, string value);

        [OperationContract]
        void SetBoolValue(BBKey key, bool value);

        [OperationContract]
        void SetIntValue(BBKey key, int value);

        [OperationContract]
        void SetTimeSpanValue(BBKey key, TimeSpan value);

        [OperationContract]
        void SetExceptionListValue(BBKey key, ExceptionList value);

        [OperationContract]
        void SetIPAddressValue(BBKey key, IPAddress value);

        /// <summary>
        /// Takes only the id, with no key or value type, so the id by itself has to identify the
        /// subscription.
        /// </summary>
        [OperationContract]
        void Unsubscribe(Guid subscriptionId);
    }

    /// <summary>
    /// Changes the service reports to a subscriber, one method per value type.
    /// </summary>
    public interface IBlackBoardServiceCallback
    {
        /// <summary>
        /// One-way calls return nothing and the service does not wait for the subscriber to handle
        /// them, so a subscriber's failure does not come back to the service through this call.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void BoolSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct, bool old, bool value);

        [OperationContract(IsOneWay = true)]
        void LicenseSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct, LicenseReturnData old, LicenseReturnData value);

        [OperationContract(IsOneWay = true)]
        void StringSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct, string old, string value);

        [OperationContract(IsOneWay = true)]
        void IntSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct, int old, int value);

        [OperationContract(IsOneWay = true)]
        void TimeSpanSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct, TimeSpan old, TimeSpan value);

        [OperationContract(IsOneWay = true)]
        void ExceptionListSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct, ExceptionList old, ExceptionList value);

        [OperationContract(IsOneWay = true)]
        void IPAddressSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct, IPAddress old, IPAddress value);
    }
}
