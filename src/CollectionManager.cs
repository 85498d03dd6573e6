/*
 * Owns the player's collections and the reward boxes drawn from them. Start and LoadFromPrefs
 * initialise every collection with the shared thresholds and rarity settings, then sort unlocked
 * items into per-rarity lists. AwardItem draws from those lists, so they must be rebuilt after
 * lock state changes. AwardItem queues a filled copy of a box, and OpenReward grants the oldest
 * queued box and keeps its summary as the previous reward. A debug panel section, registered when
 * the panel-initialised event fires and a panel exists, lets items be locked, unlocked, adjusted
 * or reset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using System.Linq;
using UniRx;

/// <summary>
/// C, T and V tie the collection, item and box types together; DerivedCollectionManager fixes them.
/// </summary>
public class CollectionManager<C, T, V> : PlayerComponent where C : Collection<T> where T : CollectionItem where V : CollectionAwardItem
{
    [SerializeField]
    public List<C> m_collections = new List<C>();

    /// <summary>
    /// Box templates, checked from last to first. An entry is picked only for rolls within its
    /// chance and above the chances of every later entry.
    /// </summary>
    [SerializeField]
    private List<V> m_prizeItems = new List<V>();

    /// <summary>
    /// Supplies both rarity colours and rarity roll chances; rolls read the list in reverse, like
    /// the prize items.
    /// </summary>
    [SerializeField]
    private List<RarityThreshold> m_rarityAwardThresholds = new List<RarityThreshold>();

    /// <summary>
    /// Master cumulative thresholds given to items that use them; the last value also caps
    /// non-consumable quantities.
    /// </summary>
    [SerializeField]
    [Range(1, 10000)]
    private List<int> m_upgradeThresholds = new List<int>();

    /// <summary>
    /// Keyed by rarity name; each list holds the unlocked items of that rarity across all
    /// collections.
    /// </summary>
    private Dictionary<string, List<T>> m_unlockedItems = new Dictionary<string, List<T>>();

    public virtual void Awake()
    {
        // Purely here to initialise the dictionary
        foreach (string v in Enum.GetNames(typeof(CollectionItem.CollectionRarity)))
        {
            // Enum.GetNames covers every rarity, so each name has a list before any lookup by
            // name.
            if (!m_unlockedItems.ContainsKey(v))
            {
                m_unlockedItems.Add(v, new List<T>());
            }
        }

        // AddTo(this) ties the subscription's lifetime to this component.
        EventRouter.Global.Subscribe(new EventRouter.Handler0(OnDebugPanelInitialized), BootCodes.BOOT_DebugPanelInitialized).AddTo(this);
    }


    private void OnDebugPanelInitialized()
    {
        if (ZalnoviaSingleton<DebugPanel>.Exists)
        {
            DebugPanel.RegisterSection("Collections", 90, RenderDebugPanel);
        }
    }

    public void Start()
    {
        InitialiseCollectionInfo();
        UpdateUnlockedItems();
    }

    private void InitialiseCollectionInfo()
    {
        for(int i = 0; i < m_collections.Count; ++i)
        {
            C c = m_collections[i];
            c.Initialise(m_upgradeThresholds, m_rarityAwardThresholds);
        }
    }

    /// <summary>
    /// Rebuilds from scratch; the Contains check skips an item already listed.
    /// </summary>
    public void UpdateUnlockedItems()
    {
        // Empty the unlocked items first
        foreach(var u in m_unlockedItems)
        {
            List<T> l = u.Value;
            l.Clear();
        }

        for (int i = 0; i < m_collections.Count; ++i)
        {
            C c = m_collections[i];

            List<T> unlocked = c.GetUnlockedItems();
            for (int j = 0; j < unlocked.Count; ++j)
            {
                T t = unlocked[j];
                CollectionItem.CollectionRarity rarity = t.Rarity;
                string rarityStr = rarity.ToString();

                List<T> l = m_unlockedItems[rarityStr];
                if (!l.Contains(t))
                {
                    l.Add(t);
                }
            }
        }
    }

    public void AwardItem(int tier = 0)
    {
        // Reverse the rarities to award
        // so we increment the tier the higher the item in the list
        float randomChance = UnityEngine.Random.Range(0.0f, 100.0f);
        // Rolls 0–100 once and takes the first box, from the end of m_prizeItems, whose chance
        // covers the roll. With chances [100, 30, 5], a roll of 20 skips 5, matches 30 and queues
        // a copy of the second box.
        foreach (V v in m_prizeItems.Reverse<V>())
        {
            float rarityChance = v.RewardChance;

            // Find a rarity to award based on the chance
            if (randomChance <= rarityChance)
            {
                // Copy to apply the tier
                V n = v.Copy<V>();
                n.SetTier(tier);
                m_awardedItems.Add(n);
                break;
            }
        }

        int lastAwardedItem = m_awardedItems.Count;
        if(lastAwardedItem > 0)
        {
            // Fills the box just added (the latest pending one), so each box keeps its own items
            // until it is opened.
            V v = m_awardedItems[lastAwardedItem - 1];

            // Determine how many items to award
            int numItemsToAward = v.NumItems;
            for(int i = 0; i < numItemsToAward; ++i)
            {
                // Choose an item to award from the available items in 
                // unlocked items categorised by rarity        

                // First determine what rarity, and then the item from the rarity
                CollectionItem.CollectionRarity rarityToAward = v.NextGuaranteedRarity;
                // Rarities are rolled like boxes, from the last threshold backwards. If none
                // covers the roll, the item stays Common.
                if (rarityToAward == CollectionItem.CollectionRarity.Common)
                {
                    // Roll for a rarity to award
                    randomChance = UnityEngine.Random.Range(0.0f, 100.0f);

                    foreach (RarityThreshold ra in m_rarityAwardThresholds.Reverse<RarityThreshold>())
                    {
                        float rarityChance = ra.Chance;
                        if (randomChance <= rarityChance)
                        {
                            rarityToAward = ra.Rarity;
                            break;
                        }
                    }      
                }

                // If the chosen rarity's list is empty, rarityStr is cleared and each following
                // list in this reversed walk is tried in turn. If every remaining list is empty,
                // nothing is added for this slot, so the box can end up with fewer than NumItems
                // items.
                string rarityStr = rarityToAward.ToString();

                // Find a collection item to award
                foreach (KeyValuePair<string, List<T>> pair in m_unlockedItems.Reverse<KeyValuePair<string, List<T>>>())
                {
                    string rarity = pair.Key;
                    // If scrolling and no rarity has been chosen to award, choose the first rarity we find
                    if(string.IsNullOrEmpty(rarityStr))
                    {
                        rarityStr = rarity;
                    }

                    // ... otherwise, check to see if this is the chosen rarity, and award it, if one exists
                    if (rarity.Equals(rarityStr))
                    {
                        List<T> unlockedRarityListItems = pair.Value;
                        int itemCount = unlockedRarityListItems.Count;
                        if (itemCount == 0)
                        {
                            rarityStr = string.Empty;
                            continue;
                        }

                        T itemToAward = null;
                        int idx = 0;
                        // The int Random.Range excludes its upper bound, so idx stays inside the
                        // list.
                        if (itemCount > 1)
                        {
                            // Choose a random item from the collection, of this rarity
                            idx = UnityEngine.Random.Range(0, itemCount);
                        }
                        // Otherwise, there is only one item this rarity

                        // Get the item
                        itemToAward = unlockedRarityListItems[idx];
                        v.AddItemToAward(itemToAward);
                        break;
                    }
                } 
            }
        }
    }

    private List<V> m_awardedItems = new List<V>();
    /// <summary>
    /// Opens boxes in the order they were queued; with none queued, the previous reward is kept.
    /// </summary>
    public void OpenReward()
    {
        // Award the first item
        int numItems = m_awardedItems.Count;
        if (numItems > 0)
        {
            V v = m_awardedItems[0];
            m_previousReward = v.AwardItems();
            // Remove from the list
            m_awardedItems.Remove(v);    
        }
    }

    /// <summary>
    /// Returns the colour of the first matching entry, or white. Collection.Initialise instead lets
    /// a later entry for the same rarity win.
    /// </summary>
    public Color GetRarityColour(CollectionItem.CollectionRarity rarity)
    {
        for(int i = 0; i < m_rarityAwardThresholds.Count; ++i)
        {
            RarityThreshold t = m_rarityAwardThresholds[i];
            if(t.Rarity.Equals(rarity))
            {
                return t.Colour;
                
            }
        }
        return Color.white;
    }

    /// <summary>
    /// Items restore only their quantities, so the levels, locks and unlocked items are worked out
    /// again from them.
    /// </summary>
    public override void LoadFromPrefs()
    {
        for (int i = 0; i < m_collections.Count; ++i)
        {
            C c = m_collections[i];
            c.LoadFromPrefs();
        }
        InitialiseCollectionInfo();
        UpdateUnlockedItems();
    }

    /// <summary>
    /// Delegates to each item; the base item's ClearFromPrefs does nothing.
    /// </summary>
    public override void ClearFromPrefs()
    {
        for (int i = 0; i < m_collections.Count; ++i)
        {
            C c = m_collections[i];
            c.ClearFromPrefs();
        }
    }

    public override string ToString()
    {
        return string.Empty;
    }

    /// <summary>
    /// False until the first box is opened.
    /// </summary>
    public bool HasPreviousReward
    {
        get
        {
            return (m_previousReward != null);
        }
    }

    public CollectionAwardItem.RewardInfo PreviousReward
    {
        get
        {
            return m_previousReward;
        }
    }

    private CollectionAwardItem.RewardInfo m_previousReward;

    /// <summary>
    /// Draws the Collections section with immediate-mode GUILayout, so it runs on every GUI pass
    /// and acts on button presses at once.
    /// </summary>
    private void RenderDebugPanel()
    {
        for (int i = 0; i < m_collections.Count; i++)
        {
            C c = m_collections[i];
            string n = c.Name;

            if (c.ExpandDebug)
            {
                GUILayout.BeginVertical(DebugPanel.CloseButtonStyle, GUILayout.ExpandWidth(true));
                {
                    if (GUILayout.Button(n, DebugPanel.TitleStyle))
                    {
                        c.ExpandDebug = false;
                    }

                    List<T> items = c.Items;
                    for (int j = 0; j < items.Count; ++j)
                    {
                        T t = items[j];
                        string row = t.ToString();

                        GUILayout.BeginHorizontal();
                        {
                            bool wasLocked = t.IsLocked;
                            // The toggle shows the lock flag. Ticking it locks, and so resets, the
                            // item; unticking unlocks it. The unlocked lists are rebuilt right
                            // away.
                            bool unlock = GUILayout.Toggle(wasLocked, "  ", GUILayout.Width(50));
                            if (unlock != wasLocked)
                            {
                                if (unlock)
                                {
                                    t.Lock();
                                }
                                else
                                {
                                    t.Unlock();
                                }
                                UpdateUnlockedItems();
                            }
                            GUILayout.Label(row, GUILayout.Width(200));

                            // These buttons go through Award, so the clamp to 0 and MaxQuantity
                            // applies. A level gained here can unlock the item, and the rarity
                            // lists pick that up only at the next UpdateUnlockedItems.
                            if (GUILayout.Button("-100", GUILayout.Width(60)))
                            {
                                t.Award(-100);
                            }

                            if (GUILayout.Button("-10", GUILayout.Width(60)))
                            {
                                t.Award(-10);
                            }

                            if (GUILayout.Button("-1", GUILayout.Width(60)))
                            {
                                t.Award(-1);
                            }

                            if (GUILayout.Button("+1", GUILayout.Width(60)))
                            {
                                t.Award(1);
                            }

                            if (GUILayout.Button("+10", GUILayout.Width(60)))
                            {
                                t.Award(10);
                            }

                            if (GUILayout.Button("+100", GUILayout.Width(60)))
                            {
                                t.Award(100);
                            }

                        }
                        GUILayout.EndHorizontal();
                    }
                }
                GUILayout.EndVertical();
            }
            else
            {
                if (GUILayout.Button(n, DebugPanel.OpenButtonStyle, GUILayout.ExpandWidth(false)))
                {
                    c.ExpandDebug = true;
                }
            }
        }

        GUILayout.BeginHorizontal();
        {
            // Resets every item to its minimum quantity. Lock is not called, so lock flags stay as
            // they are unless CalculateLevel clears them.
            if (GUILayout.Button("Reset"))
            {
                for (int i = 0; i < m_collections.Count; ++i)
                {
                    C c = m_collections[i];
                    c.Reset();
                }
            }
        }
        GUILayout.EndHorizontal();
    }
}
