using UnityEngine;

/// <summary>
/// A part of the player (a component on the Player's object or below it) that keeps its state in the player's prefs.
/// The Player loads every such part once the game is initialised, when the profile's prefs are in place.
/// </summary>
public abstract class PlayerComponent : MonoBehaviour
{
	public abstract void LoadFromPrefs();

	/// <summary>
	/// Puts the part back to its first state, in the prefs too.
	/// </summary>
	public abstract void ClearFromPrefs();
}
