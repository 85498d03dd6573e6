/*
 * Links each collection item to the truck of the same name in Game.TruckLibrary. Reaching a level
 * unlocks that truck, and a reset locks it unless the item still has a level afterwards. Items
 * with no matching truck are left alone.
 */
using UnityEngine;

[System.Serializable]
public class DerivedCollectionItem : CollectionItem
{
    public enum ItemType
    {
        Vehicle,
        TreasureHunt
    }

    public DerivedCollectionItem()
    {
    }

    public override void OnReset()
    {
        base.OnReset();
        string name = Name;
        int level = Level;
        Truck t = Game.TruckLibrary.GetTruck(name);
        if(t != null)
        {
            if(level > 0)
            {
                t.Unlock(false);
            }
            else
            {
                t.Lock();
            }
        }
    }

    public override void OnLevel()
    {
        base.OnLevel();
        string name = Name;
        Truck t = Game.TruckLibrary.GetTruck(name);
        if (t != null && !t.IsUnlocked)
        {
            t.Unlock(false);
        }
    }
}
