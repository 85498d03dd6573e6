using UnityEngine;

/// <summary>
/// The boot object's sprite manager component; the results screens take it from Game.SpriteManager. The truck sprites
/// themselves are looked up through Game.GetTruckSprite.
/// </summary>
public class SpriteManager : MonoBehaviour
{
}
