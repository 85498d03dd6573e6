/*
 * Holds a public Right or Left side value, Right by default.
 */
using UnityEngine;

public class WheelPivot : MonoBehaviour
{
    public enum Side
    {
        Right,
        Left
    }

    public Side m_side = Side.Right;
}
