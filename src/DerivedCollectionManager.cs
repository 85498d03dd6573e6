/*
 * Closes CollectionManager over DerivedCollection, its items and CollectionAwardItem boxes; adds
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DerivedCollectionManager : CollectionManager<DerivedCollection, DerivedCollectionItem, CollectionAwardItem>
{
    public DerivedCollectionManager()
    {
    }
}
