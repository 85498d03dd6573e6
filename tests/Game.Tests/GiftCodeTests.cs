/*
 * Checks that a gift code read from A/B test data can be redeemed only once, and that it stays
 * used after the gift-code object is destroyed and fetched again; a handler records each
 * successful redemption as "code=gift".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GiftCodeTests : SceneTest
{
	[Fact]
	public void ACodeFromTheABTestDataRedeemsOnceAcrossLaunches()
	{
		List<string> redeemed = new List<string>();
		Action<string, string> onRedeemed = (code, gift) => redeemed.Add(code + "=" + gift);
		ZalnoviaGiftCodes.GiftCodeRedeemed += onRedeemed;
		try
		{
			ZalnoviaGiftCodes codes = ZalnoviaGiftCodes.Get;
			ZalnoviaAnalytics.ReceiveABTestData(new Dictionary<string, object>
			{
				{ "GiftCode0_Code", "TRUCKS" }, { "GiftCode0_Gift", "Premium:50" },
				{ "GiftCode2_Code", "OLD" }, { "GiftCode2_Gift", "Premium:5" }, { "GiftCode2_Active", false },
				{ "GiftCode3_Code", "NOGIFT" }
			});

			Assert.True(codes.IsGiftCodeRedeemable("TRUCKS"));
			// "OLD" is marked inactive and "NOGIFT" has no gift, so neither gives a redeemable
			// code.
			Assert.False(codes.RedeemGiftCode("OLD"));
			Assert.Null(codes.GetGiftCode("NOGIFT"));
			Assert.True(codes.RedeemGiftCode("TRUCKS"));
			Assert.False(codes.RedeemGiftCode("TRUCKS"));

			// The next launch reads the code again from the A/B data and finds it used.
			UnityEngine.Object.DestroyImmediate(codes.gameObject);
			// Get is read again after the destroy and still refuses the code, so the used state
			// outlives the destroyed object.
			Assert.False(ZalnoviaGiftCodes.Get.RedeemGiftCode("TRUCKS"));
			Assert.Equal(new[] { "TRUCKS=Premium:50" }, redeemed);
		}
		finally
		{
			// Unsubscribing and sending empty A/B data keep this handler and these codes out of
			// later tests.
			ZalnoviaGiftCodes.GiftCodeRedeemed -= onRedeemed;
			ZalnoviaAnalytics.ReceiveABTestData(new Dictionary<string, object>());
		}
	}
}
