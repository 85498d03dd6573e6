/*
 * Holds one vehicle's tuning values, its saved progress and the controller object spawned for it
 * in the scene. Reset must run first, because it binds the instance to the truck's save record,
 * and most members read that record without checking it. ApplyUpgrades rebuilds the working
 * physics values from the serialized bases and the upgrade items for the selected prestige tier,
 * then copies them onto the controller. LoadController creates or reuses that controller, and for
 * the player it applies upgrades, customisations and level-wide per-truck values. Upgrade levels
 * are stored in three per-tier arrays and can round-trip through a compact five-character string.
 */
using UnityEngine;
using System;
using System.Text;

public class Truck : MonoBehaviour, IUnlockable
{
    /// <summary>
    /// Only Opponent is used here, to set the collision layers of a non-player truck in
    /// LoadController.
    /// </summary>
    public enum PlayerType
    {
        Player,
        Opponent
    }

    public const string k_defaultTruckType = "Micro";
    /// <summary>
    /// Upgrade levels run from 0 to MaxUpgradeLevel - 1. A base-tier part therefore tops out at 9,
    /// and tiers 1 and 2 raise that cap to 11 and 13.
    /// </summary>
    public const int k_defaultMaxLevel = 10;
    public const int k_gtMaxLevels = 12;
    public const int k_sxMaxLevels = 14;
    public const string k_hasCoinMagnet = "HasCoinMagnet";

    /// <summary>
    /// Tier 0 is the base vehicle and has no cost. Tiers 1 and 2 cost 500 and 1000, as read by
    /// NextPrestigeCost and CostForPrestigeLevel.
    /// </summary>
    public const int k_numPrestiges = 2;
    public const int k_prestigeLevel1Cost = 500;
    public const int k_prestigeLevel2Cost = 1000;

    /// <summary>
    /// The numeric values double as indices into the per-tier level arrays, the upgrade lists,
    /// levelOverrides and the upgrade strings, so reordering them reorders saved data. None (5)
    /// serves as the count of real parts.
    /// </summary>
    public enum UpgradePart
    {
        Speed = 0,
        Grip,
        Stability,
        Terrain,
        Boost,
        None
    };

    public enum TruckPurchaseLocation
    {
        None = 0,
        Gallery,
        Popup,
        VehicleScreen,
        MPVehicleScreen,
    }

    public enum TruckPurchaseResult
    {
        ReadyButNeedsRainbowCurrency = 0,
        ReadyToProcess = 1,
        NotEnoughCurrency = -1,
    };

    /// <summary>
    /// Persistent per-truck record obtained from the save manager in Reset. The unlocked tier is
    /// the highest one bought, and the selected tier picks which level array is active.
    /// </summary>
    [Serializable]
    public class SaveData : ZalnoviaSave
    {
        public bool m_isUnlocked = false;
		public int m_unlockedPrestige = 0;
		public int m_selectedPrestige = 0;

        /// <summary>
        /// An empty or null id makes the matching Equipped... getter fall back to "Default".
        /// </summary>
        public string m_currentHubsID;
        public string m_currentMascotID;
        public string m_currentPaintJobID;

        /// <summary>
        /// There is one array per prestige tier, each with a slot for every UpgradePart except
        /// None. Reset pads shorter saved arrays up to that length.
        /// </summary>
        public int[] m_upgradeLevels = new int[5];
		public int[] m_gtUpgradeLevels = new int[5];
		public int[] m_sxUpgradeLevels = new int[5];
	}

	public string m_name = "";
    public string m_displayName = "";

    /// <summary>
    /// Each of these scales defaults to 1 and is exposed unchanged through a property of the same
    /// meaning below.
    /// </summary>
    public float m_launcherForceScale = 1;
    public float m_boosterForceScale = 1;
    public float m_boostForceScale = 1;
    public float m_seeSawSmashRotateForceScale = 1;
    public float m_doorDropBreakScale = 1;
    public float m_propCollisionForceScale = 1;
    public float m_propBlastForceScale = 1;
    public float m_propWindForceScale = 1;
    public float m_propBreakForceScale = 1;
    public float m_propBreakTimerScale = 1;
    public float m_catapultForceScale = 1;

    /// <summary>
    /// Bit mask of the game states in which this truck is offered, tested against Game.State by
    /// IsAvailableInCurrentGameState.
    /// </summary>
    [MaskEnum(typeof(Game.GameState), MaskEnumAttribute.DisplayFormat.ShowAsBoolList)]
    public Game.GameState m_availableGameStates;

    public int m_cost;

    public VehicleType m_type;

    /// <summary>
    /// One-shot handoff of a preloaded prefab. The next LoadController call uses it only if its
    /// name matches the requested truck, then clears both statics whether or not it matched.
    /// </summary>
    public static bool m_isControllerPrewarmed;
    public static TruckController m_truckPrefab;

    [SerializeField]
    private Color m_colour = Color.black;

    [SerializeField]
    public StageInfo m_requiredStage;

    /// <summary>
    /// Each ...Base field is the serialized starting value. Its paired property holds the working
    /// value that ApplyUpgrades rebuilds from the base on every call and then pushes to the
    /// controller.
    /// </summary>
    [SerializeField]
    Vector2 m_centreOfMassOffsetBase;
    public Vector2 CentreOfMassOffset { get; set; }

    [SerializeField]
    float m_forwardSpeedBase;
    public float ForwardSpeed { get; set; }

    [SerializeField]
    float m_maxTorqueBase;
    public float MaxTorque { get; set; }

    [SerializeField]
    float m_wheelFrictionBase;
    public float WheelFriction { get; set; }

    [SerializeField]
    float m_throttleTimeBase;
    public float ThrottleTime { get; set; }

