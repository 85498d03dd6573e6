/*
 * Turns on a point effector and its collider for a set span of physics time to push bodies in
 * chosen layers, then turns them off again. TriggerExplosionForce arms the timer and FixedUpdate
 * counts it down.
 */
using UnityEngine;

public class ExplosionController : MonoBehaviour {
    private PointEffector2D m_pointEffector;
    private Collider2D m_collider;
    /// <summary>
    /// Zero or below means idle.
    /// </summary>
    private float m_timer = -1.0f;

    private void Awake() {
        m_pointEffector = this.GetComponent<PointEffector2D>();
        if ( m_pointEffector ) {
            m_pointEffector.enabled = false;
        }

        m_collider = this.GetComponent<Collider2D>();
        if ( m_collider ) {
            m_collider.enabled = false;
        }
    }

    private void FixedUpdate() {
        // Both components must exist, and a duration of zero or less never enables anything.
        if ( m_pointEffector && m_collider && m_timer > 0.0f ) {
            m_pointEffector.enabled = true;
            m_collider.enabled = true;

            m_timer -= Time.fixedDeltaTime;
            if ( m_timer <= 0.0f ) {
                m_pointEffector.enabled = false;
                m_collider.enabled = false;
            }
        }
    }
    public void TriggerExplosionForce( LayerMask mask, float duration ) {
        if ( m_pointEffector ) {
            m_pointEffector.colliderMask = mask;
            m_pointEffector.useColliderMask = true;

            m_timer = duration;
        } else {
            Debug.LogWarning( "No PointEffector2D found on " + this.name );
        }
    }
}
