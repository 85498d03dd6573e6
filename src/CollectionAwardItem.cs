/*
 * Describes one reward box: its chance of being picked, how many items it holds per tier, and the
 * collection items placed in it. CollectionManager copies a configured box, sets its tier, reads
 * NumItems, and then adds items one at a time with AddItemToAward. AwardItems later grants the
 * counted quantities and returns a RewardInfo that formats the outcome for display, ordered by
 * rarity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CollectionAwardItem
{
    /// <summary>
    /// Each ItemInfo is copied, so rolled item counts are not shared with the source box.
    /// </summary>
    public CollectionAwardItem(int tier, float rewardChance, List<ItemInfo> itemInfoList, float unlockTime)
    {
        m_tier = tier;
        m_rewardChance = rewardChance;
        m_itemInfo.Clear();

        // Make a copy of the item info list
        
        for(int i = 0; i < itemInfoList.Count; ++i)
        {
            ItemInfo info = itemInfoList[i];
            ItemInfo copy = info.Copy();
            m_itemInfo.Add(copy);
        }
        m_unlockTime = unlockTime;
    }

    /// <summary>
    /// Range of how many items the box holds; the list is indexed by tier.
    /// </summary>
    [System.Serializable]
    public class ItemInfo
    {
        public string m_name = string.Empty;
        public int m_minItems;
        public int m_maxItems;
        private int m_numItems;

        public ItemInfo(string name, int minItems, int maxItems)
        {
            m_name = name;
            m_minItems = minItems;
            m_maxItems = maxItems;
        }

        public ItemInfo Copy()
        {
            return new ItemInfo(m_name, m_minItems, m_maxItems);
        }

        /// <summary>
        /// Rolls once and caches the result. The int form of UnityEngine.Random.Range excludes its
        /// upper bound, hence the +1, so a range of 2..4 yields 2, 3 or 4. A result of 0 or less is
        /// not kept, so the roll repeats on the next read. Copy builds a fresh ItemInfo, so each
        /// copied box rolls anew.
        /// </summary>
        public int NumItems
        {
            get
            {
                if(m_numItems <= 0)
                {
                    m_numItems = m_minItems;
                    if(m_minItems != m_maxItems)
                    {
                        m_numItems = UnityEngine.Random.Range(m_minItems, m_maxItems + 1);
                    }
                }
                return m_numItems;
            }
        }
    }

    /// <summary>
    /// Pending grant for one collection item, keyed by ID in m_itemsToAward; the quantity counts
    /// how often the item was picked.
    /// </summary>
    public class AwardItem
    {
        public AwardItem(CollectionItem collectionItem)
        {
            m_collectionItem = collectionItem;
        }
        public int m_quantity;
        public CollectionItem m_collectionItem;
    }

    /// <summary>
    /// Summary of a granted box, keyed by item name; a repeated name overwrites the earlier entry.
    /// </summary>
    public class RewardInfo
    {
        public class Data
        {
            public int m_level;
            public int m_awardedQuantity;
            public int m_currentQuantity;
            public int m_nextQuantity;
            public CollectionItem.CollectionRarity m_rarity;
            public Color m_colour = Color.white;

            public Data(int level, int awardedQuantity, int totalQuantity, int nextQuantity, CollectionItem.CollectionRarity rarity, Color colour)
            {
                m_level = level;
                m_awardedQuantity = awardedQuantity;
                m_currentQuantity = totalQuantity;
                m_nextQuantity = nextQuantity;
                m_rarity = rarity;
                m_colour = colour;
            }
        }

        private Dictionary<string, Data> m_info = new Dictionary<string, Data>();


        public RewardInfo()
        {

        }

        public void AddInfo(string key, int level, int awardedQuantity, int currentQuantity, int nextQuantity, CollectionItem.CollectionRarity rarity, Color colour)
        {
            if(!m_info.ContainsKey(key))
            {
                m_info.Add(key, new Data(level, awardedQuantity, currentQuantity, nextQuantity, rarity, colour));
            }
            else
            {
                Data d = m_info[key];
                d.m_level = level;
                d.m_awardedQuantity = awardedQuantity;
                d.m_currentQuantity = currentQuantity;
                d.m_nextQuantity = nextQuantity;
                d.m_rarity = rarity;
                d.m_colour = colour;
                m_info[key] = d;
            }
        }

        /// <summary>
        /// Lists entries from Common upward in enum order, one rich-text line each, for example
        /// "&lt;color=#FFFFFFFF&gt;Name x2 - Lvl1 (1/4)&lt;/color&gt;".
        /// </summary>
        public override string ToString()
        {
            string s = string.Empty;

            // Order by rarity
            var orderedReward = from i in m_info
                                orderby i.Value.m_rarity
                                select i;

            foreach(var i in orderedReward)
            {
                string name = i.Key;
                Data d = i.Value;
                int level = d.m_level;
                int awardedQuantity = d.m_awardedQuantity;
                int currentQuantity = d.m_currentQuantity;
                int nextQuantity = d.m_nextQuantity;
                Color colour = d.m_colour;

                string colourStr = ColorToHex(colour);

                s += "<color=" + colourStr + ">" + name + " x" + awardedQuantity + " - Lvl" + level + " (" + currentQuantity + "/" + nextQuantity + ")</color>" + System.Environment.NewLine;
            }
            return s;
        }
    }

    /// <summary>
    /// Color converts to Color32, so each channel is a byte written as two hex digits in RGBA
    /// order; white becomes #FFFFFFFF.
    /// </summary>
    private static string ColorToHex(UnityEngine.Color32 color)
    {
        string hex = "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
        return hex;
    }

    public void SetTier(int tier)
    {
        m_tier = tier;
    }

    /// <summary>
    /// Picking the same item twice gives one entry with quantity 2.
    /// </summary>
    public void AddItemToAward(CollectionItem collectionItem)
    {
        string id = collectionItem.ID;
        if(!m_itemsToAward.ContainsKey(id))
        {
            m_itemsToAward.Add(id, new AwardItem(collectionItem));
        }
        AwardItem awardItem = m_itemsToAward[id];
        ++awardItem.m_quantity;
    }

    /// <summary>
    /// Grants each counted quantity through CollectionItem.Award, which saves and recalculates the
    /// level, then records the resulting level and progress for display.
    /// </summary>
    public RewardInfo AwardItems()
    {
        RewardInfo info = new RewardInfo();

        foreach (KeyValuePair<string, AwardItem> pair in m_itemsToAward)
        {
            AwardItem awardItem = pair.Value;
            int quantity = awardItem.m_quantity;
            CollectionItem collectionItem = awardItem.m_collectionItem;
            collectionItem.Award(quantity);

            string name = collectionItem.Name;
            int level = collectionItem.Level;
            int totalQuantity = collectionItem.CurrentUpgradeQuantity;
            int nextQuantity = collectionItem.NextUpgradeQuantity;
            CollectionItem.CollectionRarity rarity = collectionItem.Rarity;
            Color colour = collectionItem.RarityColour;

            info.AddInfo(name, level, quantity, totalQuantity, nextQuantity, rarity, colour);
        }

        return info;
    }

    /// <summary>
    /// Builds a new box from the tier, chance, item ranges and unlock time; pending items do not
    /// carry over.
    /// </summary>
    public T Copy<T>() where T : CollectionAwardItem
    {
        return (T)new CollectionAwardItem(m_tier, m_rewardChance, m_itemInfo, m_unlockTime);
    }

    public string Name
    {
        get
        {
            return m_name;
        }
    }

    public float RewardChance
    {
        get
        {
            return m_rewardChance;
        }
    }

    /// <summary>
    /// A tier beyond the configured ranges yields an empty box.
    /// </summary>
    public int NumItems
    {
        get
        {
            if(m_tier < m_itemInfo.Count)
            {
                ItemInfo info = m_itemInfo[m_tier];
                return info.NumItems;
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Always Common, which makes CollectionManager roll a rarity for every item.
    /// </summary>
    public CollectionItem.CollectionRarity NextGuaranteedRarity
    {
        get
        {
            return CollectionItem.CollectionRarity.Common;
        }
    }

    public float UnlockTime
    {
        get
        {
            return m_unlockTime;
        }
    }

    [SerializeField]
    private float m_unlockTime;
    /// <summary>
    /// Set through SetTier after copying; not serialized.
    /// </summary>
    private int m_tier;

    [SerializeField]
    private string m_name = string.Empty;

    /// <summary>
    /// A percentage compared against a 0–100 roll in CollectionManager.AwardItem.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 100.0f)]
    private float m_rewardChance = 100.0f;

    [SerializeField]
    private List<ItemInfo> m_itemInfo = new List<ItemInfo>();
    private Dictionary<string, AwardItem> m_itemsToAward = new Dictionary<string, AwardItem>();
}
