// Stand-in for Zenject's [Inject] attribute: marks the constructor, fields, properties and
// methods that DiContainer fills in.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Property
        | AttributeTargets.Method | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
    }
}
