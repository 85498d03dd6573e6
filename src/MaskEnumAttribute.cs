using System;
using UnityEngine;

/// <summary>
/// Shows an enum field as a mask of the enum's values in the inspector.
/// </summary>
public class MaskEnumAttribute : PropertyAttribute
{
	public enum DisplayFormat
	{
		ShowAsBoolList
	}

	private readonly Type m_enumType;
	private readonly DisplayFormat m_format;

	public MaskEnumAttribute(Type enumType, DisplayFormat format)
	{
		m_enumType = enumType;
		m_format = format;
	}

	public Type EnumType
	{
		get { return m_enumType; }
	}

	public DisplayFormat Format
	{
		get { return m_format; }
	}
}
