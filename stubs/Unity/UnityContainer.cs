// Stand-in for the Microsoft.Practices.Unity container API (IUnityContainer, UnityContainer,
// ContainerControlledLifetimeManager, ResolverOverride) as this program calls it. The container work
// is handed on to the Unity 5 package, which serves the same container under the namespace "Unity".
using System;
using System.Linq;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Dependency injection container: type registrations and resolution.
    /// </summary>
    public interface IUnityContainer : IDisposable
    {
        /// <summary>
        /// Maps <paramref name="from"/> to <paramref name="to"/>; a null lifetime manager builds a new object on each resolve.
        /// </summary>
        IUnityContainer RegisterType(Type from, Type to, LifetimeManager lifetimeManager);

        /// <summary>
        /// Maps <paramref name="from"/> to <paramref name="to"/> under a registration name (null is the default registration).
        /// </summary>
        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager);

        /// <summary>
        /// Resolves the default registration of <typeparamref name="T"/>.
        /// </summary>
        T Resolve<T>(params ResolverOverride[] overrides);
    }

    /// <summary>
    /// Container that keeps its registrations in a Unity 5 container.
    /// </summary>
    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer inner = new global::Unity.UnityContainer();

        public IUnityContainer RegisterType(Type from, Type to, LifetimeManager lifetimeManager)
        {
            return RegisterType(from, to, null, lifetimeManager);
        }

        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager)
        {
            inner.RegisterType(from, to, name, lifetimeManager == null ? null : lifetimeManager.CreateInner());
            return this;
        }

        public T Resolve<T>(params ResolverOverride[] overrides)
        {
            global::Unity.Resolution.ResolverOverride[] innerOverrides = (overrides ?? new ResolverOverride[0]).Select(o => o.CreateInner()).ToArray();
            return (T)inner.Resolve(typeof(T), null, innerOverrides);
        }

        public void Dispose()
        {
            inner.Dispose();
        }
    }

    /// <summary>
    /// Decides how long a resolved object lives.
    /// </summary>
    public abstract class LifetimeManager
    {
        internal abstract global::Unity.Lifetime.ITypeLifetimeManager CreateInner();
    }

    /// <summary>
    /// One object per container, made on first resolve and kept until the container is disposed.
    /// </summary>
    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        internal override global::Unity.Lifetime.ITypeLifetimeManager CreateInner()
        {
            return new global::Unity.Lifetime.ContainerControlledLifetimeManager();
        }
    }

    /// <summary>
    /// Replaces a value while one object graph is built.
    /// </summary>
    public abstract class ResolverOverride
    {
        internal abstract global::Unity.Resolution.ResolverOverride CreateInner();
    }
}