    [SerializeField]
    float m_suspensionStiffnessBase;
    public float SuspensionStiffness { get; set; }

    [SerializeField]
    float m_suspensionDampingBase;
    public float SuspensionDamping { get; set; }

    [SerializeField]
    float m_midAirTorqueBase;
    public float MidAirTorque { get; set; }

    [SerializeField]
    float m_midAirMaxRotateBase;
    public float MidAirMaxRotate { get; set; }

    [SerializeField]
    float m_wheelMassBase;
    public float WheelMass { get; set; }

    [SerializeField]
    float m_maxThrustBase;
    public float MaxThrust { get; set; }

    [SerializeField]
    float m_throttleTimeThrustBase;
    public float ThrottleTimeThrust { get; set; }

    [SerializeField]
    float m_waterPoolBuoyancyBase;
    public float WaterPoolBuoyancy { get; set; }

    [SerializeField]
    float m_waterPoolLinearDragBase;
    public float WaterPoolLinearDrag { get; set; }

    [SerializeField]
    float m_waterPoolAngularDragBase;
    public float WaterPoolAngularDrag { get; set; }

    [SerializeField]
    float m_boostTimeBase;
    public float BoostTime { get; set; }

    [SerializeField]
    private float m_wheelSeparationBase;

    [SerializeField]
    float m_tarmacFrictionScaleBase;
    public float TarmacFrictionScale { get; set; }

    [SerializeField]
    float m_iceFrictionScaleBase;
    public float IceFrictionScale { get; set; }

    [SerializeField]
    float m_sandFrictionScaleBase;
    public float SandFrictionScale { get; set; }

    [SerializeField]
    float m_sandDragScaleBase;
    public float SandDragScale { get; set; }

    [SerializeField]
    float m_snowFrictionScaleBase;
    public float SnowFrictionScale { get; set; }

    [SerializeField]
    float m_snowDragScaleBase;
    public float SnowDragScale { get; set; }

    [SerializeField]
    float m_mudFrictionScaleBase;
    public float MudFrictionScale { get; set; }

    [SerializeField]
    float m_mudDragScaleBase;
    public float MudDragScale { get; set; }

    [SerializeField]
    Sprite m_currencyIcon;

    [SerializeField,MaskEnum(typeof(SurfaceTypeFlags), MaskEnumAttribute.DisplayFormat.ShowAsBoolList)]
    SurfaceTypeFlags m_terrainSpecialties;

    /// <summary>
    /// A negative value marks the cache as not yet computed. The first read stores the base plus
    /// the MidAirTorque of the last Terrain upgrade item and reuses it afterwards, so later changes
    /// to upgrade data are not picked up. A total that is itself negative is recomputed on every
    /// read.
    /// </summary>
    float m_maxMidAirTorque = -1.0f;
    public float MaxMidAirTorque
    {
        get
        {
            if (m_maxMidAirTorque < 0)
            {
                m_maxMidAirTorque = m_midAirTorqueBase;
                if (m_upgradeData != null)
                {
                    m_maxMidAirTorque += m_upgradeData.GetList(UpgradePart.Terrain).GetLastUpgradeItem().MidAirTorque;
                }
            }
            return m_maxMidAirTorque;
        }
    }

    public float m_catapultFlapHeight = 0.0f;

    public UnlockCriterion m_unlockCriterion = null;

    private TruckController m_controller = null;
    private Texture2D m_coinIconTexture = null;

    /// <summary>
    /// Null until Reset runs. Only the Equipped... getters, LocalisedName, MaxUpgradeLevel and
    /// CanBeImported test for null before dereferencing it.
    /// </summary>
    private Truck.SaveData m_save;

    public UpgradeData m_upgradeData = null;

    public UnlockCriterion FirstUnlockCriterion { get { return m_unlockCriterion; } }

    public TruckController TruckController
    {
        get { return m_controller; }
        set { m_controller = value; }
    }

    public float CourseDistance
    {
        get { return m_controller.CourseDistance; }
    }

    public string Name
    {
        get { return m_name; }
    }

    public string CurrencyName
    {
        get { return m_name + "Coins"; }
    }

    public Texture2D CoinTexture
    {
        get { return m_coinIconTexture; }
    }

    /// <summary>
    /// Every assignment writes the whole save both locally and to the server, so Unlock and Lock
    /// each trigger both saves.
    /// </summary>
    public bool IsUnlocked
    {
        get { return m_save.m_isUnlocked; }
        private set
        {
            m_save.m_isUnlocked = value;
            ZalnoviaSaveManager<Save>.SaveLocal();
            ZalnoviaSaveManager<Save>.SaveServer();
        }
    }

    /// <summary>
    /// The setter dereferences m_save directly, so it needs Reset to have run. The getter tolerates
    /// a missing record.
    /// </summary>
    public string EquippedMascotID
    {
        get
        {
            if (m_save == null || String.IsNullOrEmpty(m_save.m_currentMascotID))
            {
                return "Default";
            }
            return m_save.m_currentMascotID;
        }
        set
        {
            m_save.m_currentMascotID = value;
        }
    }

    public string EquippedHubID
    {
        get
        {
            if (m_save == null || String.IsNullOrEmpty(m_save.m_currentHubsID))
            {
                return "Default";
            }
            return m_save.m_currentHubsID;
        }
        set
        {
            m_save.m_currentHubsID = value;
        }
    }

    public string EquippedPaintJobID
    {
        get
        {
            if (m_save == null || String.IsNullOrEmpty(m_save.m_currentPaintJobID))
            {
                return "Default";
            }
            return m_save.m_currentPaintJobID;
        }
        set
        {
            m_save.m_currentPaintJobID = value;
        }
    }

    public void ApplyItemToController(CustomisationItem item)
    {
        m_controller.EquipItem(Type, item);
    }

