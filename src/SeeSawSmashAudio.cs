/*
 * Runs a see-saw loop while the body rotates faster than 0.1 degrees per second, fading it in and
 * out. Each new start waits at least 12 s after the previous start, unless a full fade-out has
 * reset that wait.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(AudioSource))]
public class SeeSawSmashAudio : MonoBehaviour
{
	private void Start()
	{
		this.m_rigidBody = base.GetComponent<Rigidbody2D>();
		this.m_audioSource = base.GetComponent<AudioSource>();
		this.m_maxVolume = this.m_audioSource.volume;
		this.m_audioSource.volume = 0f;
	}

	private void FixedUpdate()
	{
		if (Mathf.Abs(this.m_rigidBody.angularVelocity) > this.m_sigmaV)
		{
			if (!this.m_audioSource.isPlaying && Time.time > this.m_nextTrigger)
			{
				this.m_nextTrigger = Time.time + this.m_triggerDelta;
				this.m_audioSource.volume = 0f;
				this.m_audioSource.Play();
			}
			if (this.m_audioSource.isPlaying && this.m_audioSource.volume < this.m_maxVolume)
			{
				// At 0.25 per second, a ceiling of 1 takes 4 s to reach.
				this.m_audioSource.volume = Mathf.Clamp(this.m_audioSource.volume + Time.deltaTime * this.m_fadeRate, 0f, this.m_maxVolume);
			}
		}
		else if (this.m_audioSource.isPlaying)
		{
			if (this.m_audioSource.volume > 0f)
			{
				this.m_audioSource.volume = Mathf.Clamp(this.m_audioSource.volume - Time.deltaTime * this.m_fadeRate, 0f, this.m_maxVolume);
			}
			if (this.m_audioSource.volume <= 0f)
			{
				// Resetting the start time lets the next motion start the loop straight away
				// instead of waiting out the 12 s.
				this.m_nextTrigger = 0f;
				this.m_audioSource.Stop();
			}
		}
	}

	private Rigidbody2D m_rigidBody;

	private AudioSource m_audioSource;

	private float m_nextTrigger;

	private float m_sigmaV = 0.1f;

	private float m_maxVolume = 1f;

	private float m_fadeRate = 0.25f;

	private float m_triggerDelta = 12f;
}
