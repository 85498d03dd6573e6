using UnityEngine;

/// <summary>
/// One prize slot of the Highway to Wealth: the prize's icon and its amount.
/// </summary>
public class UIHighwayRewardIcon : MonoBehaviour
{
	public ZalnoviaImage m_icon;
	public ZalnoviaText m_amount;
}
