using UnityEngine;
using System;

// PropertyAttribute lets u make a custom attribute
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
public class ConditionalHideAttribute : PropertyAttribute
{
    /// <summary>
    /// Specify whether or not property is shown after check
    /// </summary>
    public bool HideInInspector;
    /// <summary>
    /// Specify the field you want to check
    /// </summary>
	public string ConditionalSourceField = string.Empty;
	
    /// <summary>
    /// Referenced field must be boolean, will hide/show on check as true
    /// </summary>
    /// <param name="conditionalSourceField"></param>
    public ConditionalHideAttribute(string conditionalSourceField)
    {
        // The named field is checked when drawn, and HideInInspector defaults to false here.
        ConditionalSourceField = conditionalSourceField;
        HideInInspector = false; 
    }

    /// <summary>
    /// Referenced field must be boolean, will hide/show on given check
    /// </summary>
    /// <param name="conditionalSourceField"></param>
    /// <param name="hideInInspector"></param>
    public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector)
    {
        // HideInInspector comes from the caller; this is the only constructor that can set it
        // true.
        ConditionalSourceField = conditionalSourceField;
        HideInInspector = hideInInspector;
    }
}
