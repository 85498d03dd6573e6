using UnityEngine.UI;

/// <summary>
/// A graphic that draws nothing but still takes raycasts, so the FTUE blocker can stop touches around
/// its hole.
/// </summary>
public class InvisibleHitZone : Graphic
{
}
