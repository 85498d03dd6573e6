using System.Collections.Generic;

/// <summary>
/// Defines a transient helper class for wrapping REST calls to the Multiplayer backend.
/// </summary>
public interface IMPNetworkInterface
{
    /// <summary>
    /// Brings multiplayer data in sync with the backend.
    /// </summary>
    ///
    /// <param name="response">Result to populate with multiplayer data.</param>
    ///
    /// <returns>Yields until the data is synchronised.</returns>
    System.Collections.IEnumerator sync(IDictionary<string, object> response);
    
    /// <summary>
    /// Refreshes the opponent being shown whilst on the race screen.
    /// </summary>
    ///
    /// <param name="args">The request parameters.</param>
    /// <param name="response">Result to populate with new opponent data, null if something went wrong during the refresh.</param>
    ///
    /// <returns>Yields until the refresh is complete.</returns>
    System.Collections.IEnumerator refreshOpponent(IDictionary<string, object> args, IDictionary<string, object> response);

    /// <summary>
    /// Notifies the backend that the player is starting a multiplayer race.
    /// </summary>
    ///
    /// <param name="args">The request parameters.</param>
    /// <param name="response">Result to populate with new race data.</param>
    ///
    /// <returns>Yields until the request completes.</returns>
    System.Collections.IEnumerator startRace(IDictionary<string, object> args, IDictionary<string, object> response);
    
    /// <summary>
    /// Notifies the backend that the player has completed a multiplayer race and provides them their score.
    /// </summary>
    ///
    /// <param name="args">The request parameters.</param>
    /// <param name="response">Result to populate with the updated race data.</param>
    ///
    /// <returns>Yields until the request completes.</returns>
    System.Collections.IEnumerator endRace(IDictionary<string, object> args, IDictionary<string, object> response);

    /// <summary>
    /// Notifies the backend a reward has been claimed for completing a multiplayer league.
    /// </summary>
    ///
    /// <param name="args">The request parameters.</param>
    /// <param name="response">Result to populate with the updated race data.</param>
    ///
    /// <returns>Yields until the request completes.</returns>
    System.Collections.IEnumerator claimReward(IDictionary<string, object> args, IDictionary<string, object> response);

	/// <summary>
	/// Notifies the backend a vehicle cooldown has been removed.
	/// </summary>
	///
	/// <param name="args">The request parameters.</param>
	/// <param name="response">Result to populate with the updated race data.</param>
	///
	/// <returns>Yields until the request completes.</returns>
	System.Collections.IEnumerator removeVehicleCooldown(IDictionary<string, object> args, IDictionary<string, object> response);

    /// <summary>
    /// Notifies backend that the player has claimed their free stamina reward.
    /// </summary>
    ///
    /// <param name="response">Response populated with new data should the backend respond.</param>
    ///
    /// <returns>Yields until the request completes.</returns>
    System.Collections.IEnumerator claimFreeStamina(IDictionary<string, object> response);

    /// <summary>
    /// Brings multiplayer status data in sync with the backend.
    /// </summary>
    ///
    /// <param name="response">Result to populate with multiplayer data.</param>
    ///
    /// <returns>Yields until the data is synchronised.</returns>
    System.Collections.IEnumerator syncStatus(IDictionary<string, object> response);
}
