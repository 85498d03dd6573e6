/// <summary>
/// The data a popup is opened with: its title and body, each a localisation key or a plain string.
/// A None key with a null string leaves the popup's own label as it is.
/// </summary>
public class ZalnoviaPopupData
{
	public LocalisationKeys m_titleKey = LocalisationKeys.None;
	public string m_title;
	public LocalisationKeys m_bodyKey = LocalisationKeys.None;
	public string m_body;

	public ZalnoviaPopupData(LocalisationKeys title, LocalisationKeys body)
	{
		m_titleKey = title;
		m_bodyKey = body;
	}

	public ZalnoviaPopupData(LocalisationKeys title, string body)
	{
		m_titleKey = title;
		m_body = body;
	}

	public ZalnoviaPopupData(string title, LocalisationKeys body)
	{
		m_title = title;
		m_bodyKey = body;
	}

	public ZalnoviaPopupData(string title, string body)
	{
		m_title = title;
		m_body = body;
	}
}
