using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Rigidbody2D))]
public class WreckingballAudio : MonoBehaviour
{
    [SerializeField] private AudioSource m_truckImpactAudio;

    private Rigidbody2D m_rigidBody;
    private AudioSource m_audioSource;
    private float m_lastVSign;
    private float m_maxVolume = 1f;
    private float m_pitch = 1f;

    private float m_nextSmashAudio;

    private const float k_impactThresh = 75f;
    private const float k_audioTrigger = 80f;
    private const float k_doppler = 0.0015f;
    private const float k_dopplerMax = 0.35f;
    private const float k_fadeRate = 0.5f;
    private const float k_smashDeltaTime = 4f;
    private const float k_volumeMultiplier = 3f;

    private void Start()
    {
        m_rigidBody = GetComponent<Rigidbody2D>();
        m_audioSource = GetComponent<AudioSource>();

        // volume gets boosted a bit to make spinning sound more audible
        m_maxVolume = m_audioSource.volume * k_volumeMultiplier;
        // Read the volume before zeroing it, or the maximum would become 0 and the sound would
        // never fade in.
        m_pitch = m_audioSource.pitch;
        m_audioSource.volume = 0f;
    }

    private void FixedUpdate()
    {
        // if wrecka is spinning audibly fast, play the spin audio
        if (Mathf.Abs(m_rigidBody.angularVelocity) > k_audioTrigger)
        {
            float currSign = Mathf.Sign(m_rigidBody.angularVelocity);

            // only fade in the sound when the rotation reverses
            if (!m_audioSource.isPlaying && currSign != m_lastVSign)
            {
                // m_lastVSign starts at 0, so the first fast spin always starts the sound; after
                // that it restarts only when spinning the opposite way from the last start.
                m_lastVSign = currSign;
                m_audioSource.volume = 0f;
                m_audioSource.Play();
            }

            // doppler spin effect, shifting playback pitch with spin speed
            m_audioSource.pitch = Mathf.Clamp(m_pitch - m_rigidBody.angularVelocity * k_doppler,
                                              m_pitch - (m_pitch * k_dopplerMax),
                                              m_pitch + (m_pitch * k_dopplerMax));

            // fade in the spin audio - we need to test angularVel threshold, or else sound played needlessly
            if (m_audioSource.volume < m_maxVolume)
            {
                // Inside FixedUpdate, Time.deltaTime is the fixed step, so the fade runs at 0.5
                // volume per second; going from 0 to 1 takes 2 seconds.
                m_audioSource.volume = Mathf.Clamp(m_audioSource.volume + (Time.deltaTime * k_fadeRate), 0f, m_maxVolume);
            }
        }
        // else fade out and stop the spin audio once it stops spinning
        else if (m_audioSource.isPlaying)
        {
            if (m_audioSource.volume > 0f)
            {
                // nothing fancy - just gradually fades down current volume
                m_audioSource.volume = Mathf.Clamp(m_audioSource.volume - (Time.deltaTime * k_fadeRate), 0f, m_maxVolume);
            }

            // Stop only once the fade reaches 0, so the sound is not cut off while still audible.
            if (m_audioSource.volume <= 0f)
            {
                m_audioSource.Stop();
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (Time.time > m_nextSmashAudio)
        {
            // sometimes end up with insane rotation/change in velocity spikes when bouncing (large horizontal speeds, like 3k)
            if (Mathf.Abs(collision.relativeVelocity.sqrMagnitude) > k_impactThresh)
            {
                // The strict greater-than means impacts play at most once every 4 seconds.
                m_nextSmashAudio = Time.time + k_smashDeltaTime;
                m_truckImpactAudio.Play();
            }
        }
    }
}
