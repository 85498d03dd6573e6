/*
 * Holds the configured trucks and answers lookups over them by vehicle type, array position or
 * name, plus counts and picks based on unlock, availability and prestige state. Init must run
 * first, since it builds the type-indexed table that the type lookups read. SetStateFromServer
 * writes prestige levels into each truck, and those levels shape the slot list that
 * GetAvailableTruckByIndex and NumberTrucksAvailable walk. RenderDebug draws a debug panel that
 * edits the same truck state and the multiplayer cooldowns.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using UnityEngine;

[Serializable]
public class TruckLibrary : MonoBehaviour
{
    public const int k_numberPrestigeLevels = 2;

    [SerializeField]
    private Truck[] m_trucks;
    /// <summary>
    /// Trucks indexed by the integer value of their vehicle type, so lookups by type skip the
    /// linear search; slots with no truck stay null.
    /// </summary>
    private Truck[] m_truckLookup;

    public void Init()
    {
        const int NUMBER_OF_VEHICLE_TYPES = 10;
        // The table has ten slots, so each truck's type value must be 0 to 9 or the assignment
        // below throws; if two trucks share a type, the later one takes the slot.
        m_truckLookup = new Truck[NUMBER_OF_VEHICLE_TYPES];

        for (int i = 0; i < m_trucks.Length; i++)
        {
            m_truckLookup[(int)m_trucks[i].m_type] = m_trucks[i];
            m_trucks[i].Init(i);
            TruckController truckPrefab = ResourceManager.LoadResource<TruckController>(m_trucks[i].Name + "Truck");
        }
    }

    public void Reset()
    {
        for (int i = 0; i < m_trucks.Length; i++)
        {
            m_trucks[i].Reset();
        }
    }

    /// <summary>
    /// Indexes the type table, so the argument is a vehicle type value, not the array position from
    /// GetTruckID; a type with no truck gives null.
    /// </summary>
    public Truck GetTruckById(int vehicleTypeId)
    {
        Truck truck = m_truckLookup[vehicleTypeId];
        return truck;
    }

    public Truck GetTruckByType(VehicleType vehicleType)
    {
        if (vehicleType == VehicleType.None)
        {
            return null;
        }

        return m_truckLookup[(int)vehicleType];
    }

    /// <summary>
    /// Linear search by exact, case-sensitive name; when nothing matches, it logs a warning and
    /// repeats the search for "Micro", so callers get that truck instead of null.
    /// </summary>
    public Truck GetTruck(string vehicleTypeName)
    {
        for (int i = 0; i < m_trucks.Length; i++)
        {
            if (m_trucks[i].Name == vehicleTypeName)
            {
                return m_trucks[i];
            }
        }

        ZalnoviaCore.LogWarning("Truck not found in library: " + vehicleTypeName);

        return GetTruck("Micro"); //fallback default id
    }

    /// <summary>
    /// Returns the position in the serialized array, the same value Init passes to Truck.Init, or
    /// -1 when no name matches.
    /// </summary>
    public int GetTruckID(string vehicleTypeName)
    {
        for (int i = 0; i < m_trucks.Length; i++)
        {
            if (m_trucks[i].Name == vehicleTypeName)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Collects unlocked trucks in array order; when none is unlocked, it returns every truck
    /// instead, so the result is empty only if the library is empty.
    /// </summary>
    public List<Truck> GetOwnedTrucks()
    {
        List<Truck> ownedTrucks = new List<Truck>();

        for (int i = 0; i < m_trucks.Length; i++)
        {
            Truck truck = m_trucks[i];

            if (truck.IsUnlocked)
            {
                ownedTrucks.Add(truck);
            }
        }

        if (ownedTrucks.Count == 0)
        {
            ownedTrucks.AddRange(m_trucks);
        }

        return ownedTrucks;
    }

    // Returns the truck and the prestige level for the truck, in that order, given index
    public Truck GetAvailableTruckByIndex(int index, out int prestigeLevel)
    {
        prestigeLevel = 0;

        // Each available truck adds one slot per prestige level from 0 up to its unlocked level.
        // Example: A available at level 1, B unavailable and C available at level 0 give slots 0 =
        // A/0, 1 = A/1 and 2 = C/0; index 2 returns C with prestige 0, and index 3 returns null.
        int currentAvailableIndex = 0;
        for (int i = 0; i < m_trucks.Length; i++)
        {
            Truck truck = m_trucks[i];
            if (truck.IsAvailableInCurrentGameState == false)
            {
                continue;
            }

            int numPrestigeLevelsUnlocked = truck.UnlockedPrestigeLevel;

            for (int prestigeLevelIndex = 0; prestigeLevelIndex <= numPrestigeLevelsUnlocked; prestigeLevelIndex++)
            {
                if (index <= currentAvailableIndex)
                {
                    prestigeLevel = prestigeLevelIndex;
                    return truck;
                }

                currentAvailableIndex++;
            }
        }

        // this is not the truck you are looking for
        return null;
    }

    /// <summary>
    /// Counts the same slots that GetAvailableTruckByIndex walks, so valid indexes run from 0 to
    /// this count minus one.
    /// </summary>
    public int NumberTrucksAvailable
    {
        get
        {
            int availableVehicles = 0;
            
            for (int i = 0; i < m_trucks.Length; i++)
            {
                Truck truck = m_trucks[i];
                if (truck.IsAvailableInCurrentGameState == false)
                {
                    continue;
                }
                var numPrestigeLevelsUnlocked = truck.UnlockedPrestigeLevel;
                
                for (int prestigeLevelIndex = 0; prestigeLevelIndex <= numPrestigeLevelsUnlocked; prestigeLevelIndex++)
                {
                    availableVehicles++;
                }
            }

            return availableVehicles;
        }
    }

    /// <summary>
    /// Counts unlocked trucks only; unlike GetOwnedTrucks it has no fallback to all trucks, so it
    /// can be 0 while that list is not empty.
    /// </summary>
    public int NumOwnedVehicles
    {
        get
        {
            int numOwned = 0;

            for (int i = 0; i < m_trucks.Length; i++)
            {
                if (m_trucks[i].IsUnlocked == true)
                {
                    numOwned++;
                }
            }

            return numOwned;
        }
    }

    public Truck GetPendingTruckUnlock()
    {
        for (int i = 0; i < m_trucks.Length; i++)
        {
            Truck truck = m_trucks[i];
            if (truck.IsUnlocked == false && truck.CanUnlock == true)
            {
                return truck;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads one bitmask per prestige level from the response's user object, using 0 when a key is
    /// missing. A truck reaches a level when every bit of its UnlockID is set in that mask, and
    /// level 2 is checked first. Example: UnlockID 4 with mask2 = 6 gives level 2; with mask2 = 1
    /// and mask1 = 5 it gives level 1.
    /// </summary>
    public void SetStateFromServer(IDictionary<string, object> response)
    {
        ResponseHelper responseHelper = new ResponseHelper(response);
        IDictionary<string, object> user = responseHelper.GetDictionary("user");
        ResponseHelper userResponse = new ResponseHelper(user);
        int prestigeMask1 = userResponse.GetInt("vehiclesPrestiged1", 0);
        int prestigeMask2 = userResponse.GetInt("vehiclesPrestiged2", 0);

        for (int i = 0; i < m_trucks.Length; i++)
        {
            Truck truck = m_trucks[i];
            int truckUnlockId = truck.UnlockID;

            int unlockedPrestigeLevel = 0;
            if ((prestigeMask2 & truckUnlockId) == truckUnlockId)
            {
                unlockedPrestigeLevel = 2;
            }
            else if ((prestigeMask1 & truckUnlockId) == truckUnlockId)
            {
                unlockedPrestigeLevel = 1;
            }

            // Every truck is overwritten, so a truck found in neither mask drops back to prestige
            // 0.
            truck.UnlockedPrestigeLevel = unlockedPrestigeLevel;
        }
    }

    public Truck DefaultTruck
    {
        get { return m_trucks[0]; }
    }

    public Truck[] Trucks
    {
        get { return m_trucks; }
    }

    public int NumberPrestigeLevels
    {
        get { return k_numberPrestigeLevels; }
    }

    /// <summary>
    /// Immediate-mode GUI, so each Begin call must meet its End in the same pass. A collapsed truck
    /// shows only a name button that expands it; an expanded truck draws its controls inside a
    /// vertical group whose title button collapses it again.
    /// </summary>
    public void RenderDebug()
    {
        foreach (Truck truck in Trucks)
        {
            if (!truck.ExpandDebug)
            {
                if (GUILayout.Button(truck.Name, DebugPanel.OpenButtonStyle, GUILayout.ExpandWidth(false)))
                {
                    truck.ExpandDebug = true;
                }

                continue;
            }

            GUILayout.BeginVertical(DebugPanel.CloseButtonStyle, GUILayout.ExpandWidth(true));

            if (GUILayout.Button(truck.Name, DebugPanel.TitleStyle))
            {
                truck.ExpandDebug = false;
            }

            if (GUILayout.Button(truck.IsUnlocked ? "Lock" : "Unlock"))
            {
                if (truck.IsUnlocked)
                {
                    truck.Lock();
                }
                else
                {
                    truck.Unlock(false);
                }
                EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RefreshContent, new object[] { ScreenNames.VehicleSelect, null });
            }

            GUILayout.BeginHorizontal();

            string buttonText = truck.IsAvailableInCurrentGameState ? "Set Available in " : "Set Not Available in ";
            Game.GameState currentGameState = Game.State;
            if (GUILayout.Button(buttonText + currentGameState.ToString()))
            {
                // XOR flips the current game state's bits in the truck's availability, so the same
                // button both adds and removes the state; the label was read before the flip.
                truck.m_availableGameStates = truck.m_availableGameStates ^ Game.State;
                EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RefreshContent, new object[] { ScreenNames.VehicleSelect, null });
            }

            GUILayout.EndHorizontal();

            // A truck without upgrade data closes its row and the vertical group before skipping
            // ahead, which keeps Begin and End calls paired.
            if (truck.m_upgradeData == null)
            {
                GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true));
                GUILayout.Label("No upgrade data for this truck.");
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                continue;
            }
            // Casts 0 to 4 to UpgradePart. Stored levels are zero-based, so the slider shows them
            // plus one over 1 to MaxUpgradeLevel: a stored 2 shows as 3, and dragging to 5 writes
            // back 4.
            for(int i=0; i< 5; i++)
            {
                GUILayout.BeginHorizontal();
                Truck.UpgradePart part = (Truck.UpgradePart)i;
                GUILayout.Label(part.ToString(), GUILayout.Width(100));
                int currentUpgradeLevel = truck.CurrentUpgradeLevel(part) + 1;
                int newUpgradeLevel = Mathf.RoundToInt( GUILayout.HorizontalSlider(currentUpgradeLevel, 1, truck.MaxUpgradeLevel, GUILayout.Width(100)));
                GUILayout.Label(currentUpgradeLevel.ToString());
                if (newUpgradeLevel != currentUpgradeLevel)
                {
                    //set upgrade level on truck (debug)
                    truck.DebugSetUpgradeLevel(part, newUpgradeLevel - 1);
                    // Only the player's loaded truck has its live stats re-applied; other trucks
                    // just keep the new level.
                    if (truck == Game.Player.LoadedTruck)
                    {
                        //change the stats on the active truck
                        truck.ApplyUpgrades();
                    }
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.BeginHorizontal();
            GUILayout.Label("Unlocked Prestige Level", GUILayout.Width(100));
            int currentPrestigeLevel = truck.UnlockedPrestigeLevel;
            int newPrestigeLevel = Mathf.RoundToInt(GUILayout.HorizontalSlider(currentPrestigeLevel, 0, k_numberPrestigeLevels, GUILayout.Width(100)));
            GUILayout.Label(newPrestigeLevel.ToString());
            truck.UnlockedPrestigeLevel = newPrestigeLevel;
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label("Selected Prestige Level", GUILayout.Width(100));
            currentPrestigeLevel = truck.SelectedPrestigeLevel;
            newPrestigeLevel = Mathf.RoundToInt(GUILayout.HorizontalSlider(currentPrestigeLevel, 0, k_numberPrestigeLevels, GUILayout.Width(100)));
            GUILayout.Label(newPrestigeLevel.ToString());
            truck.SelectedPrestigeLevel = newPrestigeLevel;
            GUILayout.EndHorizontal();

            // Cooldowns are keyed by vehicle type name and selected prestige level, so each
            // prestige of a truck has its own timer.
            MultiplayerManager mpManager = Game.MultiplayerManager;
            if (mpManager.IsEnabled)
            {
                GUILayout.BeginHorizontal();
                var vehicleType = truck.Type.ToString();
                var vehiclePrestigeLevel = truck.SelectedPrestigeLevel;
                TimeSpan cooldownRemaining = mpManager.GetCooldown(vehicleType, vehiclePrestigeLevel);
                string cooldownStr = mpManager.GetCooldownAsString(vehicleType, vehiclePrestigeLevel);
                GUILayout.Label("PVP Cooldown: " + cooldownStr);
                // Each pair of buttons shifts the remaining cooldown by one hour, ten minutes or
                // one minute and writes it back.
                if (GUILayout.Button("-", GUILayout.Width(40)))
                {
                    cooldownRemaining = cooldownRemaining.Subtract(new TimeSpan(1, 0, 0));
                    mpManager.SetVehicleCooldown(vehicleType, vehiclePrestigeLevel, cooldownRemaining);
                }
                GUILayout.Label("1h", GUILayout.Width(25));
                if (GUILayout.Button("+", GUILayout.Width(40)))
                {
                    cooldownRemaining = cooldownRemaining.Add(new TimeSpan(1, 0, 0));
                    mpManager.SetVehicleCooldown(vehicleType, vehiclePrestigeLevel, cooldownRemaining);
                }
                if (GUILayout.Button("-", GUILayout.Width(40)))
                {
                    cooldownRemaining = cooldownRemaining.Subtract(new TimeSpan(0, 10, 0));
                    mpManager.SetVehicleCooldown(vehicleType, vehiclePrestigeLevel, cooldownRemaining);
                }
                GUILayout.Label("10m ", GUILayout.Width(25));
                if (GUILayout.Button("+", GUILayout.Width(40)))
                {
                    cooldownRemaining = cooldownRemaining.Add(new TimeSpan(0, 10, 0));
                    mpManager.SetVehicleCooldown(vehicleType, vehiclePrestigeLevel, cooldownRemaining);
                }
                if (GUILayout.Button("-", GUILayout.Width(40)))
                {
                    cooldownRemaining = cooldownRemaining.Subtract(new TimeSpan(0, 1, 0));
                    mpManager.SetVehicleCooldown(vehicleType, vehiclePrestigeLevel, cooldownRemaining);
                }
                GUILayout.Label("1m", GUILayout.Width(25));
                if (GUILayout.Button("+", GUILayout.Width(40)))
                {
                    cooldownRemaining = cooldownRemaining.Add(new TimeSpan(0, 1, 0));
                    mpManager.SetVehicleCooldown(vehicleType, vehiclePrestigeLevel, cooldownRemaining);
                }

                bool hasCooldown = mpManager.HasCooldown(vehicleType, vehiclePrestigeLevel);
                var cooldownActionName = hasCooldown ? "Remove Cooldown" : "Set Cooldown";
                if (GUILayout.Button(cooldownActionName, GUILayout.Width(120)))
                {
                    if (hasCooldown)
                    {
                        // Removal is client-only, and the callback ignores both result flags and
                        // only hides the loading overlay.
                        mpManager.RemoveVehicleCooldown(
                            vehicleType,
                            vehiclePrestigeLevel,
                            MultiplayerManager.RemoveCooldownType.ClientOnly,
                            (bool success, bool hasTournamentEnded) => {
                                UILoadingOverlay.Hide();
                            });
                    }
                }

                GUILayout.EndHorizontal();
            }

            GUILayout.EndVertical();
        }
    }
}
