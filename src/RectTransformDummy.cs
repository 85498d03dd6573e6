using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A stand-in rect that an animator drives: while SyncColor is set, the animated colour is copied to
/// the target graphics each frame. ZalnoviaAnimatedUI turns the sync off while its animator sleeps.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class RectTransformDummy : MonoBehaviour
{
	[SerializeField] private Color m_color = Color.white;
	[SerializeField] private Graphic[] m_targets = new Graphic[0];

	public bool SyncColor { get; set; } = true;

	private void LateUpdate()
	{
		if (!SyncColor)
		{
			return;
		}
		foreach (Graphic target in m_targets)
		{
			if (target != null)
			{
				target.color = m_color;
			}
		}
	}
}
