/*
 * Client-side blackboard that sends writes and subscriptions over a WCF duplex named-pipe channel
 * to a blackboard service and receives change notifications back as callbacks on this same object.
 * Subscribing stores a logging wrapper around the caller's action under the key and a new Guid,
 * then asks the service to subscribe that id for the matching value type. The service later calls
 * one of the SubscriptionItemChanged methods with the key and id, which look up the stored wrapper
 * and invoke it. SetValue picks a typed service call from the runtime type of the value, and
 * Unsubscribe removes every id whose original action equals the one given. One channel factory,
 * built once with certificate credentials, is shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Selectors;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using Belrabex.Utilities.Configuration;
using Belrabex.Utilities.Licensing;
using log4net;

namespace Belrabex.Utilities.BlackBoard
{
    public class BlackBoardWrapper : IBlackBoard, IBlackBoardServiceCallback
    {
        #region Statics

        static readonly ILog _log = LogManager.GetLogger(typeof (BlackBoardWrapper));

        #endregion

        #region Members

        /// <summary>
        /// Key to (subscription id to wrapped callback). Callbacks are stored as object and cast
        /// back to BlackboardSubscriptionChanged&lt;T&gt; when the service notifies, so the T used
        /// at subscription must match the typed callback method the service calls for that id.
        /// </summary>
        private readonly Dictionary<BBKey, Dictionary<Guid, object>> _keySubscriptions;

        /// <summary>
        /// Maps each subscription id to the caller's action, which Unsubscribe looks for.
        /// </summary>
        private readonly Dictionary<Guid, object> _subscribedActions = new Dictionary<Guid, object>();

        #endregion

        public BlackBoardWrapper()
        {
            _keySubscriptions = new Dictionary<BBKey, Dictionary<Guid, object>>();
            // Passing this as the InstanceContext makes this object the receiver of the service's
            // callback calls on the new channel; the static constructor has already configured
            // s_dfc before any instance exists.
            var ctx = new InstanceContext(this);
            ServiceClient = s_dfc.CreateChannel(ctx);
        }

        #region Static

        /// <summary>
        /// Assigned only in the static constructor.
        /// </summary>
        static readonly DuplexChannelFactory<IBlackBoardService> s_dfc;

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a new delegate that logs the change through DebugFlagsCtrl.AssumeSet with the
        /// DumpBlackboardDiagnostics flag and then calls the caller's action. Because this wrapper
        /// is a different delegate from the action, it never compares equal to it, which is why
        /// _subscribedActions keeps the original action for Unsubscribe.
        /// </summary>
        private BlackboardSubscriptionChanged<T> Subscribe<T>(BBKey a, BlackboardSubscriptionChanged<T> action)
        {
            BlackboardSubscriptionChanged<T> callback = (ct, old, value) =>
                                                                {
                                                                    // The format string puts the key last as {3}, after
                                                                    // change type, old value and new value.
                                                                    Configuration.DebugFlags.DebugFlagsCtrl.AssumeSet(
                                                                        CommonHeimdalData.Registry.
                                                                            DumpBlackboardDiagnostics,
                                                                        () =>
                                                                        _log.
                                                                            DebugFormat(
                                                                                "Blackboard item of type. {3} changed. ChangeType: {0}, Old: {1}, New: {2}",
                                                                                ct,
                                                                                old, value, a));
                                                                    action(ct, old, value);
                                                                };
            return callback;
        }

        #endregion

        #region IBlackBoard

        /// <summary>
        /// Every call gets a fresh Guid, so subscribing the same action twice to one key yields two
        /// ids and two service subscriptions, and the service notifies each separately.
        /// </summary>
        void IBlackBoard.Subscribe<T>(BBKey key, BlackboardSubscriptionChanged<T> action)
        {
            var subscriptionId = Guid.NewGuid();
            // The per-key id map is created on the first subscription to that key and is kept
            // afterwards.
            if (!_keySubscriptions.ContainsKey(key))
            {
                _keySubscriptions.Add(key, new Dictionary<Guid, object>());
            }
            var callback = Subscribe(key, action);
            _subscribedActions.Add(subscriptionId, action);

            // The match is on the exact static type T; for example T = object, or a type derived
            // from one of these, falls through to the ArgumentException.
            if (typeof (T) == typeof (bool))
            {
                // The callback is stored before the service is asked to subscribe, so a
                // notification for this id can already be looked up when it arrives.
                _keySubscriptions[key].Add(subscriptionId, callback);
                ServiceClient.SubscribeBool(key, subscriptionId);
            }
            else if (typeof (T) == typeof (LicenseReturnData))
            {
                _keySubscriptions[key].Add(subscriptionId, callback);
                ServiceClient.SubscribeLicenseReturnData(key, subscriptionId);
            }
            else if (typeof (T) == typeof (string))
            {
                _keySubscriptions[key].Add(subscriptionId, callback);
                ServiceClient.SubscribeString(key, subscriptionId);
            }
            else if (typeof (T) == typeof (int))
            {
                _keySubscriptions[key].Add(subscriptionId, callback);
                ServiceClient.SubscribeInt(key, subscriptionId);
            }
            else if (typeof (T) == typeof (TimeSpan))
            {
                _keySubscriptions[key].Add(subscriptionId, callback);
                ServiceClient.SubscribeTimeSpan(key, subscriptionId);
            }
            else if (typeof (T) == typeof (ExceptionList))
            {
                _keySubscriptions[key].Add(subscriptionId, callback);
                ServiceClient.SubscribeExceptionList(key, subscriptionId);
            }
            else if (typeof (T) == typeof (IPAddress))
            {
                _keySubscriptions[key].Add(subscriptionId, callback);
                ServiceClient.SubscribeIPAddress(key, subscriptionId);
            }
            else
            {
                throw new ArgumentException("Unrecognized type in Service side dictionary:" + typeof (T).FullName);
            }
        }

        /// <summary>
        /// Set by the constructor to the duplex channel; every forwarded call and unsubscribe goes
        /// through it.
        /// </summary>
        public IBlackBoardService ServiceClient { get; set; }

        /// <summary>
        /// Dispatches on the runtime type of value, not on T. A null value fails every is test and
        /// reaches the throw, even when T is string.
        /// </summary>
        void IBlackBoard.SetValue<T>(BBKey key, T value)
        {
            Configuration.DebugFlags.DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.DumpBlackboardDiagnostics,
                                                () => _log.DebugFormat("Service setting Key [{0}] with Val [{1}]", key,
                                                                       value));

            if (value is string)
            {
                ServiceClient.SetStringValue(key, value as string);
            }
            else if (value is bool)
            {
                // Convert.ToBoolean and Convert.ToInt32 turn the generic value into the concrete
                // type the typed service calls take.
                ServiceClient.SetBoolValue(key, Convert.ToBoolean(value));
            }
            else if (value is int)
            {
                ServiceClient.SetIntValue(key, Convert.ToInt32(value));
            }
            else if (value is TimeSpan)
            {
                // The TimeSpan is turned back into its concrete type by formatting and parsing;
                // for example a value of 1 minute 30 seconds formats as "00:01:30" and parses to
                // the same TimeSpan.
                ServiceClient.SetTimeSpanValue(key, TimeSpan.Parse(value.ToString()));
            }
            else if (value is ExceptionList)
            {
                ServiceClient.SetExceptionListValue(key, ExceptionList.FromString(value.ToString()));
            }
            else if (value is IPAddress)
            {
                // Formatting and parsing an IPAddress gives an address equal to the one passed in.
                ServiceClient.SetIPAddressValue(key, IPAddress.Parse(value.ToString()));
            }
            else
            {
                throw new ArgumentOutOfRangeException("Don't know how to set this type of data.");
            }
        }

        /// <summary>
        /// Removing a value is not offered through the service proxy; this always throws.
        /// </summary>
        void IBlackBoard.RemoveValue<T>(BBKey key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsubscribes every subscription, on any key, whose stored original action equals action,
        /// and tells the service about each removed id. Keys whose id map becomes empty are left in
        /// _keySubscriptions.
        /// </summary>
        void IBlackBoard.Unsubscribe<T>(BlackboardSubscriptionChanged<T> action)
        {
            // Find all the entries that refer to this action
            foreach (var kv in from kv in _keySubscriptions.ToList() let guidKv = kv.Value select new {Key = kv.Key, GuidDict = guidKv}
                ) // this copies the collection
            {
                // The id list is copied too, so removing ids from the inner map does not disturb
                // the enumeration; every id in an inner map also has an entry in
                // _subscribedActions, so the lookup below finds it.
                var ids = kv.GuidDict.Keys.ToList();

                // The stored callbacks wrap the caller's action, so the action kept for each id is
                // compared; delegate equality requires the same target and method.
                foreach (var id in ids.Where(candidate => _subscribedActions[candidate].Equals(action)))
                {
                    _keySubscriptions[kv.Key].Remove(id);
                    _subscribedActions.Remove(id);
                    // Each removed id is unsubscribed on the service individually.
                    ServiceClient.Unsubscribe(id);
                }
            }
        }

        #endregion

        #region IBlackboardServiceCallback

        void IBlackBoardServiceCallback.BoolSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct, bool old,
                                                                    bool value)
        {
            // The key and id are used as indexers, so a notification for an id that was
            // unsubscribed or never registered throws KeyNotFoundException, and a callback
            // registered under another T throws InvalidCastException at the cast.
            var callback = (BlackboardSubscriptionChanged<bool>) _keySubscriptions[bbkey][idToken];
            callback(ct, old, value);
        }

        void IBlackBoardServiceCallback.LicenseSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct,
                                                                       LicenseReturnData old,
                                                                       LicenseReturnData value)
        {
            var callback = (BlackboardSubscriptionChanged<LicenseReturnData>) _keySubscriptions[bbkey][idToken];
            callback(ct, old, value);
        }

        void IBlackBoardServiceCallback.StringSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct,
                                                                      string old,
                                                                      string value)
        {
            var callback = (BlackboardSubscriptionChanged<string>) _keySubscriptions[bbkey][idToken];
            callback(ct, old, value);
        }

        void IBlackBoardServiceCallback.IntSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct, int old,
                                                                   int value)
        {
            var callback = (BlackboardSubscriptionChanged<int>) _keySubscriptions[bbkey][idToken];
            callback(ct, old, value);
        }

        void IBlackBoardServiceCallback.TimeSpanSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct,
                                                                        TimeSpan old,
                                                                        TimeSpan value)
        {
            var callback = (BlackboardSubscriptionChanged<TimeSpan>) _keySubscriptions[bbkey][idToken];
            callback(ct, old, value);
        }

        void IBlackBoardServiceCallback.ExceptionListSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct,
                                                                             ExceptionList old,
                                                                             ExceptionList value)
        {
            var callback = (BlackboardSubscriptionChanged<ExceptionList>) _keySubscriptions[bbkey][idToken];
            callback(ct, old, value);
        }

        /// <summary>
        /// Implemented as a public method rather than explicitly like the other callbacks, so it is
        /// also callable directly on the class; the lookup and cast behave the same.
        /// </summary>
        public void IPAddressSubscriptionItemChanged(BBKey bbkey, Guid idToken, ChangeType ct,
                                                               IPAddress old,
                                                               IPAddress value)
        {
            var callback = (BlackboardSubscriptionChanged<IPAddress>)_keySubscriptions[bbkey][idToken];
            callback(ct, old, value);
        }

        #endregion

        /// <summary>
        /// Runs once before the first instance is built, so the binding, address and credentials
        /// are in place before any CreateChannel call and are shared by every channel the factory
        /// makes.
        /// </summary>
        static BlackBoardWrapper()
        {
            s_dfc = new DuplexChannelFactory<IBlackBoardService>(typeof (BlackBoardWrapper),
                                                                 ServiceConfig.NamedPipeBinding,
                                                                 ServiceConfig.NamedPipeWcfAddress("BlackboardService"));
            // The service's certificate is checked by CertificateValidator instead of the default
            // chain validation, and the client presents ServiceConfig.Certificate as its own
            // certificate.
            s_dfc.Credentials.ServiceCertificate.Authentication.CertificateValidationMode =
                X509CertificateValidationMode.Custom;
            s_dfc.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator =
                new CertificateValidator();
            s_dfc.Credentials.ClientCertificate.Certificate = ServiceConfig.Certificate;
        }
    }
}
