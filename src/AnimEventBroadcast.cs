using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimEventBroadcast : MonoBehaviour
{
    /// <summary>
    /// Call from within animation-clip to send EventRouter.Global.RouteEvent(eventCode)
    /// </summary>
    /// <param name="eventCode">Event code.</param>
    public void RouteEvent(string eventCode)
    {
        // Forwards the string unchanged, so it must match a code the router's listeners expect.
        EventRouter.Global.RouteEvent(eventCode);
    }
}
