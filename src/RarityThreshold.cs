/*
 * Pairs a rarity with its roll chance and display colour, set in the inspector. CollectionManager
 * reads it for rarity rolls and colours, and Collection reads it for item colours.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class RarityThreshold
{
    public RarityThreshold()
    {

    }

    public CollectionItem.CollectionRarity Rarity
    {
        get
        {
            return m_rarity;
        }
    }

    public float Chance
    {
        get
        {
            return m_chance;
        }
    }

    public Color Colour
    {
        get
        {
            return m_colour;
        }
    }

    [SerializeField]
    private CollectionItem.CollectionRarity m_rarity;

    /// <summary>
    /// A percentage; entries are checked from last to first, and the first whose chance covers the
    /// roll wins.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 100.0f)]
    private float m_chance;

    [SerializeField]
    private Color m_colour = Color.white;
}
