/*
 * Plays a sound each time a hinged flap swings back near its rest angle, and restores each flap's
 * pose on enable. Awake stores each hinge's transform, its start pose and its first child
 * AudioSource in parallel arrays. FixedUpdate runs a latch for each flap that fires within 2
 * degrees of zero and rearms past 6 degrees.
 */
using UnityEngine;

public class FlipFlapSection : MonoBehaviour {
    /// <summary>
    /// In degrees, checked against eulerAngles.z, which lies from 0 to 360.
    /// </summary>
    private const float m_audioAngleThreshold = 2.0f;
    private const float m_audioResetThreshold = 6.0f;

    private Transform[] m_flipFlaps;

    private Vector3[] m_positions;
    private Quaternion[] m_rotations;

    private AudioSource[] m_audioSources;
    private bool[] m_canPlayAudio;

    private void Awake() {
        HingeJoint2D[] hingeJoints = GetComponentsInChildren<HingeJoint2D>();
        if ( hingeJoints != null ) {
            m_flipFlaps = new Transform[hingeJoints.Length];

            m_positions = new Vector3[hingeJoints.Length];
            m_rotations = new Quaternion[hingeJoints.Length];

            m_audioSources = new AudioSource[hingeJoints.Length];
            m_canPlayAudio = new bool[hingeJoints.Length];

            for ( int i = 0; i < hingeJoints.Length; ++i ) {
                m_flipFlaps[i] = hingeJoints[i].transform;

                m_positions[i] = m_flipFlaps[i].localPosition;
                m_rotations[i] = m_flipFlaps[i].localRotation;

                m_audioSources[i] = m_flipFlaps[i].GetComponentInChildren<AudioSource>();
                m_canPlayAudio[i] = true;
            }
        }
    }

    private void FixedUpdate() {
        for ( int i = 0; i < m_flipFlaps.Length; ++i ) {
            if ( m_canPlayAudio[i] ) {
                if ( m_audioSources[i] != null && !m_audioSources[i].isPlaying ) {
                    // Catches both sides of zero: with a threshold of 2, angles below 2 or above
                    // 358 count.
                    if ( m_flipFlaps[i].localRotation.eulerAngles.z < m_audioAngleThreshold ||
                        m_flipFlaps[i].localRotation.eulerAngles.z > ( 360.0f - m_audioAngleThreshold ) ) {
                        m_canPlayAudio[i] = false;
                        m_audioSources[i].Play();
                    }
                }
            } else {
                // Rearms only between 6 and 180 degrees, so a swing to 350 leaves the latch off.
                if ( m_flipFlaps[i].localRotation.eulerAngles.z > m_audioResetThreshold ) {
                    if ( m_flipFlaps[i].localRotation.eulerAngles.z < 180.0f ) {
                        m_canPlayAudio[i] = true;
                    }
                }
            }
        }
    }

    private void OnEnable() {
        // Puts back the recorded local poses and rearms every latch.
        if ( m_flipFlaps != null ) {
            for ( int i = 0; i < m_flipFlaps.Length; ++i ) {
                m_flipFlaps[i].localPosition = m_positions[i];
                m_flipFlaps[i].localRotation = m_rotations[i];

                m_canPlayAudio[i] = true;
            }
        }
    }
}
