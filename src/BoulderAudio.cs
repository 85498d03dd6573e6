/*
 * Drives a boulder's sounds from its 2D physics: a rolling loop that fades with horizontal speed,
 * a ground thud and a sideways-impact one-shot. OnCollisionEnter2D stamps ground-contact times
 * that FixedUpdate reads to decide whether the boulder is rolling.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class BoulderAudio : MonoBehaviour
{
	private void Start()
	{
		this.m_rigidBody = base.GetComponent<Rigidbody2D>();
		// The loop's inspector volume becomes its ceiling, and the loop starts silent so
		// FixedUpdate can fade it in.
		this.m_loopMaxVolume = this.m_rollingLoopAudio.volume;
		this.m_rollingLoopAudio.volume = 0f;
	}

	private void FixedUpdate()
	{
		// Rolling means more than 1 unit/s horizontally and an upward-facing collision entry
		// within the last 0.5 s; at 0.5 per second a ceiling of 1 takes 2 s to reach.
		if (Mathf.Abs(this.m_rigidBody.velocity.x) > k_rollingSpeedThresh && Time.time < this.m_lastGroundContact + k_groundContactThresh)
		{
			if (!this.m_rollingLoopAudio.isPlaying)
			{
				this.m_rollingLoopAudio.Play();
			}
			if (this.m_rollingLoopAudio.volume < this.m_loopMaxVolume)
			{
				this.m_rollingLoopAudio.volume = Mathf.Clamp(this.m_rollingLoopAudio.volume + this.m_loopFadeRate * Time.fixedDeltaTime, 0f, this.m_loopMaxVolume);
			}
		}
		else if (this.m_rollingLoopAudio.isPlaying)
		{
			if (this.m_rollingLoopAudio.volume > 0f)
			{
				this.m_rollingLoopAudio.volume = Mathf.Clamp(this.m_rollingLoopAudio.volume - this.m_loopFadeRate * Time.fixedDeltaTime, 0f, this.m_loopMaxVolume);
			}
			if (this.m_rollingLoopAudio.volume <= 0f)
			{
				// Paused rather than stopped, so the next roll resumes the clip where it left off.
				this.m_rollingLoopAudio.Pause();
			}
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		ContactPoint2D[] contacts = collision.contacts;
		for (int i = 0; i < contacts.Length; i++)
		{
			Vector2 normal = contacts[i].normal;
			if (normal.y > k_groundNormalThresh)
			{
				// A thud needs over 1 s since the previous ground contact and the 7 s cooldown to
				// have passed.
				if (Time.time - this.m_lastGroundContact > k_groundImpactThresh && Time.time > this.m_nextGroundImpact)
				{
					this.m_nextGroundImpact = Time.time + this.m_impactDeltaTime;
					this.m_groundImpactAudio.Play();
				}
				this.m_lastGroundContact = Time.time;
				break;
			}
		}
		// Checked for every collision, ground or not, with a separate 7 s cooldown.
		if (Mathf.Abs(collision.relativeVelocity.x) > k_impactThresh && Time.time > this.m_nextTruckImpact)
		{
			this.m_nextTruckImpact = Time.time + this.m_impactDeltaTime;
			this.m_truckImpactAudio.Play();
		}
	}

	private const float k_groundContactThresh = 0.5f;

	private const float k_groundNormalThresh = 0.75f;

	private const float k_groundImpactThresh = 1f;

	private const float k_rollingSpeedThresh = 1f;

	private const float k_impactThresh = 10f;

	[SerializeField]
	private AudioSource m_truckImpactAudio;

	[SerializeField]
	private AudioSource m_groundImpactAudio;

	[SerializeField]
	private AudioSource m_rollingLoopAudio;

	private Rigidbody2D m_rigidBody;

	private float m_nextTruckImpact;

	private float m_nextGroundImpact;

	private float m_loopMaxVolume;

	private float m_lastGroundContact;

	private float m_impactDeltaTime = 7f;

	private float m_loopFadeRate = 0.5f;
}
