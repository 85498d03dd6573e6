/*
 * Animates a skinned track mesh by cycling two blend shapes at a rate driven by a wheel
 * Rigidbody2D's angular velocity. Awake disables the component when either the renderer or the
 * wheel is missing. LateUpdate then keeps a phase in [0,1) and passes it to SetBlendShapes.
 */
using UnityEngine;

public class SkidooTrackController : MonoBehaviour
{
    public Rigidbody2D  m_wheelRigidbody;

    private SkinnedMeshRenderer m_renderer;
    private float               m_blendShapeScroll;

    public float m_scrollSpeedAdjust = 0.03f;

    void Awake()
    {
        m_renderer = GetComponent<SkinnedMeshRenderer>();

        if (m_renderer == null || m_wheelRigidbody == null)
        {
            Debug.Log("SkidooTrackController disabled due to missing renderer.");
            enabled = false;
        }
    }

    void LateUpdate()
    {
        if (m_wheelRigidbody != null)
        {
            // Angular velocity is in degrees per second; at 600 with adjust 0.03 and 1/60 s the
            // step is 0.3.
            float scrollSpeed = m_wheelRigidbody.angularVelocity * m_scrollSpeedAdjust * Time.deltaTime;

            // Any step larger than 0.5 in either direction subtracts exactly +0.5.
            m_blendShapeScroll -= (Mathf.Abs(scrollSpeed) <= 0.5f) ? scrollSpeed : 0.5f; // Clamp speed change to 50% to prevent weird artifacts
            m_blendShapeScroll  = m_blendShapeScroll - Mathf.Floor(m_blendShapeScroll);  // Wrap to 0..1 range

            SetBlendShapes(m_blendShapeScroll);
        }
    }

    void SetBlendShapes(float blendShapeScroll)
    {
        if (m_renderer != null && m_renderer.sharedMesh.blendShapeCount == 2) // Expecting one blend shape, and we set them both for FBX export purposes
        {
            // Phase 0.25 gives weights 50 and 0, and phase 0.75 gives 50 and 50.
            m_renderer.SetBlendShapeWeight(0, Mathf.Clamp01(1.0f - Mathf.Abs(blendShapeScroll * 2.0f - 1.0f)) * 100.0f);
            m_renderer.SetBlendShapeWeight(1, Mathf.Clamp01((blendShapeScroll - 0.5f) * 2.0f) * 100.0f);
        }
    }
}
