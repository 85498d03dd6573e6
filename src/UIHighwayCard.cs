using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card of the Highway to Wealth hand. It is dealt face down (AddCardToHand), tapped when interactable, and
/// turned over to show the prize that the player picked (FlipPrize) or one they missed (FlipNotPrize): the prize's icon
/// and amount on the card's face, the fail face for the roadblock.
/// </summary>
public class UIHighwayCard : MonoBehaviour
{
	[SerializeField] private Button m_button;
	[SerializeField] private Animator m_animator;
	[SerializeField] private Image m_background;
	[SerializeField] private Image m_icon;
	[SerializeField] private ZalnoviaText m_amount;

	/// <summary>
	/// Deals the card face down, ready for the next hand.
	/// </summary>
	public void AddCardToHand()
	{
		m_animator.ResetTrigger("Flip");
		m_animator.ResetTrigger("FlipNotPrize");
		m_animator.SetTrigger("Reset");
		m_background.sprite = Game.HighwayManager.defaultCardBG;
		m_icon.enabled = false;
		m_amount.text = string.Empty;
		MakeInteractable(false);
	}

	/// <summary>
	/// Takes the card out of the hand (the picked card, once it has moved away).
	/// </summary>
	public void RemoveCardFromHand()
	{
		MakeInteractable(false);
		gameObject.SetActive(false);
	}

	public void MakeInteractable(bool interactable)
	{
		m_button.interactable = interactable;
	}

	/// <summary>
	/// Turns the card over on the prize the player picked; on a lost step the pick is the roadblock, and the prize it
	/// would have been is among the cards not picked.
	/// </summary>
	public void FlipPrize(HighwayManager.HighwayPrize prize)
	{
		ShowFace(prize, Game.HighwayManager.CurrentState.currentStepIsRoadblock);
		m_animator.SetTrigger("Flip");
	}

	/// <summary>
	/// Turns the card over on a prize the player did not pick.
	/// </summary>
	public void FlipNotPrize(HighwayManager.HighwayPrize prize)
	{
		ShowFace(prize, false);
		m_animator.SetTrigger("FlipNotPrize");
	}

	private void ShowFace(HighwayManager.HighwayPrize prize, bool roadblock)
	{
		HighwayManager highway = Game.HighwayManager;
		MakeInteractable(false);
		m_icon.enabled = true;

		if (roadblock || prize.isRoadblock)
		{
			m_background.sprite = highway.failCardBG;
			m_icon.sprite = highway.roadblockSprite;
			m_amount.text = string.Empty;
			return;
		}

		m_background.sprite = highway.defaultCardBG;
		string kind = prize.PrizeType;
		switch (kind)
		{
			case "customisation":
				m_icon.sprite = highway.customisationSprite;
				m_amount.text = prize.customisationItems.Count.ToString();
				return;
			case "premium":
				m_icon.sprite = highway.premiumSprite;
				break;
			case "prestige":
				m_icon.sprite = highway.prestigeSprite;
				break;
			case "stamina":
				m_icon.sprite = highway.staminaSprite;
				break;
			case "workshop":
				m_icon.sprite = highway.workshopSprite;
				break;
		}
		m_amount.text = kind.Length > 0 ? prize.m_prizeAmounts[kind].ToString() : string.Empty;
	}
}
