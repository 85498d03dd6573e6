/*
 * Tags a pooled object with its PoolType and hands it back to PoolManager, either at once through
 * Return or automatically once the delay set by ReturnAfter has passed.
 */
using UnityEngine;

public class PoolItem : MonoBehaviour
{
    public enum PoolType
    {
        /// <summary>
        /// None is -1, which PoolManager rejects as having no pool.
        /// </summary>
        None = -1,
        CoinFX,
        FuelFX,
        StuntFX
    }

    public PoolType m_type = PoolType.None;

    private float m_returnTime = 0.0f;
    private bool m_autoReturn = false;

    void Update()
    {
        if (m_autoReturn && Time.time > m_returnTime)
        {
            Return();
        }
    }

    public void Return()
    {
        PoolManager poolManager = Game.PoolManager;

        poolManager.ReturnItem(this);
    }

    public void ReturnAfter(float duration)
    {
        m_autoReturn = true;
        m_returnTime = Time.time + duration;
    }

    public void Reset()
    {
        m_autoReturn = false;
    }
}
