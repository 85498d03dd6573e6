/*
 * Declares an empty component that adds no fields, methods or behaviour.
 */
using UnityEngine;

public class AxleMarker : MonoBehaviour 
{
}
