// Stand-in for Promotion (the maker's SDK: one campaign of the cross-promotion server): it holds what the server sent and reports views and clicks back to it through ZalnoviaPromo.
using System;
using System.Collections.Generic;

/// <summary>
/// A promotion as the cross-promotion server describes it. Views and clicks are reported to the
/// server; each report tells its caller whether it got through.
/// </summary>
[Serializable]
public class Promotion
{
	public string id { get; set; }
	public string name { get; set; }
	public string assetUrl { get; set; }
	public ZalnoviaPromo.PromotionAsset promoBehaviour { get; set; }
	public ZalnoviaPromo.PromotionType promoType { get; set; }
	public string storeUrl { get; set; }
	public bool displayButton { get; set; }
	public string buttonText { get; set; }
	public int minimumImpressionSeconds { get; set; }
	public int maxImpressions { get; set; }

	/// <summary>
	/// The store address of the promoted game.
	/// </summary>
	public string GetStoreUrl()
	{
		return storeUrl;
	}

	public void Viewed(Action<bool> complete)
	{
		Report("Viewed", complete);
	}

	public void Clicked(Action<bool> complete)
	{
		Report("Clicked", complete);
	}

	public void ViewedAndClicked(Action<bool> complete)
	{
		Report("ViewedAndClicked", complete);
	}

	private void Report(string endPoint, Action<bool> complete)
	{
		Dictionary<string, object> payload = new Dictionary<string, object> { { "id", id } };
		ZalnoviaPromo.Get.Send(endPoint, payload,
			(IDictionary<string, object> response) =>
			{
				if (complete != null)
				{
					complete(true);
				}
			},
			(int statusCode, string message) =>
			{
				if (complete != null)
				{
					complete(false);
				}
			});
	}
}
