/*
 * Drives a tank track's shader and blend shapes from its wheels. Each LateUpdate passes the
 * vertical offset of each of the five wheels from its Awake position to _Suspension1 through
 * _Suspension5. It also scrolls a blend-shape phase by the wheel Rigidbody2D's spin. Awake
 * disables the component when any wheel, the renderer or its material is missing, and it does so
 * before recording start heights. The rigidbody is optional: without it, only the suspension
 * values update.
 */
using UnityEngine;

public class TankTrackController : MonoBehaviour
{
    public  Transform   m_wheel1;
    public  Transform   m_wheel2;
    public  Transform   m_wheel3;
    public  Transform   m_wheel4;
    public  Transform   m_wheel5;
    public  Rigidbody2D m_wheelRigidbody;

    /// <summary>
    /// Baselines recorded once in Awake, so a wheel at its start height sends 0.
    /// </summary>
    private float   m_wheel1StartY;
    private float   m_wheel2StartY;
    private float   m_wheel3StartY;
    private float   m_wheel4StartY;
    private float   m_wheel5StartY;

    private SkinnedMeshRenderer     m_renderer;
    private Material                m_material;
    private float                   m_blendShapeScroll;

    public float m_scrollSpeedAdjust = 0.03f;

    void Awake()
    {
        if ((m_renderer = GetComponent<SkinnedMeshRenderer>()) != null)
        {
            // Renderer.material gives this renderer its own material instance, so the suspension
            // floats affect only this track.
            m_material = m_renderer.material;
        }

        if (m_wheel1 == null || m_wheel2 == null || m_wheel3 == null || m_wheel4 == null || m_wheel5 == null || 
            m_renderer == null || m_material == null)
        {
            Debug.Log("TankTrackController disabled due to missing components.");
            enabled = false;
            return;
        }

        // A wheel that starts at y -0.2 and rises to -0.1 later sends 0.1.
        m_wheel1StartY = m_wheel1.localPosition.y;
        m_wheel2StartY = m_wheel2.localPosition.y;
        m_wheel3StartY = m_wheel3.localPosition.y;
        m_wheel4StartY = m_wheel4.localPosition.y;
        m_wheel5StartY = m_wheel5.localPosition.y;
    }

    void LateUpdate()
    {
        if (m_material != null)
        {
            // Uses local positions, so moving the whole tank does not change the values.
            m_material.SetFloat("_Suspension1", m_wheel1.localPosition.y - m_wheel1StartY);
            m_material.SetFloat("_Suspension2", m_wheel2.localPosition.y - m_wheel2StartY);
            m_material.SetFloat("_Suspension3", m_wheel3.localPosition.y - m_wheel3StartY);
            m_material.SetFloat("_Suspension4", m_wheel4.localPosition.y - m_wheel4StartY);
            m_material.SetFloat("_Suspension5", m_wheel5.localPosition.y - m_wheel5StartY);
        }

        if (m_wheelRigidbody != null)
        {
            float scrollSpeed = m_wheelRigidbody.angularVelocity * m_scrollSpeedAdjust * Time.deltaTime;

            m_blendShapeScroll -= (Mathf.Abs(scrollSpeed) <= 0.5f) ? scrollSpeed : 0.5f; // Clamp speed change to 50% to prevent weird artifacts
            // Subtracting the floor keeps the phase in [0,1) for negative values too: -0.2 becomes
            // 0.8.
            m_blendShapeScroll  = m_blendShapeScroll - Mathf.Floor(m_blendShapeScroll);  // Wrap to 0..1 range

            SetBlendShapes(m_blendShapeScroll);
        }
    }

    void SetBlendShapes(float blendShapeScroll)
    {
        if (m_renderer != null && m_renderer.sharedMesh.blendShapeCount == 2) // Expecting one blend shape, and we set them both for FBX export purposes
        {
            // Shape 0 rises from 0 to 100 as the phase goes from 0 to 0.5 and falls back to 0 at
            // 1; shape 1 stays at 0 until the phase reaches 0.5 and then rises to 100.
            m_renderer.SetBlendShapeWeight(0, Mathf.Clamp01(1.0f - Mathf.Abs(blendShapeScroll * 2.0f - 1.0f)) * 100.0f);
            m_renderer.SetBlendShapeWeight(1, Mathf.Clamp01((blendShapeScroll - 0.5f) * 2.0f) * 100.0f);
        }
    }
}
