// Stand-in for MvvmCross' IoC container (Mvx.IoCProvider): registrations and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross
{
    public static class Mvx
    {
        public static IoC.IMvxIoCProvider IoCProvider { get; set; } = new IoC.MvxIoCContainer();
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        bool CanResolve<T>() where T : class;
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    /// <summary>Resolves registered types and builds others through their widest constructor whose parameters resolve.</summary>
    public class MvxIoCContainer : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();
        private readonly object _lock = new object();

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
            => Register(typeof(TInterface), () => instance);

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
            => Register(typeof(TFrom), () => IoCConstruct(typeof(TTo)));

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
            => Register(typeof(TInterface), constructor);

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => LazyConstructAndRegisterSingleton<TInterface>(() => (TInterface)IoCConstruct(typeof(TType)));

        public void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            var instance = new Lazy<TInterface>(constructor);
            Register(typeof(TInterface), () => instance.Value);
        }

        public bool CanResolve<T>() where T : class
        {
            lock (_lock)
            {
                return _resolvers.ContainsKey(typeof(T));
            }
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            Func<object> resolver;
            lock (_lock)
            {
                if (!_resolvers.TryGetValue(type, out resolver))
                {
                    // An unregistered type throws InvalidOperationException in this stub, where
                    // MvvmCross throws its own MvxIoCResolveException.
                    throw new InvalidOperationException($"Kein Typ für {type.FullName} registriert.");
                }
            }
            return resolver();
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                {
                    return constructor.Invoke(parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray());
                }
            }
            // Here too the stub throws InvalidOperationException, where MvvmCross throws
            // MvxIoCResolveException.
            throw new InvalidOperationException($"{type.FullName} kann nicht erzeugt werden: Parameter nicht auflösbar.");
        }

        private bool CanResolve(Type type)
        {
            lock (_lock)
            {
                return _resolvers.ContainsKey(type);
            }
        }

        private void Register(Type type, Func<object> resolver)
        {
            lock (_lock)
            {
                _resolvers[type] = resolver;
            }
        }
    }

    /// <summary>Kept by the linker hints of the app; property injection is not used.</summary>
    public class MvxPropertyInjector
    {
    }
}

namespace MvvmCross.Base
{
    public static class MvxDisposableExtensions
    {
        public static void DisposeIfDisposable(this object thing) => (thing as IDisposable)?.Dispose();
    }
}
