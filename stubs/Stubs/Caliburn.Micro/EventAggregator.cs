// Replacement for Caliburn.Micro's event aggregator: subscribers are held weakly and get every published
// message whose type matches one of the IHandle<T> they implement (T may be a base type or an interface of it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    /// <summary>Marks a subscriber of the event aggregator.</summary>
    public partial interface IHandle
    {
    }

    public partial interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public partial interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        /// <summary>Delivers the message to the subscribers, through marshal (which runs the delivery where it wants).</summary>
        void Publish(object message, Action<Action> marshal);
    }

    public partial class EventAggregator : IEventAggregator
    {
        readonly List<Handler> handlers = new List<Handler>();

        public virtual void Subscribe(object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (handlers)
            {
                if (handlers.Any(h => h.Matches(subscriber))) return;
                handlers.Add(new Handler(subscriber));
            }
        }

        public virtual void Unsubscribe(object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (handlers)
                handlers.RemoveAll(h => h.Matches(subscriber));
        }

        public virtual void Publish(object message, Action<Action> marshal)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (marshal == null) throw new ArgumentNullException(nameof(marshal));
            marshal(() =>
            {
                Handler[] toNotify;
                lock (handlers)
                    toNotify = handlers.ToArray();
                Type messageType = message.GetType();
                List<Handler> dead = toNotify.Where(h => !h.Handle(messageType, message)).ToList();
                if (dead.Count > 0)
                    lock (handlers)
                        handlers.RemoveAll(dead.Contains);
            });
        }

        /// <summary>A weakly held subscriber and its Handle methods by message type.</summary>
        sealed class Handler
        {
            readonly WeakReference reference;
            readonly Dictionary<Type, MethodInfo> methods = new Dictionary<Type, MethodInfo>();

            public Handler(object subscriber)
            {
                reference = new WeakReference(subscriber);
                foreach (Type handle in subscriber.GetType().GetInterfaces())
                {
                    if (handle.IsGenericType && handle.GetGenericTypeDefinition() == typeof(IHandle<>))
                        methods[handle.GetGenericArguments()[0]] = handle.GetMethod(nameof(IHandle<object>.Handle));
                }
            }

            public bool Matches(object subscriber) => ReferenceEquals(reference.Target, subscriber);

            /// <summary>Gives the message to each matching Handle; false when the subscriber is gone.</summary>
            public bool Handle(Type messageType, object message)
            {
                object target = reference.Target;
                if (target == null) return false;
                foreach (KeyValuePair<Type, MethodInfo> pair in methods)
                {
                    if (!pair.Key.IsAssignableFrom(messageType)) continue;
                    try
                    {
                        pair.Value.Invoke(target, new[] { message });
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
                return true;
            }
        }
    }

    public static partial class EventAggregatorExtensions
    {
        /// <summary>Delivers the message on the calling thread.</summary>
        public static void PublishOnCurrentThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, action => action());
        }

        /// <summary>Delivers the message on the frame loop's thread and waits for it.</summary>
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }

        /// <summary>Queues the delivery of the message for the frame loop's thread.</summary>
        public static void BeginPublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.BeginOnUIThread);
        }
    }
}
