// Stand-in for MvvmCross 4's messenger plugin: typed publish/subscribe, delivered synchronously on the
// publisher's thread (or on the main thread); the hub holds subscriptions weakly and the returned token holds
// them strongly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender), "A message needs a sender.");
        }

        public object Sender { get; }
    }

    /// <summary>Keeps a subscription alive; disposing it unsubscribes.</summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly object _strongReference;
        private Action _unsubscribe;

        internal MvxSubscriptionToken(Guid id, object strongReference, Action unsubscribe)
        {
            Id = id;
            _strongReference = strongReference;
            _unsubscribe = unsubscribe;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            var unsubscribe = _unsubscribe;
            _unsubscribe = null;
            unsubscribe?.Invoke();
            GC.KeepAlive(_strongReference);
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private sealed class Subscription
        {
            public Subscription(Guid id, Delegate action)
            {
                Id = id;
                Action = new WeakReference(action);
            }

            public Guid Id { get; }

            public WeakReference Action { get; }

            public volatile bool Removed;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            if (deliveryAction == null)
            {
                throw new ArgumentNullException(nameof(deliveryAction));
            }
            var subscription = new Subscription(Guid.NewGuid(), deliveryAction);
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list))
                {
                    _subscriptions[typeof(TMessage)] = list = new List<Subscription>();
                }
                list.Add(subscription);
            }
            return new MvxSubscriptionToken(subscription.Id, deliveryAction, () => Remove(subscription.Id));
        }

        /// <summary>As Subscribe, but each message is delivered on the main thread.</summary>
        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            // Delivery goes through Xamarin.Forms' Device here, and runs inline when Forms has no
            // platform set, unlike MvvmCross, which hands each delivery to its registered
            // main-thread dispatcher.
            return Subscribe<TMessage>(message => MvvmCross.Core.ViewModels.MvxMainThread.Run(() => deliveryAction(message)));
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            if (subscriptionToken != null)
            {
                Remove(subscriptionToken.Id);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            if (message.Sender == null)
            {
                throw new ArgumentException("A message needs a sender.", nameof(message));
            }
            Subscription[] snapshot;
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list))
                {
                    return;
                }
                list.RemoveAll(s => !s.Action.IsAlive);
                snapshot = list.ToArray();
            }
            foreach (var subscription in snapshot)
            {
                // A handler may unsubscribe itself or others while this message is being delivered.
                if (!subscription.Removed && subscription.Action.Target is Action<TMessage> action)
                {
                    action(message);
                }
            }
        }

        private void Remove(Guid id)
        {
            lock (_lock)
            {
                foreach (var list in _subscriptions.Values)
                {
                    foreach (var subscription in list.Where(s => s.Id == id))
                    {
                        subscription.Removed = true;
                    }
                    list.RemoveAll(s => s.Id == id);
                }
            }
        }
    }
}

namespace MvvmCross.Plugins.Messenger.Subscriptions
{
    // Imported by the app but none of its types are used.
    internal static class SubscriptionsNamespace
    {
    }
}
