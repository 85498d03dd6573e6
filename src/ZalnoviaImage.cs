using UnityEngine.UI;

/// <summary>
/// The maker's image widget: a UI image that the screens and the FTUE blocker colour and fill.
/// </summary>
public class ZalnoviaImage : Image
{
}
