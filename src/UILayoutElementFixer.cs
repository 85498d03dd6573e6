/*
 * Overwrites this object's RectTransform sizeDelta with the serialized value once, at Start.
 */
using UnityEngine;

public class UILayoutElementFixer : MonoBehaviour
{
	[SerializeField]
	private Vector2 m_clampSizeDelta = Vector2.zero;

	private void Start()
	{
		GetComponent<RectTransform>().sizeDelta = m_clampSizeDelta;
	}
}
