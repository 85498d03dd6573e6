using UnityEngine;

/// <summary>
/// The input module that drives the on-screen Cursor from a gamepad; the GamepadController keeps a
/// reference to it.
/// </summary>
public class CursorInputModule : MonoBehaviour
{
}
