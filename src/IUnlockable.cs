/*
 * Contract exposing an item's unlock criterion, name, icon and lock state.
 */
using UnityEngine;

public interface IUnlockable
{
	UnlockCriterion FirstUnlockCriterion { get; }
	string LocalisedName { get; }
	bool IsUnlocked { get; }
	bool IsAvailableInCurrentGameState { get; }
	Sprite DefaultIcon { get; }
}
