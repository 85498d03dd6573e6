using System;
using UnityEngine;

/// <summary>
/// Shows an enum field as a mask of the enum's values in the inspector. The inspector's drawer is a tool of the
/// editor; no script reads the type or the format.
/// </summary>
public class MaskEnumAttribute : PropertyAttribute
{
	public enum DisplayFormat
	{
		ShowAsBoolList
	}

	public MaskEnumAttribute(Type enumType, DisplayFormat format)
	{
	}
}
