/*
 * Keeps a suspension rod pointed at its anchor child after that anchor is moved under the axle.
 * Awake finds the anchor, stores its starting direction as a rotation offset and reparents it to
 * the axle. Start optionally matches the rod's z to the axle and gives the anchor its root and
 * starting offset for length scaling, and LateUpdate re-aims the rod every frame.
 */
using UnityEngine;

public class SuspensionRodController : MonoBehaviour {
  public GameObject m_axle;
  public bool m_bAlignToAxle = false;

  private Transform m_transform;        // Cache transform for performance
  private Transform m_tAxle;
  private SuspensionRodAnchor m_anchor;
  private Transform m_tAnchor;
  private Quaternion m_qInitialRotationOffset;
  private float m_suspensionOffset;

  void Awake() {
    m_transform = transform;    // caching transform for performance
    SetupSuspensionRod();
  }

  void Start() {
    SetSuspensionRodPositions();

    if (m_tAnchor) {
      // The axle's parent becomes the frame in which the anchor measures its vertical travel.
      m_anchor.RootTransform = m_tAxle.parent;
      m_anchor.InitialRootOffset = m_tAxle.parent.InverseTransformPoint(m_tAnchor.position);
    }
  }

  public void SetupSuspensionRod() {
    if (!m_axle) {
      enabled = false;
      return;
    }

    m_tAxle = m_axle.transform;
    foreach (Transform child in m_transform) {
      // Keeps the last child that has an anchor; if none exists,
      // m_tAnchor stays null and the next line fails.
      SuspensionRodAnchor anchor = child.GetComponent<SuspensionRodAnchor>();
      if (anchor) {
        m_anchor = anchor;
        m_tAnchor = anchor.transform;
      }
    }

    // This is taken before reparenting, while the anchor's local position is still in the rod's
    // own space.
    m_qInitialRotationOffset = Quaternion.FromToRotation(m_tAnchor.localPosition, Vector3.forward);
    m_tAnchor.parent = m_tAxle;
  }

  public void SetSuspensionRodPositions() {
    if (m_bAlignToAxle) {
      Vector3 pos   = m_transform.localPosition;
      pos.z         = m_tAxle.localPosition.z;
      m_transform.localPosition = pos;
    }
  }

  void LateUpdate() {
    Quaternion qRotation  = Quaternion.FromToRotation(Vector3.forward, m_transform.InverseTransformPoint(m_tAnchor.position));
    m_transform.localRotation = m_transform.localRotation * qRotation * m_qInitialRotationOffset;

    // The anchor's mesh is given the rod's rotation so it keeps lining up with the rod.
    if (m_anchor.m_bHasVisualMesh)
      m_tAnchor.rotation = m_transform.rotation;
  }
}
