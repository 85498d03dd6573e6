/*
 * Closes Collection over DerivedCollectionItem and adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class DerivedCollection : Collection<DerivedCollectionItem>
{
    public DerivedCollection()
    {
    }
}
