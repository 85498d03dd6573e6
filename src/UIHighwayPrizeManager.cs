using UnityEngine;

/// <summary>
/// The prizes banked so far on the Highway to Wealth, one slot a kind (0 premium, 1 prestige, 2 workshop, 3 stamina,
/// 4 customisation items), and the step between the server's answers and the cards: once the run has started
/// (HighwayEventCode.Start) or the next mile is ready (QueryReady_Continue, which HighwayManager routes once the cards
/// have left), the prizes are brought up to date and the next hand of cards is dealt (ShowCards). An abandoned run
/// (QueryReady_Abandon) empties the prizes and leaves the highway (FailExit).
/// </summary>
public class UIHighwayPrizeManager : MonoBehaviour
{
	[SerializeField] private UIHighwayRewardIcon[] m_prizes = new UIHighwayRewardIcon[5];

	void Awake()
	{
		EventRouter.Global.Subscribe(DealNextCards, HighwayEventCode.Start).AddTo(this);
		EventRouter.Global.Subscribe(DealNextCards, HighwayEventCode.QueryReady_Continue).AddTo(this);
		EventRouter.Global.Subscribe(OnAbandoned, HighwayEventCode.QueryReady_Abandon).AddTo(this);
	}

	/// <summary>
	/// Hides every prize slot.
	/// </summary>
	public void Reset()
	{
		foreach (UIHighwayRewardIcon prize in m_prizes)
		{
			prize.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the amount of each kind of prize banked so far; a kind with none stays hidden.
	/// </summary>
	public void UpdatePrizeUIs()
	{
		HighwayManager highway = Game.HighwayManager;
		HighwayManager.HighwayPrize banked = highway.CurrentState.cumulativePreviousPrizes;

		SetPrize(0, banked, "premium", highway.premiumSprite);
		SetPrize(1, banked, "prestige", highway.prestigeSprite);
		SetPrize(2, banked, "workshop", highway.workshopSprite);
		SetPrize(3, banked, "stamina", highway.staminaSprite);

		int items = banked.customisationItems.Count;
		m_prizes[4].gameObject.SetActive(items > 0);
		if (items > 0)
		{
			m_prizes[4].m_icon.sprite = highway.customisationSprite;
			m_prizes[4].m_amount.text = items.ToString();
		}
	}

	private void SetPrize(int slot, HighwayManager.HighwayPrize banked, string kind, Sprite icon)
	{
		int amount;
		bool show = banked.m_prizeAmounts.TryGetValue(kind, out amount) && amount > 0;
		m_prizes[slot].gameObject.SetActive(show);
		if (show)
		{
			m_prizes[slot].m_icon.sprite = icon;
			m_prizes[slot].m_amount.text = amount.ToString();
		}
	}

	private void DealNextCards()
	{
		UpdatePrizeUIs();
		EventRouter.Global.RouteEvent(HighwayEventCode.ShowCards);
	}

	private void OnAbandoned()
	{
		Reset();
		EventRouter.Global.RouteEvent(HighwayEventCode.FailExit);
	}
}
