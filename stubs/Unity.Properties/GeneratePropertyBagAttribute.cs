// Stand-in for Unity.Properties' GeneratePropertyBag attribute: a marker only.
using System;

namespace Unity.Properties
{
    [AttributeUsage(AttributeTargets.Class)] public class GeneratePropertyBagAttribute : Attribute { }
}
