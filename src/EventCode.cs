using System;

/// <summary>
/// An event code of any of the event enums, held as a value that converts to and from System.Enum.
/// </summary>
public struct EventCode
{
	readonly Enum m_value;

	public EventCode(Enum value)
	{
		m_value = value;
	}

	public static implicit operator EventCode(Enum value)
	{
		return new EventCode(value);
	}

	public static implicit operator Enum(EventCode code)
	{
		return code.m_value;
	}
}
