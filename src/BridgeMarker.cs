using UnityEngine;
using System.Linq;

/// <summary>
/// Marker component that only carries an offset value for other scripts to read.
/// </summary>
public class BridgeMarker : MonoBehaviour
{

    public float m_offset; //Offset from camera position to reveal debug line markers.

}
