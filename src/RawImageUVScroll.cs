/*
 * Scrolls a RawImage's texture by shifting its uvRect offset every frame at m_speed UV units per
 * second, keeping the rect's size.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class RawImageUVScroll : MonoBehaviour
{
	private RawImage m_image;

	public Vector2 m_speed = Vector2.zero;

	private void Start()
	{
		m_image = GetComponent<RawImage>();
	}

	private void Update()
	{
		// Unscaled delta time keeps the scroll moving even when Time.timeScale is zero.
		m_image.uvRect = new Rect(m_image.uvRect.x + m_speed.x * Time.unscaledDeltaTime, m_image.uvRect.y + m_speed.y * Time.unscaledDeltaTime, m_image.uvRect.width, m_image.uvRect.height);
	}
}