    /// <summary>
    /// m_unlockCriterion is dereferenced without a null test, so a truck without a criterion cannot
    /// be queried here.
    /// </summary>
    public bool CanUnlock
    {
        get
        {
            return m_unlockCriterion.IsSatisfied() && IsAvailableInCurrentGameState;
        }
    }

    public string IconName
    {
        get { return m_name + "Profile"; }
    }

    public string ImageName
    {
        // With the default truck type "Micro" this yields "Render_MICRO".
        get { return "Render_" + m_name.ToUpper(); }
    }

    public string LocalisedName
    {
        get
        {
            // With no save record bound, the base-tier name is shown.
            int prestigeLevel = m_save == null ? 0 : m_save.m_selectedPrestige;
            return LocalisedNameForPrestigeLevel(prestigeLevel);
        }
    }

    public string DescriptionText
    {
        get { return ZalnoviaCore.Localise(m_displayName + "_DESC"); }
    }

    /// <summary>
    /// Kept in player prefs rather than in SaveData, under the truck name plus "SC"; 1 means true,
    /// and any other stored value means false.
    /// </summary>
    public bool IsSupercharged
    {
        get { return ZalnoviaPlayerPrefs.GetInt(m_name + "SC") == 1; }
        set { ZalnoviaPlayerPrefs.SetInt(m_name + "SC", value ? 1 : 0); }
    }

    public Color Colour
    {
        get { return m_colour; }
        set { m_colour = value; }
    }

    public float LauncherForceScale
    {
        get { return m_launcherForceScale; }
        set { m_launcherForceScale = value; }
    }

    public float BoosterForceScale
    {
        get { return m_boosterForceScale; }
        set { m_boosterForceScale = value; }
    }

    public float BoostForceScale
    {
        get { return m_boostForceScale; }
        set { m_boostForceScale = value; }
    }

    public float SeeSawSmashRotateForceScale
    {
        get { return m_seeSawSmashRotateForceScale; }
        set { m_seeSawSmashRotateForceScale = value; }
    }

    public float DoorDropBreakForceScale
    {
        get { return m_doorDropBreakScale; }
        set { m_doorDropBreakScale = value; }
    }

    public float PropCollisionForceScale
    {
        get { return m_propCollisionForceScale; }
        set { m_propCollisionForceScale = value; }
    }

    public float PropBlastForceScale
    {
        get { return m_propBlastForceScale; }
        set { m_propBlastForceScale = value; }
    }

    public float PropWindForceScale
    {
        get { return m_propWindForceScale; }
        set { m_propWindForceScale = value; }
    }

    public float PropBreakForceScale
    {
        get { return m_propBreakForceScale; }
        set { m_propBreakForceScale = value; }
    }

    public float PropBreakTimerScale
    {
        get { return m_propBreakTimerScale; }
        set { m_propBreakTimerScale = value; }
    }

    public float CatapultForceScale
    {
        get { return m_catapultForceScale; }
        set { m_catapultForceScale = value; }
    }

    public float CatapultFlapHeight
    {
        get { return m_catapultFlapHeight; }
        set { m_catapultFlapHeight = value; }
    }

    public bool HasCoinMagnet
    {
        // Also kept in player prefs, keyed by "HasCoinMagnet" followed by the truck name.
        get { return ZalnoviaPlayerPrefs.GetInt(k_hasCoinMagnet + Name) == 1; }
        set { ZalnoviaPlayerPrefs.SetInt(k_hasCoinMagnet + Name, value ? 1 : 0); }
    }

    public Sprite CurrencyIcon { get { return m_currencyIcon; } }

    /// <summary>
    /// The numeric id is the VehicleType value cast to int.
    /// </summary>
    public int Id { get { return (int)m_type; } }
    public VehicleType Type { get { return m_type; } }

    public Sprite DefaultIcon { get { return GetThumbnail(0); } }

    /// <summary>
    /// A single-bit mask assigned in Init from the truck's index, so trucks can be combined into a
    /// bit set.
    /// </summary>
    private int m_unlockId;
    public int UnlockID { get { return m_unlockId; } }

    /// <summary>
    /// Tier 1 gives 12 and tier 2 gives 14. Tier 0, any other tier value and a missing save all
    /// give the default 10.
    /// </summary>
    public int MaxUpgradeLevel
    {
        get
        {
            int maxLevel = k_defaultMaxLevel;
            if (m_save != null && m_save.m_selectedPrestige > 0)
            {
                switch (m_save.m_selectedPrestige)
                {
                    case 1:
                        maxLevel = k_gtMaxLevels;
                        break;
                    case 2:
                        maxLevel = k_sxMaxLevels;
                        break;
                }
            }
            return maxLevel;
        }
    }

