using System.Linq;
using UnityEngine;
using Xunit;

public class CollectionTests : SceneTest
{
	[Fact]
	public void BoxesFilledFromTheUnlockedItemsLevelThemAndADerivedItemUnlocksItsTruck()
	{
		Boot.Start();
		string[] sections = DebugPanelTests.Titles();
		Make<DebugPanel>();
		DerivedCollectionManager collections = Game.Player.GetComponent<DerivedCollectionManager>();
		DerivedCollection vehicles = collections.m_collections[0];
		DerivedCollectionItem micro = vehicles.GetItemByName("Micro");
		Assert.True(micro.IsLocked);

		// The debug section's toggle unlocks an item; only unlocked items fill a box, whatever rarity is rolled.
		micro.Unlock();
		collections.UpdateUnlockedItems();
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

		// The debug section's +1 on a vehicle item unlocks the truck of its name; locking the item locks it again.
		DerivedCollectionItem buggy = vehicles.GetItemByID("VEHICLE_BUGGY");
		buggy.Award(1);
		Assert.True(Game.TruckLibrary.GetTruck("Buggy").IsUnlocked);
		buggy.Lock();
		Assert.False(Game.TruckLibrary.GetTruck("Buggy").IsUnlocked);

		collections.m_collections.ForEach(c => c.ExpandDebug = true);
		Frames(2);
		Assert.Contains("Collections", DebugPanelTests.Titles());
		foreach (string title in DebugPanelTests.Titles().Except(sections))
		{
			DebugPanel.UnregisterSection(title);
		}
		Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));

		// The next launch reads the quantities back, with their levels.
		int quantity = micro.Quantity;
		Boot.Restart();
		micro = Game.Player.GetComponent<DerivedCollectionManager>().m_collections[0].GetItemByName("Micro");
		Assert.Equal(quantity, micro.Quantity);
		Assert.False(micro.IsLocked);
		Assert.Equal(micro.Quantity >= 10 ? 3 : micro.Quantity >= 5 ? 2 : 1, micro.Level);
	}
}
