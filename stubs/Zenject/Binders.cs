// Stand-in for Zenject's fluent binders: Bind<T>().To<U>(), FromInstance, FromMethod and the
// AsSingle / AsTransient scopes.
using System;

namespace Zenject
{
    public enum ScopeTypes
    {
        Transient,
        Singleton,
    }

    /// <summary>One Bind call: the contract asked for and how its instance is made.</summary>
    public class BindInfo
    {
        public Type ContractType;
        public Type ConcreteType;
        public ScopeTypes Scope = ScopeTypes.Transient;
        public bool HasInstance;
        public object Instance;
        public Func<InjectContext, object> Method;

        // Filled by the container: the instance kept by a FromMethod singleton, and
        // whether a FromInstance object has had its [Inject] members filled yet.
        internal bool HasCached;
        internal object Cached;
        internal bool InstanceInjected;
    }

    /// <summary>What a FromMethod callback is told about the request it answers.</summary>
    public class InjectContext
    {
        public InjectContext(DiContainer container)
        {
            Container = container;
        }

        public DiContainer Container { get; }
    }

    public class ScopeBinder
    {
        protected readonly BindInfo Info;

        internal ScopeBinder(BindInfo info)
        {
            Info = info;
        }

        /// <summary>One instance per concrete type, shared by every AsSingle binding to it.</summary>
        public void AsSingle()
        {
            Info.Scope = ScopeTypes.Singleton;
        }

        /// <summary>A new instance on every request.</summary>
        public void AsTransient()
        {
            Info.Scope = ScopeTypes.Transient;
        }
    }

    public class FromBinderGeneric<TContract> : ScopeBinder
    {
        internal FromBinderGeneric(BindInfo info) : base(info)
        {
        }

        public ScopeBinder FromInstance(TContract instance)
        {
            ModestTree.Assert.That(instance != null, "FromInstance was given null for " + Info.ContractType);
            Info.HasInstance = true;
            Info.Instance = instance;
            Info.ConcreteType = instance.GetType();
            return this;
        }

        public ScopeBinder FromMethod(Func<InjectContext, TContract> method)
        {
            ModestTree.Assert.IsNotNull(method, "FromMethod was given no method for " + Info.ContractType);
            Info.Method = context => method(context);
            return this;
        }
    }

    public class ConcreteIdBinderGeneric<TContract> : FromBinderGeneric<TContract>
    {
        internal ConcreteIdBinderGeneric(BindInfo info) : base(info)
        {
        }

        public FromBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            Info.ConcreteType = typeof(TConcrete);
            return new FromBinderGeneric<TConcrete>(Info);
        }
    }
}
