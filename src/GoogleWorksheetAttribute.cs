using System;

/// <summary>
/// Marks an asset that a Google worksheet fills, and names the type of its rows.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class GoogleWorksheetAttribute : Attribute
{
	private readonly Type m_rowType;

	public GoogleWorksheetAttribute(Type rowType)
	{
		m_rowType = rowType;
	}

	public Type RowType
	{
		get { return m_rowType; }
	}
}
