/*
 * Tracks how many of each collectible item a player holds and turns that count into a level
 * against an ascending list of upgrade thresholds. CollectionItem keeps one item's quantity, level
 * and lock state, and saves the quantity under its name plus "Quantity". Collection<T> holds a
 * serialized list of items and passes Reset, load and clear calls on to each one.
 * Collection.Initialise must run before levels mean anything: it gives items the shared
 * thresholds, caps their quantity and sets their rarity colour, then calculates each level.
 * Subclasses react to level changes and resets through the OnLevel and OnReset hooks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

[System.Serializable]
public class CollectionItem
{
    /// <summary>
    /// Lowest level, used as the lower clamp bound in CalculateLevel.
    /// </summary>
    public const int k_minLevel = 0;

    /// <summary>
    /// Declared from lowest to highest, and RewardInfo sorts by these values. The names from
    /// ToString key the rarity colour and unlocked-item lookups.
    /// </summary>
    public enum CollectionRarity
    {
        Common,
        Rare,
        Epic,
        Legendary
    }


    public CollectionItem()
    {

    }

    /// <summary>
    /// Returns the item to its minimum quantity, saves it, and recomputes the level from zero
    /// before the OnReset hook runs, so overrides see the new level. If the minimum quantity
    /// already meets the first threshold, the recalculation clears the lock flag again.
    /// </summary>
    public void Reset()
    {
        m_quantity = m_minQuantity;
        string quantityKey = m_name + "Quantity";
        ZalnoviaPlayerPrefs.SetInt(quantityKey, m_quantity, true);
        m_level = 0;
        CalculateLevel();
        OnReset();
    }

    /// <summary>
    /// Copies the values instead of keeping the caller's list, so later edits to the master list do
    /// not reach this item. The maximum level equals the number of thresholds.
    /// </summary>
    public void SetUpgradeThresholds(List<int> thresholds)
    {
        m_upgradeThresholds.Clear();
        m_upgradeThresholds.AddRange(thresholds);
        m_maxLevel = m_upgradeThresholds.Count;
    }

    /// <summary>
    /// Walks the ascending thresholds and stops at the first one the quantity has not reached. With
    /// thresholds [1, 5, 10] and quantity 6, steps 0 and 1 pass, giving level 1 and then 2 with
    /// OnLevel each time. Step 2 fails and leaves level 2. OnLevel therefore fires for every passed
    /// threshold on every call, not only for newly crossed ones. Until SetUpgradeThresholds runs,
    /// m_maxLevel is 0 and nothing changes.
    /// </summary>
    public void CalculateLevel()
    {
        for (int i = 0; i < m_maxLevel; ++i)
        {
            int t = m_upgradeThresholds[i];
            if(m_quantity >= t)
            {
                m_level = Mathf.Clamp(i + 1, k_minLevel, m_maxLevel);
                // Reaching any threshold unlocks the item. A later drop in quantity lowers the
                // level but does not lock it again.
                m_locked = false;
                OnLevel();
            }
            else
            {
                m_level = Mathf.Clamp(i, k_minLevel, m_maxLevel);
                break;
            }
        }
    }

    /// <summary>
    /// Negative amounts remove items. The total is clamped between 0 and MaxQuantity, saved, and
    /// the level recomputed, so +100 with a cap of 10 stores 10.
    /// </summary>
    public void Award(int quantity)
    {
        m_quantity = Mathf.Clamp(m_quantity + quantity, 0, m_maxQuantity);
        string quantityKey = m_name + "Quantity";
        ZalnoviaPlayerPrefs.SetInt(quantityKey, m_quantity, true);
        CalculateLevel();
    }

    /// <summary>
    /// Restores only the quantity. Level and lock state stay as they are until CalculateLevel runs.
    /// </summary>
    public virtual void LoadFromPrefs()
    {
        string quantityKey = m_name + "Quantity";
        m_quantity = ZalnoviaPlayerPrefs.GetInt(quantityKey, m_minQuantity, true);
    }

    public virtual void ClearFromPrefs()
    {

    }

    public string ID
    {
        get
        {
            return m_id;
        }
    }

    public string Name
    {
        get
        {
            return m_name;
        }
    }

    public bool IsConsumable
    {
        get
        {
            return m_isConsumable;
        }
    }

    public bool UseMasterUpgradeThresholds
    {
        get
        {
            return m_useMasterUpgradeThresholds;
        }
    }

    public CollectionRarity Rarity
    {
        get
        {
            return m_rarity;
        }
    }

    public bool IsLocked
    {
        get
        {
            return m_locked;
        }
    }

    public bool IsOwned
    {
        get
        {
            return m_quantity > 0;
        }
    }

    public int Quantity
    {
        get
        {
            return m_quantity;
        }
    }

    /// <summary>
    /// Progress within the current level: the quantity minus the threshold just reached. With [1,
    /// 5, 10] and quantity 6 (level 2) this is 6 - 5 = 1. At level 0 it is the raw quantity.
    /// </summary>
    public int CurrentUpgradeQuantity
    {
        get
        {
            int quantity = m_quantity;
            if(m_level > 0)
            {
                int currentThresholdIndex = Mathf.Max(0, m_level - 1);
                if(currentThresholdIndex < m_upgradeThresholds.Count)
                {
                    quantity -= m_upgradeThresholds[currentThresholdIndex];
                }
            }
            quantity = Mathf.Max(0, quantity);
            return quantity;
        }
    }

    /// <summary>
    /// Gap between the reached threshold and the next one. With [1, 5, 10] at level 2 it is 10 - 5
    /// = 5. At level 3 there is no next threshold, so 0 - 10 is clamped to 0.
    /// </summary>
    public int NextUpgradeQuantity
    {
        get
        {
            int upgradeQuantity = 0;
            if(m_level < m_upgradeThresholds.Count)
            {
                upgradeQuantity = m_upgradeThresholds[m_level];
            }
            if (m_level > 0)
            {
                int currentThresholdIndex = Mathf.Max(0, m_level - 1);
                if (currentThresholdIndex < m_upgradeThresholds.Count)
                {
                    upgradeQuantity -= m_upgradeThresholds[currentThresholdIndex];
                }
            }
            upgradeQuantity = Mathf.Max(0, upgradeQuantity);
            return upgradeQuantity;
        }
    }

    /// <summary>
    /// The next threshold as a total count rather than a gap. At the top level the index is clamped
    /// to the last threshold, so [1, 5, 10] at level 3 gives 10.
    /// </summary>
    public int CumulativeNextUpgradeQuantity
    {
        get
        {
            int upgradeQuantity = 0;
            // With an empty list the upper bound is -1, so the index is -1 and the guard below
            // skips the read.
            int nextThresholdIndex = Mathf.Clamp(m_level, 0, m_upgradeThresholds.Count - 1);
            if (nextThresholdIndex >= 0 && nextThresholdIndex < m_upgradeThresholds.Count)
            {
                upgradeQuantity = m_upgradeThresholds[nextThresholdIndex];
            }
            return upgradeQuantity;
        }
    }

    public int MaxQuantity
    {
        get
        {
            return m_maxQuantity;
        }
        set
        {
            m_maxQuantity = value;
        }
    }

    public int Level
    {
        get
        {
            return m_level;
        }
    }

    public int MaxLevel
    {
        get
        {
            return m_maxLevel;
        }
    }

    /// <summary>
    /// With no thresholds both values are 0, so such an item counts as max level.
    /// </summary>
    public bool IsMaxLevel
    {
        get
        {
            return m_level == m_maxLevel;
        }
    }

    public Color RarityColour
    {
        get
        {
            return m_rarityColour;
        }
        set
        {
            m_rarityColour = value;
        }
    }

    /// <summary>
    /// Builds a debug row such as "Lvl 2. Name (1/5) (6/10)": progress over the level's gap, then
    /// total quantity over the next cumulative threshold.
    /// </summary>
    public override string ToString()
    {
        int currentUpgradeQuantity = CurrentUpgradeQuantity;
        int nextUpgradeQuantity = NextUpgradeQuantity;
        int quantity = Quantity;
        int cumulativeNextUpgradeQuantity = CumulativeNextUpgradeQuantity;
        string info = string.Empty;

        if(m_locked)
        {
            info = m_name + ": LOCKED";
        }
        else
        {
            string levelString = IsMaxLevel ? "Max Lvl" : "Lvl " + m_level;
            info = levelString + ". " + m_name + " (" + currentUpgradeQuantity + "/" + nextUpgradeQuantity + ") (" + quantity + "/" + cumulativeNextUpgradeQuantity + ")";
        }

        return info;
    }

    public virtual void OnReset()
    {

    }

    public virtual void OnLevel()
    {

    }

    /// <summary>
    /// Resets the item only when it goes from unlocked to locked, so locking an already locked item
    /// keeps its quantity.
    /// </summary>
    public virtual void Lock()
    {
        bool wasLocked = m_locked;
        m_locked = true;
        if(!wasLocked)
        {
            Reset();
        }
    }

    public virtual void Unlock()
    {
        m_locked = false;
    }

    [SerializeField]
    private bool m_isConsumable;

    [SerializeField]
    private CollectionRarity m_rarity;

    /// <summary>
    /// Quantity that Reset restores, and the fallback when loading finds nothing saved.
    /// </summary>
    [SerializeField]
    private int m_minQuantity;
    private int m_quantity;
    private int m_level;
    private int m_maxLevel;

    [SerializeField]
    private string m_id = string.Empty;

    [SerializeField]
    private string m_name = string.Empty;

    [SerializeField]
    private bool m_useMasterUpgradeThresholds = true; // Flag to use the main upgrade thresholds, or to override it and use the local thresholds

    /// <summary>
    /// Ascending cumulative counts; index i holds the total quantity needed for level i + 1.
    /// </summary>
    [SerializeField]
    private List<int> m_upgradeThresholds = new List<int>();

    /// <summary>
    /// Items start locked; only CalculateLevel or Unlock clear this flag.
    /// </summary>
    private bool m_locked = true;

    /// <summary>
    /// Upper bound for Award; Collection.Initialise replaces it for non-consumable items.
    /// </summary>
    private int m_maxQuantity = 1;

    private Color m_rarityColour = Color.white;
}

[System.Serializable]
public class Collection<T> where T : CollectionItem
{
    public Collection()
    {
        m_items = new List<T>();
    }

    public void Reset()
    {
        for(int i = 0; i < m_items.Count; ++i)
        {
            T t = m_items[i];
            t.Reset();
        }
    }

    public void LoadFromPrefs()
    {
        for (int i = 0; i < m_items.Count; ++i)
        {
            T t = m_items[i];
            t.LoadFromPrefs();
        }
    }

    public void ClearFromPrefs()
    {
        for (int i = 0; i < m_items.Count; ++i)
        {
            T t = m_items[i];
            t.ClearFromPrefs();
        }
    }

    /// <summary>
    /// Prepares every item once the master thresholds and rarity settings are known. The last
    /// master threshold becomes the quantity cap for non-consumable items, so [1, 5, 10] caps them
    /// at 10, and with no thresholds the cap is 1. Colours are mapped by rarity name, with a later
    /// entry replacing an earlier one for the same rarity.
    /// </summary>
    public void Initialise(List<int> thresholds, List<RarityThreshold> rarityAwardThresholds)
    {
        int maxNumItems = 1;
        if (thresholds.Count > 0)
        {
            int lastIndex = thresholds.Count - 1;
            maxNumItems = thresholds[lastIndex];
            maxNumItems = Mathf.Max(1, maxNumItems);
        }

        Hashtable rarityColourMap = new Hashtable(rarityAwardThresholds.Count);
        for(int i = 0; i < rarityAwardThresholds.Count; ++i)
        {
            RarityThreshold r = rarityAwardThresholds[i];
            CollectionItem.CollectionRarity rarity = r.Rarity;
            string rarityStr = rarity.ToString();
            Color col = r.Colour;
            if (!rarityColourMap.ContainsKey(rarityStr))
            {
                rarityColourMap.Add(rarityStr, col);
            }
            else
            {
                rarityColourMap[rarityStr] = col;
            }
        }

        // Initialise all items
        for (int i = 0; i < m_items.Count; ++i)
        {
            T t = m_items[i];
            if (t.UseMasterUpgradeThresholds)
            {
                t.SetUpgradeThresholds(thresholds);
            }
            if (!t.IsConsumable)
            {
                t.MaxQuantity = maxNumItems;
            }
            CollectionItem.CollectionRarity rarity = t.Rarity;
            string rarityStr = rarity.ToString();
            if (rarityColourMap.ContainsKey(rarityStr))
            {
                t.RarityColour = (Color)rarityColourMap[rarityStr];
            }
            // Runs after any shared thresholds are applied, so the level is measured against them.
            t.CalculateLevel();
        }
    }

    public T GetItemByID(string id)
    {
        for(int i = 0; i < m_items.Count; ++i)
        {
            T t = m_items[i];
            string itemID = t.ID;
            if(itemID.Equals(id))
            {
                return t;
            }
        }
        return null;
    }

    public T GetItemByName(string name)
    {
        for (int i = 0; i < m_items.Count; ++i)
        {
            T t = m_items[i];
            string itemName = t.Name;
            if (itemName.Equals(name))
            {
                return t;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns a new list on each call, in collection order, holding the items whose lock flag is
    /// clear.
    /// </summary>
    public List<T> GetUnlockedItems()
    {
        List<T> unlocked = new List<T>();
        for(int i = 0; i < m_items.Count; ++i)
        {
            T t = m_items[i];
            bool isLocked = t.IsLocked;
            if(!isLocked)
            {
                unlocked.Add(t);
            }
        }
        return unlocked;
    }

    public string Name
    {
        get
        {
            return m_name;
        }
    }

    public List<T> Items
    {
        get
        {
            return m_items;
        }
    }

    public bool ExpandDebug
    {
        get
        {
            return m_expandDebug;
        }
        set
        {
            m_expandDebug = value;
        }
    }

    /// <summary>
    /// Read and written only by the debug panel, to remember whether this collection's rows are
    /// shown.
    /// </summary>
    private bool m_expandDebug;

    [SerializeField]
    private string m_name = string.Empty;

    [SerializeField]
    protected List<T> m_items = new List<T>();
}
