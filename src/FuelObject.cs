/*
 * Refuels the loaded truck when the truck's collider enters this pickup's trigger, then marks the
 * section's fuel record collected and hides the pickup.
 */
using UnityEngine;

public class FuelObject : MonoBehaviour 
{
    private Rigidbody2D m_rigidbody;
    private LevelSection.Fuel m_fuel;

    private void Awake()
    {
        m_rigidbody = gameObject.AddComponent<Rigidbody2D>();
        // A kinematic body lets the trigger fire without physics moving the pickup.
        m_rigidbody.isKinematic = true;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {	
        if (!collider.CompareTag("TruckCollider"))
        {
            return;
        }
       
        m_fuel.m_collected = true;

        gameObject.SetActive(false);

        if (Game.Exists)
        {
            // This runs before RefillFuel, so an empty tank can still earn the refuel-when-empty
            // achievement.
            if (Game.Player.LoadedTruck.TruckController.FuelLevel <= 0.0f)
            {
                Game.AchievementManager.RefuelWhenEmpty();
            }

            Game.Player.LoadedTruck.TruckController.RefillFuel();

            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.FuelPickup);

            Game.Player.LoadedTruck.TruckController.OnTriggerFuel();
        }
    }

    public LevelSection.Fuel Fuel
    {
        set { m_fuel = value; }
    }
}
