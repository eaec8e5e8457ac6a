// Stand-in for Zenject's DiContainer: holds the bindings, builds objects through their
// constructors, fills [Inject] fields, properties and methods, and keeps the singletons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ModestTree;

namespace Zenject
{
    public class DiContainer
    {
        const BindingFlags MemberFlags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        readonly object _lock = new object();
        readonly Dictionary<Type, List<BindInfo>> _bindings = new Dictionary<Type, List<BindInfo>>();
        readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        readonly HashSet<Type> _underConstruction = new HashSet<Type>();

        public DiContainer()
        {
            // The container answers requests for itself, as Zenject's does.
            BindInstance(this);
        }

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>()
        {
            var info = new BindInfo { ContractType = typeof(TContract), ConcreteType = typeof(TContract) };
            lock (_lock)
            {
                if (!_bindings.TryGetValue(info.ContractType, out List<BindInfo> list))
                {
                    list = new List<BindInfo>();
                    _bindings.Add(info.ContractType, list);
                }

                list.Add(info);
            }

            return new ConcreteIdBinderGeneric<TContract>(info);
        }

        public void BindInstance<TContract>(TContract instance)
        {
            Bind<TContract>().FromInstance(instance);
        }

        public TContract Resolve<TContract>()
        {
            return (TContract)Resolve(typeof(TContract));
        }

        public object Resolve(Type contractType)
        {
            lock (_lock)
            {
                BindInfo info = FindBinding(contractType);
                if (info == null)
                {
                    throw new ZenjectException("Unable to resolve '" + contractType + "': it has no binding.");
                }

                return GetInstance(info);
            }
        }

        /// <summary>Null when nothing is bound to the type.</summary>
        public TContract TryResolve<TContract>() where TContract : class
        {
            return (TContract)TryResolve(typeof(TContract));
        }

        public object TryResolve(Type contractType)
        {
            lock (_lock)
            {
                BindInfo info = FindBinding(contractType);
                return info == null ? null : GetInstance(info);
            }
        }

        /// <summary>Fills the [Inject] fields and properties of an existing object, then calls its [Inject] methods.</summary>
        public void Inject(object injectable)
        {
            Assert.IsNotNull(injectable, "Inject was given null.");
            lock (_lock)
            {
                InjectMembers(injectable);
            }
        }

        BindInfo FindBinding(Type contractType)
        {
            if (!_bindings.TryGetValue(contractType, out List<BindInfo> list) || list.Count == 0)
            {
                return null;
            }

            if (list.Count > 1)
            {
                throw new ZenjectException("Found multiple bindings for '" + contractType + "' where one was expected.");
            }

            return list[0];
        }

        object GetInstance(BindInfo info)
        {
            if (info.HasInstance)
            {
                if (!info.InstanceInjected)
                {
                    info.InstanceInjected = true;
                    InjectMembers(info.Instance);
                }

                return info.Instance;
            }

            if (info.Method != null)
            {
                if (info.Scope != ScopeTypes.Transient && info.HasCached)
                {
                    return info.Cached;
                }

                object made = info.Method(new InjectContext(this));
                if (info.Scope != ScopeTypes.Transient)
                {
                    info.HasCached = true;
                    info.Cached = made;
                }

                return made;
            }

            switch (info.Scope)
            {
                case ScopeTypes.Singleton:
                    if (!_singletons.TryGetValue(info.ConcreteType, out object single))
                    {
                        single = Instantiate(info.ConcreteType);
                        _singletons[info.ConcreteType] = single;
                    }

                    return single;
                default:
                    return Instantiate(info.ConcreteType);
            }
        }

        object Instantiate(Type concreteType)
        {
            if (concreteType.IsAbstract || concreteType.IsInterface)
            {
                throw new ZenjectException("Cannot create '" + concreteType + "': it is abstract or an interface.");
            }

