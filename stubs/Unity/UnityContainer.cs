// Stand-in for the Microsoft.Practices.Unity container API (IUnityContainer, UnityContainer,
// ContainerControlledLifetimeManager, ResolverOverride) as this program calls it. The container work
// is handed on to the Unity 5 package, which serves the same container under the namespace "Unity".
using System;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Dependency injection container: type registrations and resolution.
    /// </summary>
    public interface IUnityContainer
    {
        /// <summary>
        /// Maps <paramref name="from"/> to <paramref name="to"/>; a null lifetime manager builds a new object on each resolve.
        /// </summary>
        IUnityContainer RegisterType(Type from, Type to, LifetimeManager lifetimeManager);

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
            inner.RegisterType(from, to, null, lifetimeManager == null ? null : lifetimeManager.CreateInner());
            return this;
        }

        /// <summary>
        /// No override type is defined here, so the overrides given are always none.
        /// </summary>
        public T Resolve<T>(params ResolverOverride[] overrides)
        {
            return (T)inner.Resolve(typeof(T), null);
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
    /// One object per container, made on first resolve.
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
    }
}
