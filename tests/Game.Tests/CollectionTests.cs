using UnityEngine;
using Xunit;

public class CollectionTests : SceneTest
{
	static void Press(string control)
	{
		GUI.s_press = control;
		Frames(1);
	}

	[Fact]
	public void BoxesFilledFromTheUnlockedItemsLevelThemAndADerivedItemUnlocksItsTruck()
	{
		Boot.Start();
		Make<DebugPanel>();
		Frames(1);
		DerivedCollectionManager collections = Game.Player.GetComponent<DerivedCollectionManager>();
		DerivedCollection vehicles = collections.m_collections[0];
		DerivedCollectionItem micro = vehicles.GetItemByName("Micro");
		Assert.True(micro.IsLocked);

		// The debug section opens the collection and its toggle unlocks the first item; only unlocked items fill a
		// box, whatever rarity is rolled.
		Press("Vehicles");
		Press("  ");
		Assert.False(micro.IsLocked);
		Random.InitState(8);
		collections.AwardItem(0);
		collections.AwardItem(1);
		collections.OpenReward();
		int first = micro.Quantity;
		collections.OpenReward();

		Assert.Contains(first, new[] { 2, 6, 7, 8 });
		Assert.Contains(micro.Quantity - first, new[] { 3, 9, 10, 11, 12 });
		Assert.Equal(micro.Quantity >= 10 ? 3 : micro.Quantity >= 5 ? 2 : 1, micro.Level);
		Assert.StartsWith("<color=#FFFFFFFF>Micro x" + (micro.Quantity - first) + " - Lvl" + micro.Level, collections.PreviousReward.ToString());
		Assert.Equal(0, vehicles.GetItemByName("Buggy").Quantity);

		// A vehicle item raised to a level (as the section's +1 does) unlocks the truck of its name; locking the item
		// locks the truck again.
		DerivedCollectionItem buggy = vehicles.GetItemByID("VEHICLE_BUGGY");
		buggy.Award(1);
		Assert.True(Game.TruckLibrary.GetTruck("Buggy").IsUnlocked);
		buggy.Lock();
		Assert.False(Game.TruckLibrary.GetTruck("Buggy").IsUnlocked);

		// Its +10 stops at the last threshold, the most of an item that is kept.
		Press("+10");
		Assert.Equal(10, micro.Quantity);
		Assert.True(micro.IsMaxLevel);
		Press("Treasure");
		Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));

		// The next launch reads the quantities back, with their levels.
		Boot.Restart();
		micro = Game.Player.GetComponent<DerivedCollectionManager>().m_collections[0].GetItemByName("Micro");
		Assert.Equal(10, micro.Quantity);
		Assert.False(micro.IsLocked);
		Assert.Equal(3, micro.Level);
	}
}
