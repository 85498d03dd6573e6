/*
 * Drives two matching see-saw rigs, one for the player and one for the opponent, each with a
 * hinged flap, a press button and a torque-driven arm. Awake records the local pose of every child
 * Rigidbody2D so that OnEnable can put the rig back and hold both flaps shut. FixedUpdate then
 * opens a flap once it has sunk, and spins an arm while its button is held or was recently
 * released.
 */
using UnityEngine;

public class SeeSawSmashSection : MonoBehaviour {
  public HingeJoint2D m_flapPlayer;
  public Transform m_buttonPlayer;
  public Rigidbody2D m_armPlayer;
  public HingeJoint2D m_flapOpponent;
  public Transform m_buttonOpponent;
  public Rigidbody2D m_armOpponent;

  /// <summary>
  /// These are parallel arrays: index i of the pose arrays holds the local position and rotation of
  /// rigidbody i as recorded in Awake.
  /// </summary>
  private Rigidbody2D[] m_rigidbodies;
  private Vector3[] m_positions;
  private Quaternion[] m_rotations;

  /// <summary>
  /// This torque is applied on each physics step while an arm's timer is positive, multiplied by
  /// that side's scale, so a scale of 0.5 gives 750.
  /// </summary>
  private const float m_rotateForce = 1500f;
  private const float m_rotateDelay = 2f;
  private float m_rotateForceScalePlayer = 1f;
  private float m_rotateForceScaleOpponent = 1f;
  /// <summary>
  /// Seconds of torque left for each arm; the timers start at -1, so no torque is applied until a
  /// button is first pressed.
  /// </summary>
  private float m_armPlayerTimer = -1f;
  private float m_armOpponentTimer = -1f;

  // Use this for initialization
  void Awake() {
    m_rigidbodies = GetComponentsInChildren<Rigidbody2D>();
    if (m_rigidbodies != null) {
      m_positions = new Vector3[m_rigidbodies.Length];
      m_rotations = new Quaternion[m_rigidbodies.Length];

      for (int i = 0; i < m_rigidbodies.Length; ++i) {
        m_positions[i] = m_rigidbodies[i].transform.localPosition;
        m_rotations[i] = m_rigidbodies[i].transform.localRotation;
      }
    }
  }

  void OnEnable() {
    if (m_rigidbodies != null) {
      for (int i = 0; i < m_rigidbodies.Length; ++i) {
        m_rigidbodies[i].transform.localPosition = m_positions[i];
        m_rigidbodies[i].transform.localRotation = m_rotations[i];
      }
    }

    m_armPlayerTimer = -1f;
    m_armOpponentTimer = -1f;

    // Setting the hinge's upper limit to 0 holds the flap at 0 degrees until FixedUpdate widens
    // the limit.
    if (m_flapPlayer != null) {
      JointAngleLimits2D fpLimits = m_flapPlayer.limits;
      fpLimits.max = 0f;
      m_flapPlayer.limits = fpLimits;
    }

    if (m_flapOpponent != null) {
      JointAngleLimits2D foLimits = m_flapOpponent.limits;
      foLimits.max = 0f;
      m_flapOpponent.limits = foLimits;
    }
  }
	
  void FixedUpdate() {
    // Once a flap drops below local y -24, its upper limit widens to 98 degrees, and only the next
    // OnEnable sets it back to 0.
    if (m_flapPlayer != null && m_flapPlayer.transform.localPosition.y < -24f) {
      JointAngleLimits2D fpLimits = m_flapPlayer.limits;
      fpLimits.max = 98f;
      m_flapPlayer.limits = fpLimits;
    }
    if (m_flapOpponent != null && m_flapOpponent.transform.localPosition.y < -24f) {
      JointAngleLimits2D foLimits = m_flapOpponent.limits;
      foLimits.max = 98f;
      m_flapOpponent.limits = foLimits;
    }

    if (m_buttonPlayer != null && m_armPlayer != null) {
      // While the button sits below local y -0.15, the timer refills to 2 seconds on every step,
      // so torque lasts about 2 seconds after release; while idle the timer keeps counting below
      // zero.
      m_armPlayerTimer = (m_buttonPlayer.localPosition.y < -0.15f) ? m_rotateDelay : m_armPlayerTimer;
      float forcePlayer = (m_armPlayerTimer > 0f) ? m_rotateForce * m_rotateForceScalePlayer : 0f;
      m_armPlayer.AddTorque(forcePlayer);
      m_armPlayerTimer -= Time.deltaTime;
    }

    if (m_buttonOpponent != null && m_armOpponent != null) {
      m_armOpponentTimer = (m_buttonOpponent.localPosition.y < -0.15f) ? m_rotateDelay : m_armOpponentTimer;
      float forceOpponent = (m_armOpponentTimer > 0f) ? m_rotateForce * m_rotateForceScaleOpponent : 0f;
      m_armOpponent.AddTorque(forceOpponent);
      m_armOpponentTimer -= Time.deltaTime;
    }
  }

  public float PlayerRotateForceScale {
    get { return m_rotateForceScalePlayer; }
    set { m_rotateForceScalePlayer = value; }
  }

  public float OpponentRotateForceScale {
    get { return m_rotateForceScaleOpponent; }
    set { m_rotateForceScaleOpponent = value; }
  }
}
