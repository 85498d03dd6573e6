using System;
using UnityEngine;

/// <summary>
/// A confirm popup that also shows the price of what the player is about to buy; confirm runs the
/// buy action, cancel the cancel action.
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
}
