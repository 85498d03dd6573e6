/*
 * Plays a see-saw's knock when its spin brakes sharply to nearly still, at most once a second and
 * never while the sound is already playing.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Rigidbody2D))]
public class SeeSawAudio : MonoBehaviour
{
	private void Start()
	{
		this.m_rigidBody = base.GetComponent<Rigidbody2D>();
		this.m_audioSource = base.GetComponent<AudioSource>();
	}

	private void FixedUpdate()
	{
		if (!this.m_audioSource.isPlaying && Time.time > this.m_nextImpact)
		{
			float angularVelocity = this.m_rigidBody.angularVelocity;
			// Angular velocity is in degrees per second. Going from 5 to 0.5 in a 0.02 s step
			// gives -225, which is large, opposite the spin and leaves it under 1, so the sound
			// plays.
			float angularAcceleration = (angularVelocity - this.m_lastV) / Time.fixedDeltaTime;
			this.m_lastV = angularVelocity;
			if (Mathf.Abs(angularAcceleration) > k_impactThresh && Mathf.Abs(angularVelocity) < k_rollingSpeedThresh && Mathf.Sign(angularAcceleration) != Mathf.Sign(angularVelocity))
			{
				this.m_audioSource.Play();
				this.m_nextImpact = Time.time + k_impactDeltaTime;
			}
		}
	}

	private Rigidbody2D m_rigidBody;

	private AudioSource m_audioSource;

	private float m_lastV;

	private float m_nextImpact;

	private const float k_rollingSpeedThresh = 1f;

	private const float k_impactThresh = 10f;

	private const float k_impactDeltaTime = 1f;
}
