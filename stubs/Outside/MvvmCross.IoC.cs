// Stand-in for MvvmCross 4's IoC (MvvmCross.Platform.Mvx, the MvvmCross.Platform.IoC type-registration
// extensions) and MvxTrace: a small thread-safe container with singletons, lazy singletons, per-call types
// and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        /// <summary>Forgets every registration (for tests and for a fresh start of the app).</summary>
        public static void ClearAll()
        {
            lock (_lock)
            {
                _resolvers.Clear();
            }
        }

        public static bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public static bool CanResolve(Type type)
        {
            lock (_lock)
            {
                return _resolvers.ContainsKey(type);
            }
        }

        public static T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public static object Resolve(Type type)
        {
            if (TryResolve(type, out var result))
            {
                return result;
            }
            // An unregistered type gives InvalidOperationException in this stub, unlike MvvmCross,
            // which throws its own MvxIoCResolveException, so code that catches only that type
            // will not catch this one.
            throw new InvalidOperationException($"Mvx: nothing is registered for {type.FullName}.");
        }

        public static bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var result);
            resolved = result as T;
            return found;
        }

        public static bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (_lock)
            {
                _resolvers.TryGetValue(type, out resolver);
            }
            // The resolver runs outside the lock so that constructors may resolve their own dependencies.
            resolved = resolver?.Invoke();
            return resolver != null;
        }

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
            => RegisterSingleton(typeof(TInterface), instance);

        /// <summary>Lazy: the factory runs on the first Resolve, once.</summary>
        public static void RegisterSingleton<TInterface>(Func<TInterface> factory) where TInterface : class
            => LazyConstructAndRegisterSingleton(factory);

        public static void RegisterSingleton(Type interfaceType, object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance), $"Mvx: null singleton for {interfaceType.FullName}.");
            }
            Register(interfaceType, () => instance);
        }

        public static void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> factory) where TInterface : class
        {
            var once = new Once(() => factory());
            Register(typeof(TInterface), once.Get);
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
            => LazyConstructAndRegisterSingleton<TInterface>(() => (TInterface)IocConstruct(typeof(TType)));

        /// <summary>Each Resolve builds a new TTo by constructor injection.</summary>
        public static void RegisterType<TFrom, TTo>()
            where TFrom : class
            where TTo : class, TFrom
            => RegisterType(typeof(TFrom), typeof(TTo));

        public static void RegisterType(Type fromType, Type toType)
            => Register(fromType, () => IocConstruct(toType));

        internal static void Register(Type type, Func<object> resolver)
        {
            lock (_lock)
            {
                _resolvers[type] = resolver;
            }
        }

        /// <summary>
        /// Builds its value on first use, once; unlike Lazy it does not keep a failure, so a later call
        /// tries again, and it reports a circular dependency instead of recursing.
        /// </summary>
        internal sealed class Once
        {
            private readonly Func<object> _factory;
            private bool _created;
            private bool _building;
            private object _value;

            public Once(Func<object> factory)
            {
                _factory = factory;
            }

            public object Get()
            {
                lock (this)
                {
                    if (!_created)
                    {
                        if (_building)
                        {
                            throw new InvalidOperationException("Mvx: circular dependency while building a singleton.");
                        }
                        _building = true;
                        try
                        {
                            _value = _factory();
                            _created = true;
                        }
                        finally
                        {
                            _building = false;
                        }
                    }
                    return _value;
                }
            }
        }

        public static T IocConstruct<T>() where T : class => (T)IocConstruct(typeof(T));

        /// <summary>
        /// Builds a type with its public constructor of most parameters whose parameters all resolve
        /// (or are optional).
        /// </summary>
        public static object IocConstruct(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                if (!parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                {
                    continue;
                }
                var arguments = parameters
                    .Select(p => TryResolve(p.ParameterType, out var value) ? value : p.DefaultValue)
                    .ToArray();
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
            throw new InvalidOperationException(
                $"Mvx: cannot construct {type.FullName}: no public constructor has all its parameters registered.");
        }
    }
}

namespace MvvmCross.Platform.IoC
{
    /// <summary>One implementation type and the service (interface) types it is registered under.</summary>
    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(IList<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }

        public IList<Type> ServiceTypes { get; }

        public Type ImplementationType { get; }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
            => types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        /// <summary>One instance per implementation, built on first use and shared by all its interfaces.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            foreach (var pair in pairs)
            {
                var implementationType = pair.ImplementationType;
                var once = new Mvx.Once(() => Mvx.IocConstruct(implementationType));
                foreach (var serviceType in pair.ServiceTypes)
                {
                    Mvx.Register(serviceType, once.Get);
                }
            }
        }
    }
}

namespace MvvmCross.Platform.Platform
{
    public static class MvxTrace
    {
        public static void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message, "mvx");
        }

        public static void Trace(Func<string> message)
        {
            Trace(message?.Invoke());
        }
    }
}

namespace MvvmCross.Platform.Plugins
{
    // Imported by the app but none of its types are used.
    internal static class PluginsNamespace
    {
    }
}
