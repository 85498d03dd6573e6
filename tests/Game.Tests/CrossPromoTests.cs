/*
 * Tests cross-promotion against a scripted server. Serve installs a ZalnoviaPromo handler that
 * records every endpoint, answers Get requests with one promotion for the given asset URL and
 * behaviour, and acknowledges report calls with an empty reply. Assets are files in a temp folder
 * made for each test instance and addressed by file URI. The constructor and Dispose clear the
 * static dispatch cache and active asset requests, which would otherwise carry one test's
 * promotions into the next.
 */
using System.Collections.Generic;
using System.IO;
using ElteRex;
using ElteRex.ElteRex_Private;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CrossPromoTests : SceneTest
{
	readonly List<string> m_calls = new List<string>();
	/// <summary>
	/// A unique folder for each test instance, so runs do not share asset files. Dispose deletes it
	/// with everything in it.
	/// </summary>
	readonly string m_folder = Path.Combine(Path.GetTempPath(), "promo-" + System.Guid.NewGuid().ToString("N"));

	public CrossPromoTests()
	{
		Containers.dispatchCache.Clear();
		Containers.activeAssetRequests.Clear();
		Directory.CreateDirectory(m_folder);
	}

	public override void Dispose()
	{
		ZalnoviaPromo.Handler = null;
		Containers.dispatchCache.Clear();
		Containers.activeAssetRequests.Clear();
		Directory.Delete(m_folder, true);
		base.Dispose();
	}

	/// <summary>Plays the promotion server: each promotion request gets the promotion with this asset; reports succeed.</summary>
	internal void Serve(string assetUrl, string behaviour = "StaticImage")
	{
		ZalnoviaPromo.Handler = request =>
		{
			m_calls.Add(request.EndPoint);
			// Only endpoints that start with Get fetch a promotion; report calls such as Viewed
			// and Clicked just get an empty success.
			if (!request.EndPoint.StartsWith("Get"))
			{
				request.Succeed(new Dictionary<string, object>());
				return;
			}
			// The impressions value becomes the campaign's NumberOfUserImpressions, and buttonText
			// is the label the inbox popup shows.
			request.Succeed(new Dictionary<string, object>
			{
				{ "promotion", new Dictionary<string, object>
					{
						{ "id", "p1" }, { "name", "Racer" }, { "assetUrl", assetUrl }, { "promoBehaviour", behaviour },
						{ "storeUrl", "market://details?id=racer" }, { "displayButton", true }, { "buttonText", "Get it" },
						{ "minimumImpressionSeconds", 2 }
					}
				},
				{ "impressions", 3 }
			});
		};
	}

	internal string ImageUrl()
	{
		string file = Path.Combine(m_folder, "promo.png");
		// A 4 by 2 texture encoded as PNG; the popup test checks that the loaded width is 4.
		File.WriteAllBytes(file, new Texture2D(4, 2).EncodeToPNG());
		// A file URI lets the asset download read straight from local disk.
		return new System.Uri(file).AbsoluteUri;
	}

	/// <summary>Boots with the promotion server on line; the boot's inbox request gets its campaign, which shows the main screen's inbox button. Its tap opens the inbox popup.</summary>
	UICrossPromoPopup BootAndOpenInbox(string assetUrl, string behaviour)
	{
		Serve(assetUrl, behaviour);
		Boot.Start();
		UIMainMenu main = FrontEndTests.Shown<UIMainMenu>();
		// The inbox button shows only after the boot's promotion request completes, so up to ten
		// frames are allowed for it.
		Assert.True(FramesUntil(() => main.transform.Find("InboxButton").gameObject.activeSelf, 10));
		FrontEndTests.Tap(main, "InboxButton");
		return FrontEndTests.Shown<UICrossPromoPopup>();
	}

	static void ClickPromotion(UICrossPromoPopup popup)
	{
		// Sends the click straight to the media player with a pointer event, without a raycast.
		popup.GetComponentInChildren<ZalnoviaMediaPlayer>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	[Fact]
	public void InboxPopupShowsTheImageReportsTheImpressionAndTheClickAndOpensTheStore()
	{
		UICrossPromoPopup popup = BootAndOpenInbox(ImageUrl(), "StaticImage");

		Assert.Equal(4, popup.GetComponentInChildren<RawImage>().texture.width);
		Assert.Equal("Get it", popup.GetComponentInChildren<ZalnoviaText>().text);
		ClickPromotion(popup);

		// One Get, then Viewed, then Clicked: the impression is reported before the click.
		Assert.Equal(new[] { "GetVideoOrImagePromotion", "Viewed", "Clicked" }, m_calls);
		Assert.Contains("Log: OpenURL market://details?id=racer", m_log);
		// The click consumes the inbox request that was dispatched.
		Assert.Equal(PromotionRequestState.Consumed, ZalnoviaPromo.Get.GetDispatchedPromotionRequest(PromotionContext.Button, "InboxMessage").State);
		Assert.False(popup.IsOpen);
	}

	[Fact]
	public void VideoMutesTheGameUntilClosedAndCountsItsImpressionAfterItsSecondsOrWithAnEarlyClick()
	{
		string video = Path.Combine(m_folder, "promo.mp4");
		File.WriteAllBytes(video, new byte[16]);
		UICrossPromoPopup popup = BootAndOpenInbox(new System.Uri(video).AbsoluteUri, "Video");
		// While the video plays the music volume is 0, and closing the popup brings it back to 1.
		Assert.Equal(0f, Game.Settings.MusicVolume);
		Assert.True(popup.GetComponentInChildren<ZalnoviaMediaPlayer>().IsPlaying);
		Frames(150);
		Assert.Equal("Viewed", m_calls[m_calls.Count - 1]);
		ConnectionTests.Press(popup, "CloseButton");
		Assert.Equal(1f, Game.Settings.MusicVolume);

		m_calls.Clear();
		// A second popup is built straight from the resource. The calls list afterwards shows no
		// new Get, so it uses the promotion already fetched.
		popup = Object.Instantiate(Resources.Load<GameObject>("UI/CrossPromoPopup"), Game.ScreenManager.transform).GetComponent<UICrossPromoPopup>();
		popup.Open();
		Frames(60);
		ClickPromotion(popup);
		Frames(120);
		// A click before the impression's minimum seconds have passed gives one combined
		// ViewedAndClicked report instead of two separate ones.
		Assert.Equal(new[] { "ViewedAndClicked" }, m_calls);
		Assert.Equal(1f, Game.Settings.SfxVolume);

		// With the video file deleted, the popup closes by itself, reports nothing and leaves the
		// music volume at 1.
		File.Delete(video);
		popup = Object.Instantiate(Resources.Load<GameObject>("UI/CrossPromoPopup"), Game.ScreenManager.transform).GetComponent<UICrossPromoPopup>();
		popup.Open();
		Frames(150);
		Assert.False(popup.IsOpen);
		Assert.Equal(new[] { "ViewedAndClicked" }, m_calls);
		Assert.Equal(1f, Game.Settings.MusicVolume);
	}

	[Fact]
	public void RequestIsDispatchedAndCompletesWithACampaignOnceItsAssetIsOnDisk()
	{
		string url = ImageUrl();
		Serve(url);
		List<bool> completions = new List<bool>();
		bool assetOnDiskAtCompletion = false;

		CrossPromoRequest request = new CrossPromoRequest(PromotionContext.Button, "InboxMessage", hasCampaign =>
		{
			completions.Add(hasCampaign);
			// Checked inside the callback, so it proves the asset was on disk before completion
			// was reported.
			assetOnDiskAtCompletion = File.Exists(Helpers.GetFullPathForUrl(url));
		});
		Assert.True(FramesUntil(() => completions.Count > 0, 10));

		Assert.Equal(new[] { "GetVideoOrImagePromotion" }, m_calls);
		Assert.Equal(new[] { true }, completions);
		Assert.True(assetOnDiskAtCompletion);
		// The cached copy holds the same bytes as the source file.
		Assert.Equal(File.ReadAllBytes(new System.Uri(url).LocalPath), File.ReadAllBytes(Helpers.GetFullPathForUrl(url)));
		Assert.Equal("Racer", request.Campaign.Name);
		Assert.Equal(ZalnoviaPromo.PromotionAsset.StaticImage, request.Campaign.CreativeType);
		Assert.Equal(3, request.Campaign.NumberOfUserImpressions);
		// A second request with the same context and name already has its campaign, and the single
		// server call shows it was served from the dispatch cache.
		Assert.True(new CrossPromoRequest(PromotionContext.Button, "InboxMessage").HasCampaign);
		Assert.Single(m_calls);
	}

	[Fact]
	public void FailedDownloadCompletesTheRequestWithoutACampaign()
	{
		foreach (string behaviour in new[] { "StaticImage", "Video" })
		{
			Containers.dispatchCache.Clear();
			// Hosts under the .invalid top-level domain never resolve, so the download fails.
			Serve("http://promo.invalid/racer." + (behaviour == "Video" ? "mp4" : "png"), behaviour);
			List<bool> completions = new List<bool>();

			CrossPromoRequest request = new CrossPromoRequest(PromotionContext.Button, behaviour, completions.Add);
			Frames(3);

			Assert.Equal(new[] { false }, completions);
			Assert.False(request.HasCampaign);
		}
	}

	[Fact]
	public void RequestCacheWrittenToDiskIsReadBackAndAskedAgain()
	{
		Serve(ImageUrl());
		new CrossPromoRequest(PromotionContext.Boot, "Splash");
		Frames(2);
		string file = Path.Combine(m_folder, "requests");
		// The cache file is written into the temp folder and is removed with it in Dispose.
		ZalnoviaPromo.Get.WriteRequestDispatchCacheToDisk(file);
		Containers.dispatchCache.Clear();
		m_calls.Clear();

		Assert.True(ZalnoviaPromo.Get.HasRequestDispatchCacheOnDisk(file));
		ZalnoviaPromo.Get.ReplaceRequestDispatchCacheWithThatFromDisk(file);
		PromotionRequest cached = ZalnoviaPromo.Get.GetDispatchedPromotionRequest(PromotionContext.Boot, "Splash");
		// The request read back keeps its ReturnedSuccess state and the promotion from the
		// response.
		Assert.Equal(PromotionRequestState.ReturnedSuccess, cached.State);
		Assert.Equal("Racer", cached.ResponseObject.promotion.name);

		// Invalidating successful requests makes the next Boot/Splash request ask the server
		// again, this time through the static-image endpoint.
		ZalnoviaPromo.Get.InvalidatePromotionRequests(new[] { PromotionRequestState.ReturnedSuccess });
		new CrossPromoRequest(PromotionContext.Boot, "Splash");
		Assert.Equal(new[] { "GetStaticImagePromotion" }, m_calls);
	}
}
