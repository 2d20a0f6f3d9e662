using System;

namespace ZALRAZO.Unity.Validator
{
    /// <summary>
    /// Marks a serialized reference that must be set in the scene.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a serialized reference that may stay empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OptionalAttribute : Attribute
    {
    }
}
