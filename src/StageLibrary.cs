/*
 * A scene component holding an inspector-serialized array of StageInfo entries.
 */
using System;
using UnityEngine;

[Serializable]
public class StageLibrary : MonoBehaviour {
    [SerializeField]
    private StageInfo[] m_stages;
}