            if (!_underConstruction.Add(concreteType))
            {
                throw new ZenjectException("Circular dependency found while creating '" + concreteType + "'.");
            }

            try
            {
                ConstructorInfo constructor = ChooseConstructor(concreteType);
                object instance;
                if (constructor == null)
                {
                    // Value types without a declared constructor.
                    instance = Activator.CreateInstance(concreteType);
                }
                else
                {
                    object[] args = constructor.GetParameters().Select(ResolveParameter).ToArray();
                    try
                    {
                        instance = constructor.Invoke(args);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw new ZenjectException("Error while creating '" + concreteType + "'.", e.InnerException);
                    }
                }

                InjectMembers(instance);
                return instance;
            }
            finally
            {
                _underConstruction.Remove(concreteType);
            }
        }

        static ConstructorInfo ChooseConstructor(Type type)
        {
            ConstructorInfo[] constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            ConstructorInfo[] marked = constructors.Where(c => c.IsDefined(typeof(InjectAttribute), true)).ToArray();
            if (marked.Length > 1)
            {
                throw new ZenjectException("'" + type + "' has more than one [Inject] constructor.");
            }

            if (marked.Length == 1)
            {
                return marked[0];
            }

            // Without a marked one, the constructor taking the fewest parameters.
            return constructors.OrderBy(c => c.GetParameters().Length).FirstOrDefault();
        }

        object ResolveParameter(ParameterInfo parameter)
        {
            BindInfo info = FindBinding(parameter.ParameterType);
            if (info == null)
            {
                // A parameter with a default value is optional.
                if (parameter.HasDefaultValue)
                {
                    return parameter.DefaultValue;
                }

                throw new ZenjectException("Unable to resolve '" + parameter.ParameterType + "' for parameter '"
                    + parameter.Name + "' of '" + parameter.Member.DeclaringType + "'.");
            }

            return GetInstance(info);
        }

        void InjectMembers(object instance)
        {
            // Base classes first, and all fields and properties before any method.
            var hierarchy = new List<Type>();
            for (Type t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                hierarchy.Insert(0, t);
            }

            foreach (Type type in hierarchy)
            {
                foreach (FieldInfo field in type.GetFields(MemberFlags))
                {
                    if (field.IsDefined(typeof(InjectAttribute), true))
                    {
                        field.SetValue(instance, ResolveMember(field.FieldType, type, field.Name));
                    }
                }

                foreach (PropertyInfo property in type.GetProperties(MemberFlags))
                {
                    if (!property.IsDefined(typeof(InjectAttribute), true))
                    {
                        continue;
                    }

                    MethodInfo setter = property.GetSetMethod(true);

                    if (setter == null)
                    {
                        throw new ZenjectException("[Inject] property '" + property.Name + "' of '" + type + "' has no setter.");
                    }

                    setter.Invoke(instance, new[] { ResolveMember(property.PropertyType, type, property.Name) });
                }
            }

            foreach (Type type in hierarchy)
            {
                foreach (MethodInfo method in type.GetMethods(MemberFlags))
                {
                    if (!method.IsDefined(typeof(InjectAttribute), true))
                    {
                        continue;
                    }

                    object[] args = method.GetParameters().Select(ResolveParameter).ToArray();
                    try
                    {
                        method.Invoke(instance, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw new ZenjectException("Error in [Inject] method '" + method.Name + "' of '" + type + "'.", e.InnerException);
                    }
                }
            }
        }

        /// <summary>
        /// Every [Inject] field and property must have a binding in this stub, which never reads an
        /// optional flag; Zenject instead leaves a member marked optional at its default when
        /// nothing is bound to its type.
        /// </summary>
        object ResolveMember(Type memberType, Type owner, string name)
        {
            BindInfo info = FindBinding(memberType);
            if (info == null)
            {
                throw new ZenjectException("Unable to resolve '" + memberType + "' for member '" + name + "' of '" + owner + "'.");
            }

            return GetInstance(info);
        }
    }
}
