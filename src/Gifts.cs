/*
 * Stores gift rows read from spreadsheet worksheets and answers lookups by row index.
 * SetWorkSheets and SetEntries replace the stored worksheets and rows, and the setters tagged with
 * column names fill each GiftItem from its cell text. GiftData forwards every query to its first
 * GiftList only. Row lookups clamp negative indices to zero and fall back to null, zero or the
 * unchanged index when a list or row is missing, so an out-of-range index gives a fallback rather
 * than an exception. Currency amounts are found by exact type string, and a blank cell leaves its
 * amount null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GiftData : ScriptableObject, IGoogleSheetRoot
{
    /// <summary>
    /// Only element 0 is read by the lookups below; an empty array makes each of them return its
    /// fallback.
    /// </summary>
    [SerializeField]
    private GiftList[] m_giftLists;

    public void SetWorkSheets(IEnumerable<ScriptableObject> worksheets)
    {
        // The array is replaced, not merged, and Cast throws InvalidCastException if any worksheet
        // is not a GiftList.
        m_giftLists = worksheets.Cast<GiftList>().ToArray();
    }
    
    public GiftItem GetItem(int index)
    {
        if (m_giftLists.Length > 0)
            return m_giftLists[0].GetItem(index);

        return null;
    }

    public int GetTime(int index)
    {
        if (m_giftLists.Length > 0)
            return m_giftLists[0].GetTime(index);

        return 0;
    }

    /// <summary>
    /// Returns 0 when there is no worksheet, no row, or a blank cell, so 0 cannot tell these apart
    /// from a real zero amount.
    /// </summary>
    public int GetCurrency(int index, string type)
    {
        if (m_giftLists.Length > 0)
        {
            Currency.Amount amount = m_giftLists[0].GetCurrency(index, type);
            if (amount != null)
                return amount.Quantity;
        }

        return 0;
    }

    /// <summary>
    /// With no worksheets the index comes back unchanged, the same result as already being on the
    /// last row.
    /// </summary>
    public int GetNextIndex(int index)
    {
        if (m_giftLists.Length > 0)
            return m_giftLists[0].GetNextIndex(index);

        return index;
    }
}

/// <summary>
/// One spreadsheet row: a time plus one optional amount per coin type and one for premium, each set
/// from its column's text.
/// </summary>
[System.Serializable]
public class GiftItem
{
    /// <summary>
    /// Lowest row index; GiftList clamps lookups up to it and GetPreviousIndex stops at it.
    /// </summary>
    public const int k_minimumIndex = 0;
    public const int k_minimumTime = 0;
    public const int k_minimumCurrency = 0;

    /// <summary>
    /// Read from the column the attribute names; the header gives the unit as seconds.
    /// </summary>
    [SerializeField]
    [GoogleFieldName("Time (Seconds)")]
    private int m_time;

    /// <summary>
    /// Each amount stays null when its cell was blank, so readers must null-check before using
    /// Quantity.
    /// </summary>
    [SerializeField]
    private Currency.Amount m_microCurrency;
    [SerializeField]
    private Currency.Amount m_monsterRodCurrency;

    [SerializeField]
    private Currency.Amount m_apcCurrency;
    [SerializeField]
    private Currency.Amount m_buggyCurrency;
    [SerializeField]
    private Currency.Amount m_tankCurrency;
    [SerializeField]
    private Currency.Amount m_bouncerCurrency;
    [SerializeField]
    private Currency.Amount m_bigRigCurrency;
    [SerializeField]
    private Currency.Amount m_openClassicCurrency;

    [SerializeField]
    private Currency.Amount m_premiumCurrency;

    public int Time
    {
        get { return m_time; }
    }

    /// <summary>
    /// Returns the first coin type with a positive amount, checked in a fixed order, and null when
    /// none has one. An amount whose spreadsheet cell was empty is null and counts as none.
    /// </summary>
    public Currency.Amount GetSoftCurrency
    {
        get
        {
            // Example: a row with 10 MicroCoins and 5 TankCoins returns the MicroCoins amount;
            // with MicroCoins 0 and TankCoins 5 it returns TankCoins. Premium is not considered
            // here.
            Currency.Amount soft = GetCurrency("MicroCoins");
            if (soft != null && soft.Quantity > 0)
                return soft;

            Currency.Amount soft2 = GetCurrency("MonsterRodCoins");
            if (soft2 != null && soft2.Quantity > 0)
                return soft2;

            Currency.Amount apc = GetCurrency("APCCoins");
            if (apc != null && apc.Quantity > 0)
                return apc;
            Currency.Amount buggy = GetCurrency("BuggyCoins");
            if (buggy != null && buggy.Quantity > 0)
                return buggy;
            Currency.Amount tank = GetCurrency("TankCoins");
            if (tank != null && tank.Quantity > 0)
                return tank;
            Currency.Amount bouncer = GetCurrency("BouncerCoins");
            if (bouncer != null && bouncer.Quantity > 0)
                return bouncer;
            Currency.Amount bigrig = GetCurrency("BigRigCoins");
            if (bigrig != null && bigrig.Quantity > 0)
                return bigrig;
            Currency.Amount openclassic = GetCurrency("OpenClassicCoins");
            if (openclassic != null && openclassic.Quantity > 0)
                return openclassic;

            return null;
        }
    }

    /// <summary>
    /// Unlike GetSoftCurrency, this returns the stored amount as is, which may be null or hold a
    /// zero or negative quantity.
    /// </summary>
    public Currency.Amount GetPremiumCurrency
    {
        get { return GetCurrency("Premium"); }
    }

    /// <summary>
    /// The attribute ties this setter to its column; each currency setter below follows the same
    /// pattern, passing a type string that must match a case in GetCurrency.
    /// </summary>
    [GoogleFieldName("MicroCoins")]
    public void SetMicroCurrency(string currencyString)
    {
        m_microCurrency = SetCurrency("MicroCoins", currencyString);
    }

    [GoogleFieldName("MonsterRodCoins")]
    public void SetMonsterRodCurrency(string currencyString)
    {
        m_monsterRodCurrency = SetCurrency("MonsterRodCoins", currencyString);
    }

    [GoogleFieldName("APCCoins")]
    public void SetAPCCurrency(string currencyString)
    {
        m_apcCurrency = SetCurrency("APCCoins", currencyString);
    }

    [GoogleFieldName("BuggyCoins")]
    public void SetBuggyCurrency(string currencyString)
    {
        m_buggyCurrency = SetCurrency("BuggyCoins", currencyString);
    }

    [GoogleFieldName("TankCoins")]
    public void SetTankCurrency(string currencyString)
    {
        m_tankCurrency = SetCurrency("TankCoins", currencyString);
    }
    [GoogleFieldName("BouncerCoins")]
    public void SetBouncerCurrency(string currencyString)
    {
        m_bouncerCurrency = SetCurrency("BouncerCoins", currencyString);
    }
    [GoogleFieldName("BigRigCoins")]
    public void SetBigRigCurrency(string currencyString)
    {
        m_bigRigCurrency = SetCurrency("BigRigCoins", currencyString);
    }
    [GoogleFieldName("OpenClassicCoins")]
    public void SetOpenClassicCurrency(string currencyString)
    {
        m_openClassicCurrency = SetCurrency("OpenClassicCoins", currencyString);
    }
    

    [GoogleFieldName("Premium")]
    public void SetPremiumCurrency(string currencyString)
    {
        m_premiumCurrency = SetCurrency("Premium", currencyString);
    }

    /// <summary>
    /// Matches the type string exactly and case-sensitively; an unknown string returns null just
    /// like a blank cell. A new coin type needs a field, a setter, a case here and entries in
    /// GetSoftCurrency and GetRewardString.
    /// </summary>
    public Currency.Amount GetCurrency(string type)
    {
        Currency.Amount amount = null;

        switch (type)
        {
            case "MicroCoins":
                amount = m_microCurrency;
                break;
            case "MonsterRodCoins": 
                amount = m_monsterRodCurrency;
                break;
            case "APCCoins":
                amount = m_apcCurrency;
                break;
            case "BuggyCoins":
                amount = m_buggyCurrency;
                break;
            case "TankCoins":
                amount = m_tankCurrency;
                break;
            case "BouncerCoins":
                amount = m_bouncerCurrency;
                break;
            case "BigRigCoins":
                amount = m_bigRigCurrency;
                break;
            case "OpenClassicCoins":
                amount = m_openClassicCurrency;
                break;

            case "Premium": 
                amount = m_premiumCurrency;
                break;
            default: break;
        }

        return amount;
    }

    /// <summary>
    /// Lists each type with a positive quantity, coins in the same order as GetSoftCurrency and
    /// premium last, joined by commas; returns an empty string when none qualify.
    /// </summary>
    public string GetRewardString(bool useFontSymbols = true)
    {
        string awardString = string.Empty;

        // Example with MicroCoins 10 and Premium 5: plain text gives "10 MicroCoins, 5 Premium",
        // while font symbols give "10 Micro[, 5 ]", the bracket characters replacing the words.
        string coins = !useFontSymbols ? "Coins" : "[";
        string premium = !useFontSymbols ? " Premium" : " ]";

        Currency.Amount micro = GetCurrency("MicroCoins");
        if (micro != null && micro.Quantity > 0)
            awardString = AppendGiftValue(awardString, micro.Quantity + " Micro" + coins);

        Currency.Amount monsterrod = GetCurrency("MonsterRodCoins");
        if (monsterrod != null && monsterrod.Quantity > 0)
            awardString = AppendGiftValue(awardString, monsterrod.Quantity + " MonsterRod" + coins);

        Currency.Amount apc = GetCurrency("APCCoins");
        if (apc != null && apc.Quantity > 0)
            awardString = AppendGiftValue(awardString, apc.Quantity + " APC" + coins);
        Currency.Amount buggy = GetCurrency("BuggyCoins");
        if (buggy != null && buggy.Quantity > 0)
            awardString = AppendGiftValue(awardString, buggy.Quantity + " Buggy" + coins);
        Currency.Amount tank = GetCurrency("TankCoins");
        if (tank != null && tank.Quantity > 0)
            awardString = AppendGiftValue(awardString, tank.Quantity + " Tank" + coins);
        Currency.Amount bouncer = GetCurrency("BouncerCoins");
        if (bouncer != null && bouncer.Quantity > 0)
            awardString = AppendGiftValue(awardString, bouncer.Quantity + " Bouncer" + coins);
        Currency.Amount bigrig = GetCurrency("BigRigCoins");
        if (bigrig != null && bigrig.Quantity > 0)
            awardString = AppendGiftValue(awardString, bigrig.Quantity + " BigRig" + coins);
        Currency.Amount openclassic = GetCurrency("OpenClassicCoins");
        if (openclassic != null && openclassic.Quantity > 0)
            awardString = AppendGiftValue(awardString, openclassic.Quantity + " OpenClassic" + coins);


        Currency.Amount soft = GetCurrency("Premium");
        if (soft != null && soft.Quantity > 0)
            awardString = AppendGiftValue(awardString, soft.Quantity + premium);

        return awardString;
    }

    /// <summary>
    /// Null or empty text gives a null amount; otherwise Convert.ToInt32 parses it, so "250"
    /// becomes 250, "-5" becomes -5 (skipped by the positive checks above), and text such as "1.5"
    /// throws FormatException.
    /// </summary>
    private Currency.Amount SetCurrency(string type, string currencyString)
    {
        Currency.Amount amount = null;

        if (!string.IsNullOrEmpty(currencyString))
        {
            int quantity = System.Convert.ToInt32(currencyString);
            amount = new Currency.Amount(type, quantity);
        }

        return amount;
    }

    /// <summary>
    /// The ", " separator is added only when text is already present, so the first entry has no
    /// leading comma.
    /// </summary>
    private string AppendGiftValue(string awardString, string appendString)
    {
        if (!string.IsNullOrEmpty(awardString))
            awardString += ", ";

        awardString += appendString;

        return awardString;
    }
}

/// <summary>
/// Holds the rows of one worksheet; the attribute names GiftItem as its row type.
/// </summary>
[GoogleWorksheet(typeof(GiftItem))]
public class GiftList : ScriptableObject, IGoogleWorksheet
{
    [SerializeField]
    private List<GiftItem> m_items = new List<GiftItem>();

    /// <summary>
    /// Replaces all rows; Cast throws InvalidCastException if an entry is not a GiftItem.
    /// </summary>
    public void SetEntries(System.Collections.IEnumerable entries)
    {
        m_items = entries.Cast<GiftItem>().ToList();
    }

    /// <summary>
    /// A negative index clamps to 0, so -3 returns the first row; an index at or past Count returns
    /// null.
    /// </summary>
    public GiftItem GetItem(int index)
    {
        GiftItem item = null;

        index = Mathf.Max(index, GiftItem.k_minimumIndex);

        if (index < m_items.Count)
            item = m_items[index];

        return item;
    }

    /// <summary>
    /// Returns 0 when the row does not exist.
    /// </summary>
    public int GetTime(int index)
    {
        index = Mathf.Max(index, GiftItem.k_minimumIndex);

        GiftItem item = GetItem(index);

        if (item != null)
            return item.Time;

        return 0;
    }

    public Currency.Amount GetCurrency(int index, string type)
    {
        index = Mathf.Max(index, GiftItem.k_minimumIndex);

        GiftItem item = GetItem(index);

        if (item != null)
            return item.GetCurrency(type);

        return null;
    }
    
    /// <summary>
    /// Steps back one but not below 0, so 0 stays 0.
    /// </summary>
    public int GetPreviousIndex(int index)
    {
        if (index > GiftItem.k_minimumIndex)
            index -= 1;

        return index;
    }

    /// <summary>
    /// Stops at the last row: with 3 rows, 1 gives 2 and 2 stays 2. An empty list makes Count - 1
    /// equal -1, so any index of -1 or more comes back unchanged.
    /// </summary>
    public int GetNextIndex(int index)
    {
        if (index < m_items.Count - 1)
            index += 1;

        return index;
    }

    public int GiftCount
    {
        get { return m_items.Count; }
    }
}
