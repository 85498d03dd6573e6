using System;
using UnityEngine;

/// <summary>
/// Tells the player how much currency is missing. Confirm runs the given action, and opens the store
/// when the data asks for it.
/// </summary>
public class UINotEnoughPopup : UIConfirmPopup<UINotEnoughPopup.Data>
{
	public class Data : UIConfirmPopup.Data
	{
		/// <summary>
		/// The missing amount is of premium currency (else of coins), which picks the icon shown.
		/// </summary>
		public bool m_isPremium;
		public int m_amount;
		public bool m_goToStore;

		public Data(LocalisationKeys title, LocalisationKeys body, bool isPremium, int amount, Action confirmAction = null, Action cancelAction = null) : base(title, body, confirmAction, cancelAction)
		{
			m_isPremium = isPremium;
			m_amount = amount;
		}
	}

	[SerializeField] private ZalnoviaText m_amountText;
	[SerializeField] private GameObject m_premiumIcon;
	[SerializeField] private GameObject m_coinIcon;

	protected override void OnDataReceived(Data popupData)
	{
		base.OnDataReceived(popupData);

		m_amountText.text = popupData.m_amount.ToString();
		m_premiumIcon.SetActive(popupData.m_isPremium);
		m_coinIcon.SetActive(!popupData.m_isPremium);
	}

	public override void Confirm(GameObject source = null)
	{
		base.Confirm(source);
		if (m_data.m_goToStore)
		{
			OpenPopup(PopupNames.Store);
		}
	}
}
