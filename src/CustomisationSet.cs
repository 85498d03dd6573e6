/*
 * Holds one serialized customisation set, with each field tagged by a GoogleFieldName label, and
 * turns it into CustomisationItem objects. The set keeps one name, asset ID, multiplier, price,
 * sale price and pair of flags for all three categories, plus a separate GUID for each category.
 * GetItem picks one of three builder methods by category. Each builder copies the shared fields
 * into a new item and adds that category's GUID and category value. Every call returns a freshly
 * built item.
 */
using UnityEngine;
using System;

[Serializable]
public class CustomisationSet {
    #region Inspector

    [SerializeField]
    [GoogleFieldName("Unity Asset")]
    private string m_assetID;

    [SerializeField]
    [GoogleFieldName("Description")]
    private string m_name;

    [SerializeField]
    [GoogleFieldName("Multiplier")]
    private int m_multiplier;

    [SerializeField]
    [GoogleFieldName("Price")]
    private int m_price;

    /// <summary>
    /// Copied into the item's m_saleValue field by each builder.
    /// </summary>
    [SerializeField]
    [GoogleFieldName("Sale price")]
    private int m_salePrice;

    [SerializeField]
    [GoogleFieldName("Purchasable")]
    private bool m_purchasable;

    [SerializeField]
    [GoogleFieldName("Visible")]
    private bool m_visible;

    /// <summary>
    /// Copied unchanged into every item built, so the mascot, paint job and hub items from one set
    /// share this set ID while keeping their own item GUIDs below.
    /// </summary>
    [SerializeField]
    [GoogleFieldName("Set GUID")]
    private string m_setGUID;

    [SerializeField]
    [GoogleFieldName("Mascot GUID")]
    private string m_mascotGUID;

    [SerializeField]
    [GoogleFieldName("PaintJob GUID")]
    private string m_paintJobGUID;

    [SerializeField]
    [GoogleFieldName("Hub GUID")]
    private string m_hubGUID;

    #endregion

    #region Properties

    public string AssetID {
        get { return m_assetID; }
    }

    public string Name {
        get { return m_name; }
    }

    public int Multiplier {
        get { return m_multiplier; }
    }

    public int Price {
        get { return m_price; }
    }

    public int SalePrice {
        get { return m_salePrice; }
    }

    public bool Purchasable {
        get { return m_purchasable; }
    }

    public bool Visible {
        get { return m_visible; }
    }

    public string SetGUID {
        get { return m_setGUID; }
    }

    public string MascotGUID {
        get { return m_mascotGUID; }
    }

    public string PaintJobGUID {
        get { return m_paintJobGUID; }
    }

    public string HubGUID {
        get { return m_hubGUID; }
    }
    #endregion

    /// <summary>
    /// Example: passing Category.Hubs returns GetHub(), whose item GUID is m_hubGUID. Any value
    /// other than the three handled categories throws ArgumentOutOfRangeException with the
    /// parameter name and the value.
    /// </summary>
    public CustomisationItem GetItem(CustomisationItem.Category category)
    {
        switch (category)
        {
            case CustomisationItem.Category.Mascots: return GetMascot();
            case CustomisationItem.Category.PaintJobs: return GetPaintJob();
            case CustomisationItem.Category.Hubs: return GetHub();
            default: throw new ArgumentOutOfRangeException("category", category, null);
        }
    }

    /// <summary>
    /// The three builders differ only in which GUID becomes m_itemGUID and which category is set.
    /// Changing a returned item's fields leaves this set and items from other calls unchanged.
    /// </summary>
    public CustomisationItem GetPaintJob()
    {
        CustomisationItem item = new CustomisationItem();
        item.m_name = m_name;
        item.m_setGUID = m_setGUID;
        item.m_itemGUID = m_paintJobGUID;
        item.m_assetID = m_assetID;
        item.m_multiplier = m_multiplier;
        item.m_price = m_price;
        item.m_saleValue = m_salePrice;
        item.m_purchaseable = m_purchasable;
        item.m_visible = m_visible;
        item.m_category = CustomisationItem.Category.PaintJobs;
        return item;
    }

    public CustomisationItem GetHub()
    {
        CustomisationItem item = new CustomisationItem();
        item.m_name = m_name;
        item.m_setGUID = m_setGUID;
        item.m_itemGUID = m_hubGUID;
        item.m_assetID = m_assetID;
        item.m_multiplier = m_multiplier;
        item.m_price = m_price;
        item.m_saleValue = m_salePrice;
        item.m_purchaseable = m_purchasable;
        item.m_visible = m_visible;
        item.m_category = CustomisationItem.Category.Hubs;
        return item;
    }

    public CustomisationItem GetMascot()
    {
        CustomisationItem item = new CustomisationItem();
        item.m_name = m_name;
        item.m_setGUID = m_setGUID;
        item.m_itemGUID = m_mascotGUID;
        item.m_assetID = m_assetID;
        item.m_multiplier = m_multiplier;
        item.m_price = m_price;
        item.m_saleValue = m_salePrice;
        item.m_purchaseable = m_purchasable;
        item.m_visible = m_visible;
        item.m_category = CustomisationItem.Category.Mascots;
        return item;
    }
}
