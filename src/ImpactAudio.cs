/*
 * Plays a clip on collision, louder the harder the hit. A hit of speed 8 with threshold 3 and
 * scale 0.1 plays at volume 0.5.
 */
using UnityEngine;

public class ImpactAudio : MonoBehaviour
{
	private void Awake()
	{
		this.m_audioSource = base.GetComponent<AudioSource>();
	}

	private void OnCollisionEnter2D(Collision2D coll)
	{
		float volume = this.m_volumeScale * (coll.relativeVelocity.magnitude - this.m_threshold);
		// Hits at or below the threshold speed give zero or negative volume and stay silent.
		if (volume > 0f)
		{
			this.m_audioSource.PlayOneShot(this.m_clip, volume);
		}
	}

	[SerializeField]
	private float m_threshold;

	[SerializeField]
	private AudioClip m_clip;

	private AudioSource m_audioSource;

	[SerializeField]
	private float m_volumeScale = 1f;
}
