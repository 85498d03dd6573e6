/*
 * Holds per-truck upgrade tuning filled from worksheets: each UpgradeItem is one row of physics,
 * surface and scoring values, each UpgradeList holds the rows for one upgrade part, and
 * UpgradeData groups a truck's lists. SetEntries and SetWorkSheets fill them and derive their keys
 * from asset names, the part from a worksheet's name and the truck type from the root's name.
 * Lookups go from UpgradeData.GetList by part to a row by zero-based level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// One level's values for an upgrade part; each field is bound to the worksheet column named in its
/// GoogleFieldName attribute and is exposed only through read-only accessors.
/// </summary>
[Serializable]
public class UpgradeItem
{
    private const int k_maximumLevel = 15;

    [GoogleFieldName("Cost")]
    [SerializeField] protected int m_cost;

    [SerializeField]
    [GoogleFieldName("CoM X")]
    protected float m_centreOfMassOffsetX;

    [SerializeField]
    [GoogleFieldName("CoM Y")]
    protected float m_centreOfMassOffsetY;

    [GoogleFieldName("Top Speed")]
    [SerializeField] protected float m_forwardSpeed;

    [SerializeField]
    [GoogleFieldName("Max Torque")]
    protected float m_maxTorque;

    [SerializeField]
    [GoogleFieldName("Friction")]
    protected float m_wheelFriction;

    [GoogleFieldName("Throttle Time")]
    [SerializeField] protected float m_throttleTime;

    [SerializeField]
    [GoogleFieldName("Suspension Stiffness")]
    protected float m_suspensionStiffness;

    [SerializeField]
    [GoogleFieldName("Suspension Damping")]
    protected float m_suspensionDamping;

    [SerializeField]
    [GoogleFieldName("Mid Air Torque")]
    protected float m_midAirTorque;

    [GoogleFieldName("Max rotate speed")]
    [SerializeField] protected float m_midAirMaxRotate;

    [GoogleFieldName("Wheel Mass")]
    [SerializeField] protected float m_wheelMass;

    [SerializeField]
    [GoogleFieldName("Score Multiplier")]
    private int m_scoreMultiplier;

    [GoogleFieldName("Tarmac Friction Scale")]
    [SerializeField] private float m_tarmacFrictionScale;

    [GoogleFieldName("Ice Friction Scale")]
    [SerializeField] private float m_iceFrictionScale;

    [SerializeField]
    [GoogleFieldName("Sand Friction Scale")]
    private float m_sandFrictionScale;

    [GoogleFieldName("Sand Drag Scale")]
    [SerializeField] private float m_sandDragScale;

    [GoogleFieldName("Snow Friction Scale")]
    [SerializeField] private float m_snowFrictionScale;

    [GoogleFieldName("Snow Drag Scale")]
    [SerializeField] private float m_snowDragScale;

    [SerializeField]
    [GoogleFieldName("Mud Friction Scale")]
    private float m_mudFrictionScale;

    [SerializeField]
    [GoogleFieldName("Mud Drag Scale")]
    private float m_mudDragScale;

    [GoogleFieldName("Max Thrust")]
    [SerializeField] private float m_maxThrust;

    [GoogleFieldName("Throttle Time Thrust")]
    [SerializeField] private float m_throttleTimeThrust;

    [SerializeField]
    [GoogleFieldName("Water Pool Buoyancy")]
    private float m_waterPoolBuoyancy;

    [SerializeField]
    [GoogleFieldName("Water Pool Linear Drag")]
    private float m_waterPoolLinearDrag;

    [SerializeField]
    [GoogleFieldName("Water Pool Angular Drag")]
    private float m_waterPoolAngularDrag;

    [SerializeField]
    [GoogleFieldName("Boost Time")]
    private float m_boostTime;

    #region Accessors
    public int Cost { get { return m_cost; } }

    /// <summary>
    /// Builds one vector from the separate CoM X and CoM Y columns on every read.
    /// </summary>
    public Vector2 CentreOfMassOffset { get { return new Vector2(m_centreOfMassOffsetX, m_centreOfMassOffsetY); } }

    public float ForwardSpeed { get { return m_forwardSpeed; } }

    public float MaxTorque { get { return m_maxTorque; } }

    public float WheelFriction { get { return m_wheelFriction; } }

    public float ThrottleTime { get { return m_throttleTime; } }

    public float SuspensionStiffness { get { return m_suspensionStiffness; } }

    public float SuspensionDamping { get { return m_suspensionDamping; } }

    public float MidAirTorque { get { return m_midAirTorque; } }

    public float MidAirMaxRotate { get { return m_midAirMaxRotate; } }

    public float WheelMass { get { return m_wheelMass; } }

    /// <summary>
    /// Read as a whole number from its column but exposed as a float.
    /// </summary>
    public float ScoreMultiplier { get { return m_scoreMultiplier; } }


    public float TarmacFrictionScale { get { return m_tarmacFrictionScale; } }

    public float IceFrictionScale { get { return m_iceFrictionScale; } }

    public float SandFrictionScale { get { return m_sandFrictionScale; } }

    public float SandDragScale { get { return m_sandDragScale; } }

    public float SnowFrictionScale { get { return m_snowFrictionScale; } }

    public float SnowDragScale { get { return m_snowDragScale; } }

    public float MudFrictionScale { get { return m_mudFrictionScale; } }

    public float MudDragScale { get { return m_mudDragScale; } }

    public float MaxThrust { get { return m_maxThrust; } }

    public float ThrottleTimeThrust { get { return m_throttleTimeThrust; } }


    public float WaterPoolBuoyancy { get { return m_waterPoolBuoyancy;  } }

    public float WaterPoolLinearDrag { get { return m_waterPoolLinearDrag; } }

    public float WaterPoolAngularDrag { get { return m_waterPoolAngularDrag; } }

    public float BoostTime { get { return m_boostTime; } }
    #endregion
}

/// <summary>
/// One worksheet of rows for a single upgrade part, one row per level; the attribute ties its rows
/// to UpgradeItem.
/// </summary>
[GoogleWorksheet(typeof(UpgradeItem))]
public class UpgradeList : ScriptableObject , IGoogleWorksheet
{
    [SerializeField]
    private Truck.UpgradePart m_upgradePart;
    [SerializeField]
    private List<UpgradeItem> m_items = new List<UpgradeItem>();

    public Truck.UpgradePart UpgradePart { get { return m_upgradePart; } }

    public void SetEntries(IEnumerable entries)
    {
        // Replaces all rows with the new entries, and any entry that is not an UpgradeItem makes
        // the cast throw.
        m_items = entries.Cast<UpgradeItem>().ToList();
        // The part comes from the asset's own name, so the worksheet must be named exactly after a
        // Truck.UpgradePart value or Enum.Parse throws.
        m_upgradePart = (Truck.UpgradePart)Enum.Parse(typeof(Truck.UpgradePart), name);
    }

    /// <summary>
    /// Level is a zero-based row index, so level 0 is the first row, and a level at or past the row
    /// count throws.
    /// </summary>
    public UpgradeItem GetUpgradeItemAtSpecifiedLevel(int level)
    {
        return m_items[level];
    }

    /// <summary>
    /// Returns the upgrade item at the highest defined level.
    /// </summary>
    public UpgradeItem GetLastUpgradeItem()
    {
        // Throws when the list has no rows.
        return m_items[m_items.Count - 1];
    }
}

/// <summary>
/// Root asset for one truck: its upgrade lists, one per part, and the truck type name they belong
/// to.
/// </summary>
public class UpgradeData : ScriptableObject, IGoogleSheetRoot
{
    [SerializeField]
    private UpgradeList[] m_upgradeLists;

    [SerializeField]
    private string m_truckType = "Micro"; //just a default value
    public string TruckType { get { return m_truckType; } }

    public UpgradeList[] Lists { get { return m_upgradeLists; } }

    public void SetWorkSheets(IEnumerable<ScriptableObject> worksheets)
    {
        m_upgradeLists = worksheets.Cast<UpgradeList>().ToArray();
        // Truck type is the asset name with its 13-character "_Upgrades_HD2" suffix removed; for
        // example, "Micro_Upgrades_HD2" becomes "Micro", and a name without the suffix is kept
        // whole.
        m_truckType = name;
        if (m_truckType.EndsWith("_Upgrades_HD2"))
        {
            m_truckType = m_truckType.Substring(0, m_truckType.Length - 13);
        }
    }

    /// <summary>
    /// Linear search that returns the first list for the part, or null when the truck has no list
    /// for it.
    /// </summary>
    public UpgradeList GetList(Truck.UpgradePart upgradePart)
    {
        for (int i = 0; i < m_upgradeLists.Length; i++)
        {
            if (upgradePart == m_upgradeLists[i].UpgradePart)
            {
                return m_upgradeLists[i];
            }
        }

        return null;
    }
}
