// Replacement for Caliburn.Micro's SimpleContainer: only the registrations src/ makes (Instance, Singleton,
// Handler) and GetInstance, with constructor injection of registered services into the singletons it builds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    public partial class SimpleContainer
    {
        readonly Dictionary<Type, Func<SimpleContainer, object>> handlers = new Dictionary<Type, Func<SimpleContainer, object>>();

        /// <summary>Registers an existing object as the service.</summary>
        public SimpleContainer Instance<TService>(TService instance)
        {
            return Register(typeof(TService), container => instance);
        }

        /// <summary>Registers a type built once, on first request.</summary>
        public SimpleContainer Singleton<TImplementation>()
        {
            return Singleton<TImplementation, TImplementation>();
        }

        /// <summary>Registers an implementation built once, on first request, for a service.</summary>
        public SimpleContainer Singleton<TService, TImplementation>() where TImplementation : TService
        {
            object singleton = null;
            var gate = new object();
            return Register(typeof(TService), container =>
            {
                lock (gate)
                    return singleton ??= container.BuildInstance(typeof(TImplementation));
            });
        }

        /// <summary>Registers a function that gives the service each time it is requested.</summary>
        public SimpleContainer Handler<TService>(Func<SimpleContainer, object> handler)
        {
            return Register(typeof(TService), handler);
        }

        public TService GetInstance<TService>()
        {
            return (TService)GetInstance(typeof(TService), null);
        }

        /// <summary>The registered service, or null when none is registered. Nothing in src/ registers under a key,
        /// so the key (the shape IoC.GetInstance has) takes no part in the search.</summary>
        public object GetInstance(Type service, string key)
        {
            Func<SimpleContainer, object> handler;
            lock (handlers)
                handlers.TryGetValue(service, out handler);
            return handler?.Invoke(this);
        }

        SimpleContainer Register(Type service, Func<SimpleContainer, object> handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            lock (handlers)
                handlers[service] = handler;
            return this;
        }

        /// <summary>Builds a type through its public constructor with the most parameters, each one taken from
        /// the container (null when its type is not registered).</summary>
        object BuildInstance(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                throw new InvalidOperationException($"{type} has no public constructor to build it with.");
            object[] args = constructor.GetParameters().Select(p => GetInstance(p.ParameterType, null)).ToArray();
            try
            {
                return constructor.Invoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
