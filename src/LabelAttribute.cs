using UnityEngine;

/// <summary>
/// Macro for GUILayout.Label() call.
/// </summary>
public class LabelAttribute : PropertyAttribute
{
    /// <summary>
    /// Use the Variable name as the label
    /// </summary>
    public LabelAttribute() {}
}
