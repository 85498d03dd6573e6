/*
 * Stretches a suspension rod's mesh along its local y axis to follow its vertical travel relative
 * to a root transform; SuspensionRodController supplies that root and the starting offset, and
 * until then LateUpdate does nothing.
 */
using UnityEngine;

public class SuspensionRodAnchor : MonoBehaviour {
  public bool m_bUseLengthScaling = true;
  public float m_length = 0.8f;
  public bool m_bHasVisualMesh = false;

  private Transform m_transform;
  private Transform m_rootTransform;
  private Vector3 m_vInitialRootOffset;
  private Vector3 m_vCurrentRootOffset;

  void Awake() {
    m_transform = transform;   // caching transform for performance
  }

  void LateUpdate() {
    if (!m_bUseLengthScaling)
      return;

    if (m_rootTransform != null) {
      m_vCurrentRootOffset = m_rootTransform.InverseTransformPoint(m_transform.position);
      // With m_length at 0.8, a drop of 0.2 in root space gives 0.25 and a y scale of 1.25; the
      // clamp keeps y scale between 0.375 and 1.625, and x and z are reset to 1.
      float scale       = Mathf.Clamp(m_vInitialRootOffset.y - m_vCurrentRootOffset.y, -0.5f, 0.5f) / m_length;
      Vector3 vScale    = Vector3.one;
      vScale.y          = vScale.y * (1 + scale);
      m_transform.localScale = vScale;
    }
  }

  public Vector3 InitialRootOffset {
    get { return m_vInitialRootOffset; }
    set { m_vInitialRootOffset = value; }
  }

  public Transform RootTransform {
    get { return m_rootTransform; }
    set { m_rootTransform = value; }
  }
}
