/*
 * Attaches a fixed x/y offset to a serialized field; the constructor sets both values, which
 * default to zero, and Offset reads them back.
 */
using UnityEngine;

public class CompactAttribute : PropertyAttribute
{
    #region Instance Variables

    private Vector2 m_vOffset = Vector2.zero;

    #endregion // Instance Variables

    #region Constructors

    public CompactAttribute( float xOffset = 0, float yOffset = 0 )
    {
        m_vOffset.x = xOffset;
        m_vOffset.y = yOffset;
    }

    #endregion // Constructors

    #region Properties

    /// <summary>
    /// Vector2 is a struct, so this returns a copy, and changing the returned value leaves the
    /// stored offset unchanged.
    /// </summary>
    public Vector2 Offset
    {
        get
        {
            return m_vOffset;
        }
    }

    #endregion // Properties
} // CompactAttribute
