using System;

/// <summary>
/// Marks an asset that a Google worksheet fills, and names the type of its rows. The import is a tool of the
/// editor; no script reads the type.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class GoogleWorksheetAttribute : Attribute
{
	public GoogleWorksheetAttribute(Type rowType)
	{
	}
}
