using System;

/// <summary>
/// Names the column of a Google sheet that fills the field, or that is handed to the method, when the sheet is
/// imported.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
public class GoogleFieldNameAttribute : Attribute
{
	private readonly string m_name;

	public GoogleFieldNameAttribute(string name)
	{
		m_name = name;
	}

	public string Name
	{
		get { return m_name; }
	}
}
