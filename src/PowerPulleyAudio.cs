/*
 * Sounds a pulley from its vertical motion: a loop that fades in while it moves and fades out when
 * it stops, and an impact sound on a sudden vertical stop.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(AudioSource))]
public class PowerPulleyAudio : MonoBehaviour
{
	private void Start()
	{
		this.m_rigidBody = base.GetComponent<Rigidbody2D>();
		this.m_audioSource = base.GetComponent<AudioSource>();
		// The inspector volume becomes the fade ceiling, and the source starts at zero.
		this.m_maxVolume = this.m_audioSource.volume;
		this.m_audioSource.volume = 0f;
	}

	private void FixedUpdate()
	{
		Vector2 velocity = this.m_rigidBody.velocity;
		if (Mathf.Abs(velocity.y) > this.m_sigmaV)
		{
			if (!this.m_audioSource.isPlaying)
			{
				this.m_audioSource.volume = 0f;
				this.m_audioSource.Play();
			}
			if (this.m_audioSource.volume < this.m_maxVolume)
			{
				// Inside FixedUpdate Unity reports the fixed step here, so at 0.25 per second a
				// ceiling of 1 takes 4 s to reach.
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
				this.m_audioSource.Stop();
			}
		}
		// Vertical speed is sampled only while no impact is sounding and the 1 s cooldown has
		// passed.
		if (!this.m_impactAudio.isPlaying && Time.time > this.m_nextImpact)
		{
			float y = this.m_rigidBody.velocity.y;
			float acceleration = (y - this.m_lastV) / Time.fixedDeltaTime;
			this.m_lastV = y;
			// Needs a speed change above 10 units/s² that leaves speed under 1, against the
			// motion. Going from -0.5 to -0.1 in a 0.02 s step gives +20, which qualifies.
			if (Mathf.Abs(acceleration) > k_impactThresh && Mathf.Abs(y) < k_rollingSpeedThresh && Mathf.Sign(acceleration) != Mathf.Sign(y))
			{
				this.m_impactAudio.Play();
				this.m_nextImpact = Time.time + k_impactDeltaTime;
			}
		}
	}

	[SerializeField]
	private AudioSource m_impactAudio;

	private Rigidbody2D m_rigidBody;

	private AudioSource m_audioSource;

	private float m_lastV;

	private float m_nextImpact;

	private float m_sigmaV = 0.01f;

	private float m_maxVolume = 1f;

	private float m_fadeRate = 0.25f;

	private const float k_rollingSpeedThresh = 1f;

	private const float k_impactThresh = 10f;

	private const float k_impactDeltaTime = 1f;
}
