/*
 * Forwards animation-triggered audio event codes to the global event router.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimAudioEventRouter : MonoBehaviour
{
	public void RouteAudioEvent(AudioEventCode eventCode)
	{
		EventRouter.Global.RouteEvent(eventCode, null);
	}
}
