// Stand-in for Zenject's InjectAttribute and InjectOptionalAttribute: they mark the fields,
// properties and methods that DiContainer.Inject fills; an optional one stays unset when its type
// is not bound.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Constructor)]
    public class InjectAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter)]
    public class InjectOptionalAttribute : InjectAttribute
    {
    }
}
