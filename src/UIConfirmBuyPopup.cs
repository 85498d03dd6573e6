using System;
using UnityEngine;

/// <summary>
/// A confirm popup for spending an amount of a currency; it shows the amount, and confirm runs the
/// given action.
/// </summary>
public class UIConfirmBuyPopup : UIConfirmPopup<UIConfirmBuyPopup.Data>
{
	public class Data : UIConfirmPopup.Data
	{
		public Currency.Amount m_cost;

		public Data(Currency.Amount cost, LocalisationKeys title, string body, Action confirmAction = null, Action cancelAction = null) : base(title, body, confirmAction, cancelAction)
		{
			m_cost = cost;
		}
	}

	[SerializeField] private ZalnoviaText m_costText;

	protected override void OnDataReceived(Data popupData)
	{
		base.OnDataReceived(popupData);

		m_costText.text = popupData.m_cost.Quantity.ToString();
	}
}
