using System;
using UnityEngine;

/// <summary>
/// A confirm popup that also shows the Premium price of what the player is about to buy; confirm runs
/// the buy action, or opens the not-enough popup with the missing Premium when the balance falls short;
/// cancel runs the cancel action.
/// </summary>
public class UIConfirmPurchasePopup : UIConfirmPopup<UIConfirmPurchasePopup.Data>
{
	public class Data : UIConfirmPopup.Data
	{
		public int m_price;

		public Data(string title, string body, int price, Action buyAction = null, Action cancelAction = null) : base(title, body, buyAction, cancelAction)
		{
			m_price = price;
		}
	}

	[SerializeField] private ZalnoviaText m_priceText;

	protected override void OnDataReceived(Data popupData)
	{
		base.OnDataReceived(popupData);

		m_priceText.text = popupData.m_price.ToString();
	}

	public override void Confirm(GameObject source = null)
	{
		int premium = Game.Currency.GetBalance("Premium");
		if (m_data == null || premium >= m_data.m_price)
		{
			base.Confirm(source);
			return;
		}

		Close();
		UINotEnoughPopup.Data data = new UINotEnoughPopup.Data(LocalisationKeys.POPUP_YOU_NEED, LocalisationKeys.None, true, m_data.m_price - premium);
		data.SetConfirmationText(LocalisationKeys.BUTTON_GOTO_STORE);
		data.m_goToStore = true;
		ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughPopup, data);
	}
}
