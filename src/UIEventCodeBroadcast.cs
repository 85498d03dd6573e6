/*
 * Routes its serialized event code through the global event router, with no GameObject attached,
 * whenever Broadcast is called.
 */
using UnityEngine;

public class UIEventCodeBroadcast : MonoBehaviour
{
	[SerializeField]
	private UIEventCode m_eventCode;

	public void Broadcast()
	{
		EventRouter.Global.RouteEvent(m_eventCode);
	}
}
