using UnityEngine.UI;

/// <summary>
/// The maker's raw image widget: shows a texture such as a render texture or a profile picture.
/// </summary>
public class ZalnoviaRawImage : RawImage
{
}
