/*
 * Releases two physics bodies once the player or opponent nears this object along x, and resets
 * them each time it is enabled. Awake stores the local pose of each child Rigidbody2D; OnEnable,
 * which runs after Awake, restores those poses, sets both bodies kinematic at rotation 85 degrees
 * and clears the flags. FixedUpdate then makes each body dynamic once, when its tracked position
 * passes the trigger point.
 */
using UnityEngine;

public class WreckingBallSection : MonoBehaviour
{
    public Rigidbody2D m_wreckingBallPlayer;
    public Rigidbody2D m_wreckingBallOpponent;

    private Transform m_transform;
    private Rigidbody2D[] m_rigidbodies;
    private Vector3[] m_positions;
    private Quaternion[] m_rotations;
    private float m_playerPos = 0;
    private float m_opponentPos = 0;
    private bool m_triggeredPlayer = false;
    private bool m_triggeredOpponent = false;
    /// <summary>
    /// Added to this object's x to form the trigger point: at x 100 the default -20 releases once a
    /// position exceeds 80. A value set through the property survives re-enables.
    /// </summary>
    private float m_triggerDistance = -20;
    private bool m_firstFrame = true;

    public float TriggerDistance
    {
        set { m_triggerDistance = value; }
    }

    private void Awake()
    {
        m_transform = this.transform;

        m_rigidbodies = this.GetComponentsInChildren<Rigidbody2D>();

        if (m_rigidbodies != null)
        {
            m_positions = new Vector3[m_rigidbodies.Length];
            m_rotations = new Quaternion[m_rigidbodies.Length];

            for (int i = 0; i < m_rigidbodies.Length; i++)
            {
                m_positions[i] = m_rigidbodies[i].transform.localPosition;
                m_rotations[i] = m_rigidbodies[i].transform.localRotation;
            }
        }
    }

    private void OnEnable()
    {
        if (m_rigidbodies != null)
        {
            for (int i = 0; i < m_rigidbodies.Length; i++)
            {
                m_rigidbodies[i].transform.localPosition = m_positions[i];
                m_rigidbodies[i].transform.localRotation = m_rotations[i];
            }
        }

        m_wreckingBallPlayer.rotation = m_wreckingBallOpponent.rotation = 85;

        m_wreckingBallPlayer.isKinematic = m_wreckingBallOpponent.isKinematic = true;

        m_triggeredPlayer = m_triggeredOpponent = false;

        m_playerPos = m_opponentPos = 0;

        m_firstFrame = true;
    }

    private void FixedUpdate()
    {
        // The first physics step after each enable does no check.
        if (m_firstFrame)
        {
            m_firstFrame = false;
            return;
        }

        // Without the Game singleton the positions keep their last values, which are 0 after an
        // enable.
        if (ZalnoviaSingleton<Game>.Exists)
        {
            m_playerPos = Game.Level.m_playerPosition;
            m_opponentPos = Game.Level.OpponentPosition;
        }

        if (!m_triggeredPlayer)
            if (m_playerPos > m_transform.position.x + m_triggerDistance)
            {
                m_wreckingBallPlayer.isKinematic = false;
                m_triggeredPlayer = true;
            }

        if (!m_triggeredOpponent)
            if (m_opponentPos > m_transform.position.x + m_triggerDistance)
            {
                m_wreckingBallOpponent.isKinematic = false;
                m_triggeredOpponent = true;
            }
    }
}
