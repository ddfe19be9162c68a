using System;

/// <summary>
/// Marks a component class whose data is not meant to be serialized with its entity.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class NonSerializableDataAttribute : Attribute
{
}
