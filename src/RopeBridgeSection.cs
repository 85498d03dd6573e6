/*
 * Each bridge plank breaks loose when the reaction force of its hinge passes m_breakForce. It then
 * disables the joint and plays its audio once. A truck hitting the plank hard enough sends a
 * rope-bridge audio event with the squared distance to the main camera.
 */
using UnityEngine;

[RequireComponent(typeof(HingeJoint2D))]
public class RopeBridgeSection : MonoBehaviour
{
    const float k_impactThreshold = 5.0f;

    [HideInInspector]
    public Transform m_transform;

    [HideInInspector]
    public Rigidbody2D m_rigidbody;

    [HideInInspector]
    public Collider2D m_collider;

    [HideInInspector]
    public HingeJoint2D m_hingeJoint;

    [HideInInspector]
    public MeshRenderer m_renderer;

    /// <summary>
    /// m_broken stops all further force checks until OnEnable clears it.
    /// </summary>
    bool m_firstFrame = true;
    bool m_broken;

    AudioSource m_audioSource;
    public float m_breakForce = 2.0f;

    void Awake()
    {
        m_transform = transform;
        m_rigidbody = GetComponent<Rigidbody2D>();
        m_collider = GetComponent<Collider2D>();
        m_hingeJoint = GetComponent<HingeJoint2D>();
        m_renderer = GetComponent<MeshRenderer>();
        m_audioSource = GetComponent<AudioSource>();
    }

    void OnEnable()
    {
        m_broken = false;
        m_firstFrame = true;
    }

    void FixedUpdate()
    {
        if (!m_hingeJoint || m_broken)
        {
            return;
        }

        // On the first physics step after each enable the joint is switched off and on again. This
        // also re-enables a joint left disabled by an earlier break.
        if (m_firstFrame)
        {
            m_hingeJoint.enabled = false;
            m_hingeJoint.enabled = true;
            m_firstFrame = false;
        }

        // Squared magnitudes are compared so no square root is needed; a break force of 2 gives a
        // threshold of 4.
        var f = m_hingeJoint.GetReactionForce(Time.fixedDeltaTime).sqrMagnitude;
        if (f > m_breakForce * m_breakForce)
        {
            m_hingeJoint.enabled = false;
            m_broken = true;

            if (m_audioSource)
            {
                m_audioSource.Play();
            }
        }

    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("TruckCollider"))
        {
            // Compares squared speed, so the threshold of 5 matches a relative speed of about
            // 2.24.
            if (collision.relativeVelocity.sqrMagnitude > k_impactThreshold)
            {
                EventRouter.Global.RouteEvent(AudioEventCode.RopeBridge, (transform.position - Camera.main.transform.position).sqrMagnitude);
            }
        }
    }
}
