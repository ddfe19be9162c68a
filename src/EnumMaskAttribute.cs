using UnityEngine;

/// <summary> 
/// Property attribute for enum masks.
/// </summary>
public class EnumMaskAttribute : PropertyAttribute
{
    /// <summary>
    /// Optional label; left null by the parameterless constructor.
    /// </summary>
    public string name;

    /// <summary>
    /// Create an EnumMask property attribute.
    /// </summary>
    public EnumMaskAttribute() { }
    public EnumMaskAttribute(string name) { this.name = name; }
}
