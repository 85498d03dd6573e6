/*
 * Turns a trigger area into a timed spring trap. A collider tagged TruckCollider primes it, and
 * flashing lights show while the deploy delay counts down. The SpringJoint2D is then switched on
 * for the reset delay before the mine returns to idle. Update runs this as a state machine over
 * m_primed, m_deployed and the two countdowns.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class SpringMineController : MonoBehaviour {
  public ParticleSystem[] m_flashingLights;

  private SpringJoint2D m_springJoint;
  private bool m_primed;
  private bool m_deployed;
  private float m_time = -1f;
  private float m_resetTime = -1f;

  public float m_deployDelay = 2f;
  public float m_resetDelay = 5f;

  // Use this for initialization
  void Awake () {
    // If there is no SpringJoint2D on this object or its children, the component disables itself,
    // since Update and ResetSpringMine both use the joint.
    m_springJoint = GetComponentInChildren<SpringJoint2D>();

    if (!m_springJoint) {
      Debug.Log("No SpringJoint2D found on spring mine");
      enabled = false;
      return;
    }

    m_springJoint.enabled = false;
    m_time = -1f;
    m_resetTime = -1f;
    m_primed = false;
    m_deployed = false;

    if (m_flashingLights.Length > 0) {
      foreach (ParticleSystem flashingLight in m_flashingLights) {
        ParticleSystem.EmissionModule emission = flashingLight.emission;
        emission.enabled = false;
      }
    }
  }

  /// <summary>
  /// Because stays are forwarded to the enter handler, a truck that is still inside the trigger
  /// when the mine resets primes it again straight away.
  /// </summary>
  void OnTriggerStay2D(Collider2D collider) {
    OnTriggerEnter2D(collider);
  }

  void OnTriggerEnter2D(Collider2D collider) {
    if (!m_deployed && !m_primed && collider.CompareTag("TruckCollider")) {
      // A negative delay is clamped to 0, so the next Update skips the countdown branch and
      // deploys at once.
      m_time = Mathf.Max(m_deployDelay, 0f);
      m_primed = true;
    }
  }

  void Update() {
    if (m_time > 0f && m_primed) {
      if (m_flashingLights.Length > 0) {
        foreach (ParticleSystem flashingLight in m_flashingLights) {
          ParticleSystem.EmissionModule emission = flashingLight.emission;
          emission.enabled = true;
        }
      }

      m_time -= Time.deltaTime;
    }
    else if (m_time <= 0f && m_primed && !m_deployed) {
      if (m_flashingLights.Length > 0) {
        foreach (ParticleSystem flashingLight in m_flashingLights) {
          ParticleSystem.EmissionModule emission = flashingLight.emission;
          emission.enabled = false;
        }
      }

      m_springJoint.enabled = true;
      m_primed = false;
      m_deployed = true;
      m_resetTime = m_resetDelay;
    }
    else if (m_resetTime > 0f && m_deployed) {
      m_resetTime -= Time.deltaTime;
    }
    else if (m_resetTime <= 0f && m_deployed) {
      ResetSpringMine();
    }
  }

  public void ResetSpringMine() {
    m_springJoint.enabled = false;
    m_time = -1f;
    m_resetTime = -1f;
    m_primed = false;
    m_deployed = false;

    if (m_flashingLights.Length > 0) {
      foreach (ParticleSystem flashingLight in m_flashingLights) {
        ParticleSystem.EmissionModule emission = flashingLight.emission;
        emission.enabled = false;
      }
    }
  }
}
