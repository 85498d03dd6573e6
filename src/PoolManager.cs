/*
 * Hands out and takes back pooled objects, using each PoolType's enum value as an index into the
 * child Pools found at start.
 */
using UnityEngine;

public class PoolManager : MonoBehaviour
{
    private Pool[] m_pools = null;

    void Start()
    {
        // Inactive Pools are included, and hierarchy order must match the enum, so CoinFX uses the
        // first Pool and FuelFX the second.
        m_pools = GetComponentsInChildren<Pool>(true);
    }

    public PoolItem GetItem(PoolItem.PoolType itemType)
    {
        int itemIndex = (int)itemType;

        if (itemIndex < 0 || itemIndex >= m_pools.Length)
        {
            Debug.LogError("No pool found for item type: " + itemType);
            return null;
        }

        Transform pool = m_pools[itemIndex].transform;

        // Child 0 is kept as the template: with one child left it is cloned instead of handed out,
        // and a handed-out item stays parented here until moved.
        if(pool.childCount > 1)
        {
            return pool.GetChild(pool.childCount - 1).GetComponent<PoolItem>();
        }
        else
        {
            GameObject g = Object.Instantiate(pool.GetChild(0).gameObject) as GameObject;
            Debug.LogWarning("The " + itemType.ToString() + " Pool is empty! Instantiating new prefab!");
            return g.GetComponent<PoolItem>();
        }
    }

    public T GetItem<T>(PoolItem.PoolType itemType) where T : PoolItem
    {
        return (T)GetItem(itemType);
    }

    public void ReturnItem(PoolItem item)
    {
        int itemIndex = (int)item.m_type;

        if (itemIndex < 0 || itemIndex >= m_pools.Length)
        {
            Debug.LogError("No pool found for item type: " + item.m_type);
            return;
        }

        Transform originalParent = item.transform.parent;
        Transform pool = m_pools[itemIndex].transform;

        // Items already under their pool are skipped, so Reset runs only when an item actually
        // comes back from elsewhere.
        if (originalParent != pool)
        {
            item.Reset();
            item.transform.SetParent(pool);
        }
    }
}
