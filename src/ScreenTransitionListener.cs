using UnityEngine;

/// <summary>
/// A part of a screen that follows the screen it sits under: m_parentScreen tells it whether the
/// screen is open and lets it close the screen.
/// </summary>
public class ScreenTransitionListener : MonoBehaviour
{
	protected ZalnoviaScreenBase m_parentScreen;

	protected virtual void Awake()
	{
		m_parentScreen = GetComponentInParent<ZalnoviaScreenBase>();
	}
}