    /// <summary>
    /// Encodes the five active-tier levels as one character each, in UpgradePart order. Levels 0 to
    /// 9 become digits and higher levels become letters, so levels {3,0,9,10,13} give "309AD".
    /// ParseUpgradeString reverses this.
    /// </summary>
    public string UpgradeString
    {
        get
        {
            StringBuilder sb = new StringBuilder(5);
            for (int i = 0; i < 5; ++i)
            {
                int upgradeLevel = CurrentUpgradeLevel((UpgradePart)i);
                if (upgradeLevel > 9)
                {
                    // ('A' + 10) - 10 is 'A', so level 11 becomes 'B' and level 13 becomes 'D'.
                    sb.Append((char)(('A' + upgradeLevel) - k_defaultMaxLevel));
                }
                else
                {
                    sb.Append(upgradeLevel.ToString());
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Plain decimal levels in UpgradePart order, for example "3,0,9,12,1"; a comma follows only
    /// the first four values.
    /// </summary>
    public string UpgradeStringCommaSeparated
    {
        get
        {
            StringBuilder sb = new StringBuilder(15);
            for (int i = 0; i < 5; ++i)
            {
                int upgradeLevel = CurrentUpgradeLevel((UpgradePart)i);
                sb.Append(upgradeLevel.ToString());
                if (i < 4)
                {
                    sb.Append(',');
                }
            }

            return sb.ToString();
        }
    }

    public bool IsAvailableInCurrentGameState
    {
        // True when the current state shares at least one bit with the mask set in the inspector.
        get { return (Game.State & m_availableGameStates) != 0; }
    }

    private bool m_expandDebug = false;
    public bool ExpandDebug
    {
        get { return m_expandDebug; }
        set { m_expandDebug = value; }
    }

	public int UnlockedPrestigeLevel
	{
		get { return m_save.m_unlockedPrestige; }
		set { m_save.m_unlockedPrestige = value; }
	}

	/// <summary>
	/// 500 while no tier is unlocked, 1000 once tier 1 is unlocked, and 0 when both tiers are owned
	/// or the stored value is out of range.
	/// </summary>
	public int NextPrestigeCost
	{
		get
		{
			if ( UnlockedPrestigeLevel < k_numPrestiges )
			{
				return UnlockedPrestigeLevel == 0 ? k_prestigeLevel1Cost : k_prestigeLevel2Cost;
			}

			return 0;
		}
	}

	/// <summary>
	/// The setter also pushes the tier to an existing controller. The check uses Unity's object
	/// truthiness, so a destroyed controller is skipped.
	/// </summary>
	public int SelectedPrestigeLevel
	{
		get { return m_save.m_selectedPrestige; }
		set
		{
			m_save.m_selectedPrestige = value;
			if ( m_controller )
				m_controller.PrestigeLevel = SelectedPrestigeLevel;
		}
	}

	/// <summary>
	/// Sums the five active-tier levels. For example, levels 9,9,9,9,9 at tier 0 give 45.
	/// </summary>
	public int TotalUpgradeLevel
	{
		get
		{
			int speedUpgradeLevel     = CurrentUpgradeLevel( UpgradePart.Speed );
			int stabilityUpgradeLevel = CurrentUpgradeLevel( UpgradePart.Stability );
			int gripUpgradeLevel      = CurrentUpgradeLevel( UpgradePart.Grip );
			int terrainUpgradeLevel   = CurrentUpgradeLevel( UpgradePart.Terrain );
			int boostUpgradeLevel     = CurrentUpgradeLevel( UpgradePart.Boost );

			return speedUpgradeLevel + stabilityUpgradeLevel + gripUpgradeLevel + terrainUpgradeLevel + boostUpgradeLevel;
		}
	}

	/// <summary>
	/// Tier 0 gives (10 - 1) * 4 = 36. Tier 1 gives 11 * 4 + 11 = 55, and tier 2 gives 13 * 4 + 13
	/// = 65. IsAtMaxUpgrades compares TotalUpgradeLevel against this number.
	/// </summary>
	public int MaxTotalUpgradeLevel
	{
		get { return ( MaxUpgradeLevel - 1 ) * 4 + ( SelectedPrestigeLevel > 0 ? MaxUpgradeLevel - 1 : 0 ); }
	}

	public bool IsAtMaxUpgrades
	{
		get { return TotalUpgradeLevel >= MaxTotalUpgradeLevel; }
	}

    public SurfaceTypeFlags TerrainSpecialties
    {
        get { return m_terrainSpecialties; }
    }

    public bool CanBeImported
    {
        get
        {
            // Beta state always blocks importing, whatever the save says.
            if ( Game.State == Game.GameState.Beta )
                return false;

            bool canBeImported = false;

            // True only when the selected tier is the highest one unlocked and is below 2. For
            // example, selected 1 with unlocked 1 passes, while selected 0 with unlocked 1 does
            // not.
            if ( m_save != null && m_save.m_selectedPrestige < k_numPrestiges && m_save.m_selectedPrestige == m_save.m_unlockedPrestige )
            {
                canBeImported = true;
            }

            return canBeImported;
        }
    }

    /// <summary>
    /// Binds the save record through Reset, registers this truck as a goal on its unlock stage if
    /// it has one, and assigns the unlock bit.
    /// </summary>
    public void Init(int index)
    {
        Reset();
        if (m_unlockCriterion != null && m_unlockCriterion.Stage != null)
        {
            m_unlockCriterion.Stage.AddGoal(this);
        }
        // Index 0 gives 1 and index 3 gives 8. C# masks int shift counts to five bits, so index 32
        // would give 1 again.
        m_unlockId = 1 << index;
    }

    public void Reset()
    {
        // Replaces any previous record, so calling Reset again rereads this truck's save state.
        m_save = ZalnoviaSaveManager<Save>.Current.GetDataForTruck(m_type);

        // Assigning the stored value to itself forwards the tier to the controller, if one already
        // exists.
        SelectedPrestigeLevel = m_save.m_selectedPrestige;

        // enumNames.Length - 1 excludes None, so each array must hold 5 entries. Shorter saved
        // arrays are copied into new 5-slot arrays with existing levels kept and the new slots set
        // to 0. Longer arrays are left unchanged.
        string[] enumNames = Enum.GetNames(typeof(UpgradePart));
        if (m_save.m_upgradeLevels.Length < enumNames.Length - 1)
        {
            int[] newLevels = new int[enumNames.Length - 1];
            for (int i = 0; i < enumNames.Length - 1; ++i)
            {
                newLevels[i] = (i < m_save.m_upgradeLevels.Length) ? m_save.m_upgradeLevels[i] : 0;
            }

            m_save.m_upgradeLevels = newLevels;
        }

        if (m_save.m_gtUpgradeLevels.Length < enumNames.Length - 1)
        {
            int[] newLevels = new int[enumNames.Length - 1];
            for (int i = 0; i < enumNames.Length - 1; ++i)
            {
                newLevels[i] = (i < m_save.m_gtUpgradeLevels.Length) ? m_save.m_gtUpgradeLevels[i] : 0;
            }

            m_save.m_gtUpgradeLevels = newLevels;
        }

        if (m_save.m_sxUpgradeLevels.Length < enumNames.Length - 1)
        {
            int[] newLevels = new int[enumNames.Length - 1];
            for (int i = 0; i < enumNames.Length - 1; ++i)
            {
                newLevels[i] = (i < m_save.m_sxUpgradeLevels.Length) ? m_save.m_sxUpgradeLevels[i] : 0;
            }

            m_save.m_sxUpgradeLevels = newLevels;
        }
    }

    /// <summary>
    /// Passes this truck's own name, so an existing controller takes the same-truck path and is
    /// refreshed rather than recreated.
    /// </summary>
    public void Reload()
    {
        LoadController(m_name);
    }

    // Called on game load, and whenever we switch trucks
    public void LoadController(string truckType, bool isPlayer = true)
    {
        Level level = Game.Level;

        // A controller for this same truck is kept. For the player only the upgrades,
        // customisations and coin setup are reapplied, and for an opponent nothing changes.
        if (m_controller != null)
        {
            if (truckType == m_name)
            {
                // If we're switching back to the current truck then we only need to make changes that we may have missed out on when switching from this truck type
                if (isPlayer)
                {
                    ApplyUpgrades();
                    ApplyCustomizations();

                    if (level)
                    {
                        level.SetupCoinsForPlayerTruck();
                    }
                }
                return;
            }

            // A controller for a different truck type is destroyed before the new one is created.
            GameObject.Destroy(m_controller.gameObject);
        }

        TruckController truckPrefab = null;

        // The prewarm handoff is consumed here even when the names do not match, so a mismatched
        // prefab falls back to a normal resource load.
        if (m_isControllerPrewarmed)
        {
            if (m_truckPrefab != null && (m_truckPrefab.name == truckType + "Truck"))
            {
                truckPrefab = m_truckPrefab;
            }

            m_isControllerPrewarmed = false;
            m_truckPrefab = null;
        }

        if (truckPrefab == null)
        {
            // Prefab resources are named by the truck type plus "Truck", for example "MicroTruck".
            truckPrefab = ResourceManager.LoadResource<TruckController>(truckType + "Truck");
        }

        m_controller = GameObject.Instantiate(truckPrefab);

        // The coin icon is loaded by "Coin" plus the truck type, for example "CoinMicro", and is
        // returned by CoinTexture.
        m_coinIconTexture = ResourceManager.LoadResource<Texture2D>("Coin" + truckType);

        m_controller.name = isPlayer ? "PlayerTruck_" + truckType : "OpponentTruck_" + truckType;

        m_controller.ConnectToCamera();

        if (isPlayer)
        {
            // Only the player truck survives scene loads. The opponent is spawned at z 3.9 against
            // the player's -3.9, with the same x and spawn height.
            GameObject.DontDestroyOnLoad(m_controller.gameObject);
            m_controller.transform.position = new Vector3(-5.0f, m_controller.m_spawnHeight, -3.9f);

            m_controller.ResetPosition(new Vector2(-5.0f, m_controller.m_spawnHeight), false, new Quaternion(), new Vector2(), 0.0f);

            // The tier is set before ApplyUpgrades so that the controller and the upgrade values
            // agree on the tier.
            m_controller.PrestigeLevel = m_save == null ? 0 : m_save.m_selectedPrestige;

            ApplyUpgrades();
            ApplyCustomizations();

            // Runs last, because level objects read the values that have just been applied to the
            // controller.
            UpdatePerTruckValues();
        }
        else
        {
            m_controller.transform.position = new Vector3(-5.0f, m_controller.m_spawnHeight, 3.9f);
            m_controller.ResetPosition(new Vector2(-5.0f, m_controller.m_spawnHeight), true, new Quaternion(), new Vector2(), 0.0f);

            // Opponents get no upgrades or customisations here, so their controller keeps its
            // prefab values until something else applies them.
            m_controller.SetCollisionLayers(PlayerType.Opponent);
        }
    }

    /// <summary>
    /// m_controller is dereferenced whenever a level exists, so this must run only after a
    /// controller has been created. With no level loaded it does nothing.
    /// </summary>
    public void UpdatePerTruckValues()
    {
        Level level = Game.Level;

        if (level)
        {
            m_controller.EnvironmentType = level.m_environmentType.ToString();
            level.UpdatePerTruckPropValues();
            level.UpdatePerTruckDrawbridgeValues();
            level.UpdatePerTruckCrumbleValues();
            level.UpdatePerTruckBoosterValues();
            level.UpdatePerTruckSeeSawSmashValues();
            level.UpdatePerTruckDoorDropValues();
            level.UpdatePerTruckCatapultValues();
            level.UpdatePerTruckBuoyancyValues();

			level.UpdateLauncherForceScale();
            level.UpdateHillPhysics();
            level.SetupCoinsForPlayerTruck();
        }
    }

    public void DestroyController()
    {
        // Clears the reference as well, so a later LoadController builds a fresh controller
        // instead of trying to destroy this one again.
        if (m_controller != null)
        {
            GameObject.Destroy(m_controller.gameObject);
            m_controller = null;
        }
    }

    /// <summary>
    /// Raises the truck's currency balance to exactly the cost of the next Speed upgrade when it is
    /// lower. For example, a balance of 20 against a cost of 50 is set to 50.
    /// </summary>
    public void EnsureSufficientFundsForFirstUpgrade()
    {
        int speedUpgradeCost = GetCostOfNextUpgrade(UpgradePart.Speed);
        int currencyBalance = Game.Currency.GetBalance(CurrencyName);
        if (currencyBalance < speedUpgradeCost)
        {
            Game.Currency.SetBalance(new Currency.Amount(CurrencyName, speedUpgradeCost));
        }
    }

    public int CurrentUpgradeLevel(UpgradePart upgradePart)
    {
        int currentUpgradeLevel = 0;

        // Reads the array for the selected tier. Any tier value other than 0, 1 or 2 yields 0 for
        // every part.
        switch (m_save.m_selectedPrestige)
        {
            case 0:
                currentUpgradeLevel = m_save.m_upgradeLevels[(int)upgradePart];
                break;
            case 1:
                currentUpgradeLevel = m_save.m_gtUpgradeLevels[(int)upgradePart];
                break;
            case 2:
                currentUpgradeLevel = m_save.m_sxUpgradeLevels[(int)upgradePart];
                break;
        }

        return currentUpgradeLevel;
    }

    /// <summary>
    /// An exact match against the top level. A stored level above the cap, possible after a tier
    /// change, does not count as maxed.
    /// </summary>
    public bool IsMaxUpgraded(UpgradePart upgradePart)
    {
        return CurrentUpgradeLevel(upgradePart) == (MaxUpgradeLevel - 1);
    }

    public void IncrementUpgradeLevel(UpgradePart upgradePart)
    {
        // Clamps at the top level, so incrementing a part already at 9 in tier 0 leaves it at 9.
        int maxUpgradeLevel = MaxUpgradeLevel - 1;

        switch (m_save.m_selectedPrestige)
        {
            case 0:
                m_save.m_upgradeLevels[(int)upgradePart] = Math.Min(maxUpgradeLevel, m_save.m_upgradeLevels[(int)upgradePart] + 1);
                break;
            case 1:
                m_save.m_gtUpgradeLevels[(int)upgradePart] = Math.Min(maxUpgradeLevel, m_save.m_gtUpgradeLevels[(int)upgradePart] + 1);
                break;
            case 2:
                m_save.m_sxUpgradeLevels[(int)upgradePart] = Math.Min(maxUpgradeLevel, m_save.m_sxUpgradeLevels[(int)upgradePart] + 1);
                break;
        }

        // Any upgrade purchase resets the shared count of races run without upgrading.
        ZalnoviaSaveManager<Save>.Current.m_racesWithoutUpgrading = 0;

        // Reapplies the whole set so the controller sees the new level immediately.
        ApplyUpgrades();
    }

    // For the in-race debug menu
    public void DebugSetUpgradeLevel(UpgradePart upgradePart, int level)
    {
        // Unlike the normal increment, this clamps arbitrary values into 0..cap and leaves the
        // races-without-upgrading counter alone.
        int maxUpgradeLevel = MaxUpgradeLevel - 1;

        switch (m_save.m_selectedPrestige)
        {
            case 0:
                m_save.m_upgradeLevels[(int)upgradePart] = Mathf.Clamp(level, 0, maxUpgradeLevel);
                break;
            case 1:
                m_save.m_gtUpgradeLevels[(int)upgradePart] = Mathf.Clamp(level, 0, maxUpgradeLevel);
                break;
            case 2:
                m_save.m_sxUpgradeLevels[(int)upgradePart] = Mathf.Clamp(level, 0, maxUpgradeLevel);
                break;
        }

		ApplyUpgrades();
	}

    public int GetCostOfNextUpgrade(UpgradePart upgradePart)
    {
        // Returns 0 at the cap, so it needs no upgrade item beyond the last level.
        if (IsMaxUpgraded(upgradePart))
        {
            return 0;
        }

        // The cost of reaching the next level is stored on the item for that level. For example, a
        // part at level 3 is charged the cost of item 4.
        return GetUpgradeItem(upgradePart, CurrentUpgradeLevel(upgradePart) + 1).Cost;
    }

    /// <summary>
    /// Indexes the upgrade lists by the part's numeric value. It needs m_upgradeData to be present
    /// and its Lists to be in UpgradePart order.
    /// </summary>
    UpgradeItem GetUpgradeItem(UpgradePart upgradePart, int upgradeLevel)
    {
        return m_upgradeData.Lists[(int)upgradePart].GetUpgradeItemAtSpecifiedLevel(upgradeLevel);
    }

    void ApplyUpgrade(UpgradeItem upgrade)
    {
        // A missing item for a level contributes nothing rather than failing.
        if (upgrade == null)
        {
            return;
        }

        // Each field is added to the working value, so the items for all five parts stack on top
        // of the base values.
        CentreOfMassOffset += upgrade.CentreOfMassOffset;
        ForwardSpeed += upgrade.ForwardSpeed;
        MaxTorque += upgrade.MaxTorque;
        WheelFriction += upgrade.WheelFriction;
        ThrottleTime += upgrade.ThrottleTime;
        SuspensionStiffness += upgrade.SuspensionStiffness;
        SuspensionDamping += upgrade.SuspensionDamping;
        MidAirTorque += upgrade.MidAirTorque;
        MidAirMaxRotate += upgrade.MidAirMaxRotate;
        WheelMass += upgrade.WheelMass;
        TarmacFrictionScale += upgrade.TarmacFrictionScale;
        IceFrictionScale += upgrade.IceFrictionScale;
        SandFrictionScale += upgrade.SandFrictionScale;
        SandDragScale += upgrade.SandDragScale;
        SnowFrictionScale += upgrade.SnowFrictionScale;
        SnowDragScale += upgrade.SnowDragScale;
        MudFrictionScale += upgrade.MudFrictionScale;
        MudDragScale += upgrade.MudDragScale;
        MaxThrust += upgrade.MaxThrust;
        ThrottleTimeThrust += upgrade.ThrottleTimeThrust;
        WaterPoolBuoyancy += upgrade.WaterPoolBuoyancy;
        WaterPoolLinearDrag += upgrade.WaterPoolLinearDrag;
        WaterPoolAngularDrag += upgrade.WaterPoolAngularDrag;
        BoostTime += upgrade.BoostTime;
    }

    /// <summary>
    /// Safe to call repeatedly, because every working value is reset from its base first.
    /// levelOverrides, when given, must hold one level per part in UpgradePart order and replaces
    /// the saved levels entirely.
    /// </summary>
    public void ApplyUpgrades(int[] levelOverrides = null)
    {
        // An A/B test attribute named by the truck name and a suffix, such as "Micro.TopSpeed",
        // overrides the serialized base. The base value is the fallback.
        float comX = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".ComX", m_centreOfMassOffsetBase.x);
        float comY = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".ComY", m_centreOfMassOffsetBase.y);
        CentreOfMassOffset = new Vector2(comX, comY);

        ForwardSpeed = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".TopSpeed", m_forwardSpeedBase);
        MaxTorque = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".MaxTorque", m_maxTorqueBase);
        WheelFriction = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".Friction", m_wheelFrictionBase);
        ThrottleTime = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".ThrottleTime", m_throttleTimeBase);
        SuspensionStiffness = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".SuspensionStiffness", m_suspensionStiffnessBase);
        SuspensionDamping = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".SuspensionDamping", m_suspensionDampingBase);
        MidAirTorque = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".MidAirTorque", m_midAirTorqueBase);
        MidAirMaxRotate = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".MaxRotateSpeed", m_midAirMaxRotateBase);
        WheelMass = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".WheelMass", m_wheelMassBase);
        TarmacFrictionScale = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".TarmacFrictionScale", m_tarmacFrictionScaleBase);
        IceFrictionScale = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".IceFrictionScale", m_iceFrictionScaleBase);
        SandFrictionScale = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".SandFrictionScale", m_sandFrictionScaleBase);
        SandDragScale = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".SandDragScale", m_sandDragScaleBase);
        SnowFrictionScale = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".SnowFrictionScale", m_snowFrictionScaleBase);
        SnowDragScale = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".SnowDragScale", m_snowDragScaleBase);
        MudFrictionScale = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".MudFrictionScale", m_mudFrictionScaleBase);
        MudDragScale = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".MudDragScale", m_mudDragScaleBase);
        MaxThrust = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".MaxThrust", m_maxThrustBase);
        ThrottleTimeThrust = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".ThrottleTimeThrust", m_throttleTimeThrustBase);
        WaterPoolBuoyancy = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".WaterPoolBuoyancy", m_waterPoolBuoyancyBase);
        WaterPoolLinearDrag = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".WaterPoolLinearDrag", m_waterPoolLinearDragBase);
        WaterPoolAngularDrag = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".WaterPoolAngularDrag", m_waterPoolAngularDragBase);
        BoostTime = ZalnoviaAnalytics.GetABTestAttributeFloat(m_name + ".BoostTime", m_boostTimeBase);

        // Without upgrade data only the base values are applied. An error is logged and the method
        // carries on.
        if (m_upgradeData == null)
        {
            Debug.LogError("No upgrade data for: " + gameObject.name);
        }
        else
        {
            for (int i = 0; i < (int)UpgradePart.None; ++i)
            {
                UpgradePart upgradePart = (UpgradePart)i;
                if (levelOverrides != null)
                {
                    ApplyUpgrade(GetUpgradeItem(upgradePart, levelOverrides[i]));
                }
                else if (m_save != null)
                {
                    int upgradeLevel = CurrentUpgradeLevel((UpgradePart)i);
                    ApplyUpgrade(GetUpgradeItem(upgradePart, upgradeLevel));
                }
            }
        }

        // The controller receives values only when it exists, which is tested with Unity's object
        // truthiness. Values computed without a controller stay on this object until the next
        // call.
        if (TruckController)
        {
            TruckController.CentreOfMassOffset = CentreOfMassOffset;
            TruckController.m_forwardSpeed = ForwardSpeed;
            TruckController.m_maxTorque = MaxTorque;
            TruckController.WheelFriction = WheelFriction;
            TruckController.m_throttleTime = ThrottleTime;
            TruckController.SuspensionStiffness = SuspensionStiffness;
            TruckController.SuspensionDamping = SuspensionDamping;
            TruckController.m_midAirTorque = MidAirTorque;
            TruckController.m_midAirMaxRotate = MidAirMaxRotate;
            TruckController.WheelMass = WheelMass;
            TruckController.m_tarmacFrictionScale = TarmacFrictionScale;
            TruckController.m_iceFrictionScale = IceFrictionScale;
            TruckController.m_sandFrictionScale = SandFrictionScale;
            TruckController.m_sandDragScale = SandDragScale;
            TruckController.m_snowFrictionScale = SnowFrictionScale;
            TruckController.m_snowDragScale = SnowDragScale;
            TruckController.m_mudFrictionScale = MudFrictionScale;
            TruckController.m_mudDragScale = MudDragScale;
            TruckController.m_maxThrust = MaxThrust;
            TruckController.m_throttleTimeThrust = ThrottleTimeThrust;
            TruckController.m_waterPoolBuoyancy = WaterPoolBuoyancy;
            TruckController.m_waterPoolLinearDrag = WaterPoolLinearDrag;
            TruckController.m_waterPoolAngularDrag = WaterPoolAngularDrag;
            TruckController.m_boostTime = BoostTime;
        }
    }

    public void ApplyCustomizations()
    {
        // Without a controller there is nothing to dress, and the save record is left untouched.
        if (TruckController == null)
        {
            return;
        }

        // For a non-player controller the saved ids are cleared, which makes every getter below
        // return "Default". This also erases those ids from the save record.
        if (!TruckController.IsPlayer && m_save != null)
        {
            m_save.m_currentHubsID = String.Empty;
            m_save.m_currentMascotID = String.Empty;
            m_save.m_currentPaintJobID = String.Empty;
        }

        TruckController.SetMascot(EquippedMascotID);
        TruckController.SetHubs(EquippedHubID);
        TruckController.SetPaintJob(m_type, EquippedPaintJobID);
    }

    /// <summary>
    /// The currency is per truck, named by the truck name plus "Coins".
    /// </summary>
    public void AddCurrency(int quantity)
    {
        Currency.Amount currency = new Currency.Amount(CurrencyName, quantity);
        Game.Currency.AddToBalance(currency, false, false);
    }

    public void Unlock(bool sendAnalytics = true)
    {
        // The setter persists immediately, before upgrades and customisations are applied.
        IsUnlocked = true;
        ApplyUpgrades();
        ApplyCustomizations();

        // The owned count is read after unlocking, so the achievement fires when this unlock
        // brings the count to exactly 2.
        int trucksUnlocked = Game.TruckLibrary.NumOwnedVehicles;
        EventRouter.Global.RouteEvent(GameEventCode.Truck_Unlocked, this);

        if (trucksUnlocked == 2)
        {
            ZalnoviaSocial.Get.ReportAchievement("UnlockFirstCar", 100f);
        }

        // Callers can pass false to suppress the analytics event when the unlock is reported
        // elsewhere.
        if (sendAnalytics)
			ZalnoviaSingleton<AnalyticsCollector>.Get.TruckUnlock( m_name, false, 0, TruckPurchaseLocation.None, 0, 0 );
    }

    /// <summary>
    /// Counts the parts that are not yet maxed and how many of those the current balance can
    /// afford. The answer is true when at most one of them is unaffordable and more than one was
    /// checked. The same Amount object is reused for each part, with only its quantity changed.
    /// </summary>
    public bool HasLotsOfUpgradesAvailable()
    {
        int numUpgradesAvailable = 0;
        int numUpgradeChecks = 0;

        Currency.Amount upgradeCost = new Currency.Amount(CurrencyName, 0);
        foreach (UpgradePart upgradePart in Enum.GetValues(typeof(UpgradePart)))
        {
            if (upgradePart == UpgradePart.None || IsMaxUpgraded(upgradePart))
            {
                continue;
            }

            ++numUpgradeChecks;
            upgradeCost.Quantity = GetCostOfNextUpgrade(upgradePart);
            if (Game.Currency.CanAfford(upgradeCost))
            {
                ++numUpgradesAvailable;
            }
        }

        // For example, 4 open parts with 3 affordable gives true, and 4 open with 2 affordable
        // gives false. A single open part always gives false.
        if(numUpgradeChecks > 1 && numUpgradesAvailable >= (numUpgradeChecks - 1))
        {
            return true;
        }

        return false;
    }

	public void Lock()
	{
		// Like Unlock, this saves both locally and to the server through the setter.
		IsUnlocked = false;
	}

	/// <summary>
	/// Uses the internal name, not the localised one. For example, "Micro" at tier 1 becomes "Micro
	/// GT", and tier values other than 1 and 2 leave the name unchanged.
	/// </summary>
	public string NameForPrestigeLevel( int prestigeLevel )
	{
		string adjustedName = Name;

		switch ( prestigeLevel )
		{
			case 1:
				adjustedName = adjustedName + " GT";
				break;
			case 2:
				adjustedName = adjustedName + " SX";
				break;
		}

		return adjustedName;
	}

	public string LocalisedNameForPrestigeLevel( int prestigeLevel )
	{
		// Same suffix rule as NameForPrestigeLevel, applied to the localised display name.
		string adjustedName = ZalnoviaText.Localise( m_displayName );

		switch ( prestigeLevel )
		{
			case 1:
				adjustedName = adjustedName + " GT";
				break;
			case 2:
				adjustedName = adjustedName + " SX";
				break;
		}

		return adjustedName;
	}

	public int CostForPrestigeLevel( int prestigeLevel )
	{
		int cost = 0;

		// Tiers other than 1 and 2, including 0, cost nothing.
		switch ( prestigeLevel )
		{
			case 1:
				cost = k_prestigeLevel1Cost;
				break;
			case 2:
				cost = k_prestigeLevel2Cost;
				break;
		}

		return cost;
	}

    public Sprite GetThumbnail( int prestigeLevel = 0)
    {
		// Tier 0 or below gives "Micro_Thumb", and tier 2 gives "Micro2_Thumb".
		string prestigeName = prestigeLevel <= 0 ? string.Empty : prestigeLevel.ToString();
		String thumbnailName = Name + prestigeName + "_Thumb";
        return ResourceManager.LoadResource<Sprite>(thumbnailName, true);
    }

    /// <summary>
    /// Inverse of UpgradeString. It returns one level per part, indexed by UpgradePart, and
    /// requires at least five characters.
    /// </summary>
    public static int[] ParseUpgradeString(string upgradeString)
    {
        int[] levels = new int[(int)UpgradePart.None];
        for (int i = 0; i < (int)UpgradePart.None; ++i)
        {
            char upgradeLevel = upgradeString[i];
            // A digit maps to its value. Any other character is taken as an offset from 'A' plus
            // 10, so 'B' gives 11.
            if ('0' <= upgradeLevel && upgradeLevel <= '9')
            {
                levels[i] = upgradeLevel - '0';
            }
            else
            {
                levels[i] = (upgradeLevel - 'A') + k_defaultMaxLevel;
            }
        }

        return levels;
    }
}
