using UnityEngine;

/// <summary>
/// A popup opened with its data: the title and body labels show the data's texts, and confirm or
/// cancel close it.
/// </summary>
public class ZalnoviaPopupBase<T> : ZalnoviaScreenBase<T> where T : ZalnoviaPopupData
{
	[SerializeField] protected ZalnoviaText m_titleText;
	[SerializeField] protected ZalnoviaText m_bodyText;

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);

		T data = payload as T;
		if (data != null)
		{
			OnDataReceived(data);
		}
	}

	protected virtual void OnDataReceived(T popupData)
	{
		ShowText(m_titleText, popupData.m_titleKey, popupData.m_title);
		ShowText(m_bodyText, popupData.m_bodyKey, popupData.m_body);
	}

	public override void Confirm(GameObject source = null)
	{
		Close();
	}

	public override void Cancel(GameObject source = null)
	{
		Close();
	}

	private static void ShowText(ZalnoviaText label, LocalisationKeys key, string text)
	{
		if (label == null)
		{
			return;
		}
		if (key != LocalisationKeys.None)
		{
			label.LocalisationKey = key;
		}
		else if (text != null)
		{
			label.LocalisationKey = LocalisationKeys.None;
			label.text = text;
		}
	}
}
