using System;

/// <summary>
/// Marks a serialized field as shown but not editable in the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReadOnlyInEditorAttribute : Attribute
{
}
