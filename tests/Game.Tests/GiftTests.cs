using UnityEngine;
using Xunit;

public class GiftTests : SceneTest
{
	[Fact]
	public void GiftDataGivesEachGiftsTimeCurrenciesNextIndexAndRewardString()
	{
		GiftData gifts = Resources.Load<GiftData>("Gifts/GiftData");

		Assert.Equal(300, gifts.GetTime(0));
		Assert.Equal(50, gifts.GetCurrency(0, "MicroCoins"));
		// A cell left empty has no amount: it counts as none.
		Assert.Equal(0, gifts.GetCurrency(0, "Premium"));
		Assert.Equal("MicroCoins", gifts.GetItem(-1).GetSoftCurrency.Name);
		Assert.Null(gifts.GetItem(1).GetSoftCurrency);
		Assert.Equal(1, gifts.GetNextIndex(0));
		// The last gift repeats; past the end there is no gift.
		Assert.Equal(2, gifts.GetNextIndex(2));
		Assert.Null(gifts.GetItem(3));
		Assert.Equal(0, gifts.GetTime(3));

		Assert.Equal("50 Micro[", gifts.GetItem(0).GetRewardString());
		Assert.Equal("200 BuggyCoins, 10 Premium", gifts.GetItem(2).GetRewardString(false));
	}
}
