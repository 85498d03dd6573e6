using UnityEngine;

[CreateAssetMenu (fileName = "OfferBundle", menuName = "Store/OfferBundle", order = 1)]
public class OfferBundle : ScriptableObject
{
    [System.Serializable]
    public class BundleItem
    {
        public ItemType m_type; // which type of item is included (cars, bikes, gold, etc)
        public string m_name; // optional custom item name
        
         /// <summary>
         /// When m_quantity is above one, m_name is ignored.
         /// </summary>
         public int m_quantity; // if yo want to give more than one item (if more than one is used, none of cusotm names are used, in this case)
                
    }
    
    public enum ItemType
    {
        Vehicle,
        Customisation,
        Currency
    }
    
    public string m_name; // Bundles have names
    public BundleItem[] m_items; // Bundles have items
    public string m_bonus; // Bundles have bonus text

    /// <summary>
    /// Returned to the server after a purchase, so it must match the server's offer.
    /// </summary>
    public GUID m_offerId; // GUID from the server which should be sent back after purchase
    /// <summary>
    /// Must match a product tier configured on the server.
    /// </summary>
    public string m_productId; // ProductID must match the tiers configured in the scriptable obj ZalnoviaStore obj on the server
}
