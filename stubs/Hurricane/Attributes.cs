// Stand-in for the uneX.Hurricane framework: the attributes that name a default implementation.
using System;

namespace uneX.Hurricane.Attributes
{
    public enum InstanceType
    {
        SingleInstance,
        NewInstance,
        PerTessRequest
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class DefaultImplementationIsAttribute : Attribute
    {
        public Type Type { get; set; }
        public InstanceType InstanceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultImplementationOfAttribute : Attribute
    {
        public Type Type { get; set; }
        public InstanceType InstanceType { get; set; }
    }
}
