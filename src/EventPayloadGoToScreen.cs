/// <summary>
/// The parameter of ZalnoviaUIEventCode.GoToScreen when the screen is opened with data: the screen, the data that it
/// receives, and whether the screens opened before it are forgotten, so that back does not return to them.
/// </summary>
public class EventPayloadGoToScreen
{
	public readonly ScreenNames m_screen;
	public readonly object m_data;
	public readonly bool m_clearHistory;

	public EventPayloadGoToScreen(ScreenNames screen, object data, bool clearHistory)
	{
		m_screen = screen;
		m_data = data;
		m_clearHistory = clearHistory;
	}
}
