using UnityEngine;

/// <summary>
/// One mile marker of the Highway to Wealth road: the step's number, and its jackpot sign on every fifth step (the
/// super jackpot on every thirtieth).
/// </summary>
public class UIMileCounter : MonoBehaviour
{
	[SerializeField] private ZalnoviaText m_number;
	[SerializeField] private GameObject m_jackpot;
	[SerializeField] private GameObject m_superJackpot;

	public void SetUI(int step)
	{
		m_number.text = step.ToString();
		bool isSuperJackpot = step > 0 && step % 30 == 0;
		m_jackpot.SetActive(step > 0 && step % 5 == 0 && !isSuperJackpot);
		m_superJackpot.SetActive(isSuperJackpot);
	}
}
