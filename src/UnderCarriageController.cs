using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class UnderCarriageController : MonoBehaviour
{
    public GameObject m_frontAxle;
    public GameObject m_rearAxle;

    private Transform       m_transform;
    private Transform       m_front;
    private Transform       m_rear;
    private Vector3         m_frontOffset;
    private Vector3         m_rearOffset;
    private MeshRenderer    m_renderer;
    private Material        m_material;
    private int[]           m_propertyIDs;
    private bool            m_firstFrame = true;

    void Awake()
    {
        if (m_frontAxle == null || m_rearAxle == null)
        {
            Debug.LogError("Disabling UnderCarriageController - One or both of the axles are missing.");
            enabled = false;
            return;
        }

        m_transform = transform;
        m_renderer  = GetComponent<MeshRenderer>();

        m_front = m_frontAxle.transform;
        m_rear  = m_rearAxle.transform;

        // Rest positions are captured before anything moves the axles. Every displacement below is
        // measured against them.
        m_frontOffset = m_front.localPosition;
        m_rearOffset  = m_rear.localPosition;

        m_propertyIDs = new int[4];
        m_propertyIDs[0] = Shader.PropertyToID("_AxleFront");
        m_propertyIDs[1] = Shader.PropertyToID("_AxleRear");
        m_propertyIDs[2] = Shader.PropertyToID("_AxleSuspension");
        m_propertyIDs[3] = Shader.PropertyToID("_AxlePositions");

        // Called here so the material, its keywords and the axle properties are in place before
        // the first rendered frame.
        LateUpdate();
    }

    // The material is fetched and set up on the first LateUpdate (also called from Awake),
    // so the kart should always be fully set-up and ready to render before the first ingame frame..
    void LateUpdate()
    {
        if (m_renderer == null)
        {
            return;
        }

        // If no material is found, the method returns with m_firstFrame still true, so the fetch
        // is retried every frame until it succeeds.
        if (m_firstFrame)
        {
            m_material = m_renderer.material;

            // This keyword enables LOD'ing back to the standard MelteNok Shader for the majority of the truck at a distance
            // Undercarriage LOD is an option specifically to remove the undercarriage at a distance so it won't intefere with the wheel shaders further off
            if (m_material)
            {
                m_material.EnableKeyword("UNDERCARRIAGE_LOD_ON");
                m_material.DisableKeyword("UNDERCARRIAGE_LOD_OFF");
            }
            else
            {
                Debug.LogWarning("No material found on under carriage.");
                return;
            }

            m_firstFrame = false;
        }

        if (m_material == null)
        {
            return;
        }

        // Takes the axle's position with its rest offset undone, then expresses it in this
        // object's local space. The matrices below are built from it.
        Vector3 frontLocalPoint     = m_transform.InverseTransformPoint(m_front.TransformPoint(-m_frontOffset));
        Vector3 rearLocalPoint      = m_transform.InverseTransformPoint(m_rear.TransformPoint(-m_rearOffset));

        Matrix4x4 frontTransform    = Matrix4x4.TRS(frontLocalPoint, m_front.localRotation, m_front.localScale);
        Matrix4x4 rearTransform     = Matrix4x4.TRS(rearLocalPoint, m_rear.localRotation, m_rear.localScale);

        // Get suspension displacement for left/right wheels of front/rear axle
        float frontConstraintL      = m_frontOffset.y - m_transform.InverseTransformPoint(m_front.position - m_front.right * 0.65f).y;
        float frontConstraintR      = m_frontOffset.y - m_transform.InverseTransformPoint(m_front.position + m_front.right * 0.65f).y;
        float rearConstraintL       = m_rearOffset.y - m_transform.InverseTransformPoint(m_rear.position - m_rear.right * 0.65f).y;
        float rearConstraintR       = m_rearOffset.y - m_transform.InverseTransformPoint(m_rear.position + m_rear.right * 0.65f).y;
        Vector4 suspensionOffsets   = new Vector4(frontConstraintL, frontConstraintR, rearConstraintL, rearConstraintR);

        // Change in position of axles
        Vector4 positions           = new Vector4(m_front.localPosition.x - m_frontOffset.x, m_rear.localPosition.x - m_rearOffset.x, 0, 0);
            
        // Set Shader properties, make sure these are the same as those in UndercarriageShader.shader
        m_material.SetMatrix(m_propertyIDs[0], frontTransform);
        m_material.SetMatrix(m_propertyIDs[1], rearTransform);
        m_material.SetVector(m_propertyIDs[2], suspensionOffsets);
        m_material.SetVector(m_propertyIDs[3], positions);
    }

    // Remove keyword that activates truck LOD state so it doesn't interfere with editor
    void OnDisable()
    {
        if (m_material)
        {
            m_material.DisableKeyword("UNDERCARRIAGE_LOD_ON");
            m_material.EnableKeyword("UNDERCARRIAGE_LOD_OFF");
        }

        // Reset so that re-enabling fetches the material again and restores the LOD keyword.
        m_firstFrame = true;
    }

    /// <summary>
    /// Setting this to null makes LateUpdate return early each frame.
    /// </summary>
    public MeshRenderer Renderer
    {
        get { return m_renderer; }
        set { m_renderer = value; }
    }
}
