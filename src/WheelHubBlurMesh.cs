/*
 * Tags a mesh with one of four blur variants; it has no logic.
 */
using UnityEngine;

public class WheelHubBlurMesh : MonoBehaviour
{
        public  enum BlurType { Standard, Blurred, StandardLow, BlurredLow }
        public  BlurType m_type;
}
