using System;
using UnityEngine;

/// <summary>
/// Cached range class
/// </summary>
[Serializable]
public class MinMaxRange
{
	#region Instance Variables
	
	/// <summary>
	/// The fields are public and carry SerializeField; Unity would serialize public fields anyway.
	/// </summary>
	[SerializeField]
	public float m_fMinimumValue;
	[SerializeField]
	public float m_fMaximumValue;
	
	#endregion	// Instance Variables

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="fMin"></param>
    /// <param name="fMax"></param>
    public MinMaxRange(float fMin, float fMax)
	{
		// No ordering is enforced, so a min above max is stored as given.
		m_fMinimumValue = fMin;
		m_fMaximumValue = fMax;
	}

	/// <summary>
	/// Returns a new MinMaxRange instance with the specified values
	/// </summary>
	/// <param name="fMin">Minimum value</param>
	/// <param name="fMax">Maximum value</param>
	/// <returns></returns>
	public static MinMaxRange Create(float fMin, float fMax)
	{
		// Static factory with the same result as the constructor, kept for call sites that prefer
		// it.
		return new MinMaxRange(fMin, fMax);
	}
	
	#endregion	// Constructors

	#region Public Properties
	
	/// <summary>
	/// Gets/sets the minimum value
	/// </summary>
	public float MinValue
	{
		get { return m_fMinimumValue; }
		set { m_fMinimumValue = value; }
	}
	
	/// <summary>
	/// Gets/sets the maximum value
	/// </summary>
	public float MaxValue
	{
		get { return m_fMaximumValue; }
		set { m_fMaximumValue = value; }
	}
	
	#endregion	// Public Properties
} // class MinMaxRange
