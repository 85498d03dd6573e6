/*
 * Component that exposes an inspector-assigned list of stages through a getter-only property.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StageGroup : MonoBehaviour
{
    [SerializeField]
    private List<StageInfo> m_stages;

    public List<StageInfo> Stages
    {
        get { return m_stages; }
    }
}
