using System;

/// <summary>
/// Names the column of a Google sheet that fills the field, or that is handed to the method, when the sheet is
/// imported. The import is a tool of the editor; no script reads the name.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
public class GoogleFieldNameAttribute : Attribute
{
	public GoogleFieldNameAttribute(string name)
	{
	}
}
