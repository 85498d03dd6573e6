using UnityEngine;
using System;

/// <summary>
/// Attribute used to make a float or int variable in a script be restricted to a specific minimum and maximum value.
/// </summary>
// PropertyAttribute lets u make a custom attribute
public class MinMaxAttribute : PropertyAttribute
{
	#region Instance Variables
	
	/// <summary>
	/// Bounds are stored as ints, so float arguments lose their fraction.
	/// </summary>
	private int m_nMinimum;
	private int m_nMaximum;
	/// <summary>
	/// Range is only an inspector hint; the constructor does not clamp a negative value.
	/// </summary>
	[Range(0,int.MaxValue)]	
	private int m_nDecimalPoints;
	
	#endregion	// Instance Variables
	
	#region Constructors
	
	/// <summary>
	/// The min and max value for a float that will be drawn in the inspector as a slider
	/// </summary>
	/// <param name="fMin"></param>
	/// <param name="fMax"></param>
	public MinMaxAttribute(float fMin = 0, float fMax = 0, int nDecimalPoints = 0)
	{
		// The cast truncates toward zero: 2.7 becomes 2 and -1.5 becomes -1.
		this.m_nMinimum = (int)fMin;
		this.m_nMaximum = (int)fMax;
		this.m_nDecimalPoints = nDecimalPoints;
	}
	
	#endregion	// Constructors
	
	#region Public Properties
	
	/// <summary>
	/// Gets the minimum value property
	/// </summary>
	public int Min
	{
		get { return this.m_nMinimum; }
	}
	
	/// <summary>
	/// Gets the maximum value property
	/// </summary>
	public int Max
	{
		get { return this.m_nMaximum; }
	}
	
	public int DecimalPoints
	{
		get { return this.m_nDecimalPoints; }
	}
	
	#endregion	// Public Properties
}        
