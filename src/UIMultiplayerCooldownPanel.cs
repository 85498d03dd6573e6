using UnityEngine;

/// <summary>
/// Stands in the garage's details panel while the previewed truck is resting between tournament races: it shows the
/// time left, and its buttons call the garage to end the rest with stamina or Premium.
/// </summary>
public class UIMultiplayerCooldownPanel : MonoBehaviour
{
	[SerializeField] private ZalnoviaText m_timerText;

	public void SetTimer(string timeLeft)
	{
		if (m_timerText)
		{
			m_timerText.text = timeLeft;
		}
	}
}
