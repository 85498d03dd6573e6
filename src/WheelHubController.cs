/*
 * Each LateUpdate shows or hides every direct child of the hub, depending on how directly the hub
 * faces the camera. It can also copy the axle's rotation while keeping only the local Z angle. The
 * child list is captured once in Start, so children added later are never toggled. Camera.main is
 * cached and fetched again once the cached camera is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class WheelHubController : MonoBehaviour
{
    [Range(-1, 1)]
    public float m_viewDirectionDisableThreshold;
    public bool m_lockRotationToAxle;

    Transform                   m_transform;
    Camera                      m_mainCamera;
    Transform                   m_axle;
    List<GameObject>            m_allChildren   = new List<GameObject>();

    void Start()
    {
        m_transform = transform;

        for (int i = 0; i < m_transform.childCount; ++i)
        {
            m_allChildren.Add(m_transform.GetChild(i).gameObject);
        }
    }

    void LateUpdate()
    {
        if (!GetMainCamera())
        {
            return;
        }

        Vector3 fromCameraToHub = Vector3.Normalize(m_transform.position - m_mainCamera.transform.position);

        // We're behind the camera, quit
        if (Vector3.Dot(fromCameraToHub, m_mainCamera.transform.forward) <= 0.0f)
        {
            // Children keep their last active state while the hub is behind the camera.
            return;
        }

        // Either view or wheel scale can affect blur depth
        float dot           = Vector3.Dot(m_transform.forward * m_transform.lossyScale.x, fromCameraToHub);
        // With threshold 0.2, a hub whose forward is 60 degrees off the camera ray at scale 1
        // gives 0.5 and stays shown; a negative x scale flips the sign.
        bool isActive       = dot >= m_viewDirectionDisableThreshold;

        for (int i = 0; i < m_allChildren.Count; ++i)
        {
            if (m_allChildren[i].activeSelf != isActive)
            {
                m_allChildren[i].SetActive(isActive);
            }
        }

        if (m_lockRotationToAxle && m_axle != null)
        {
            // The world rotation is copied first, then local X and Y are zeroed, keeping only the
            // spin about Z.
            m_transform.eulerAngles = m_axle.eulerAngles;
            m_transform.localEulerAngles = new Vector3(0, 0, m_transform.localEulerAngles.z);
        }
    }

    bool GetMainCamera()
    {
        if (!m_mainCamera)
        {
            m_mainCamera = Camera.main;
        }

        return (m_mainCamera) ? true : false;
    }

    public Transform Axle
    {
        get { return m_axle; }
        set { m_axle = value; }
    }
}
