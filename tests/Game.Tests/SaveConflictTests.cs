using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Zalnovia;

public class SaveConflictTests : SceneTest
{
	readonly List<JObject> m_sent = new List<JObject>();

	static string Text(Component popup, string path)
	{
		return popup.transform.Find(path).GetComponent<ZalnoviaText>().text;
	}

	/// <summary>
	/// A new install races 40 metres off line, then goes on line, signed in to an account whose server save (revision 7)
	/// has 5000 metres, the Buggy and the second stage: the save made signed out follows the login, is answered with that
	/// save as a conflict, and the conflict popup shows both under its labels.
	/// </summary>
	UIConflictPopup BootIntoConflict(TestServer server)
	{
		ZalnoviaBackend.Connected = false;
		Race.Click(Race.CrashAt(Race.Open(), 40f), "Continue");
		server.m_answers["api/user/save"] = request =>
		{
			JObject save = JObject.Parse((string)request.Payload["save"]);
			m_sent.Add(new JObject { { "revision", (int)request.Payload["revision"] }, { "save", save } });
			if ((int)request.Payload["revision"] == 7)
			{
				return new Dictionary<string, object> { { "revision", 8 } };
			}
			JObject cloud = (JObject)save.DeepClone();
			cloud["m_metresTravelled"] = 5000;
			cloud["m_trucks"]["Buggy"]["m_isUnlocked"] = true;
			cloud["m_stages"]["2"]["m_isUnlocked"] = true;
			return new Dictionary<string, object> { { "conflict", new Dictionary<string, object> { { "save", cloud.ToString() }, { "revision", 7 } } } };
		};
		ZalnoviaBackend.Connected = true;
		Assert.True(FramesUntil(() => Game.ScreenManager.IsPopupOpen(PopupNames.ConflictPopup)));
		Assert.Equal(new[] { LoginManager.k_loginEndPoint, "api/user/save" }, server.EndPoints.Take(2));
		UIConflictPopup popup = Game.ScreenManager.GetComponentInChildren<UIConflictPopup>();
		Frames(20);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(new[] { "Save conflict", "Keep this device's", "Keep the online one" }, new[] { Text(popup, "Title"), Text(popup, "UseLocalButton/Text"), Text(popup, "UseCloudButton/Text") });
		Assert.Equal(new[] { "40", "1", "1" }, new[] { Text(popup, "Local/Metres"), Text(popup, "Local/Levels"), Text(popup, "Local/Vehicles") });
		Assert.Equal(new[] { "5000", "2", "2" }, new[] { Text(popup, "Cloud/Metres"), Text(popup, "Cloud/Levels"), Text(popup, "Cloud/Vehicles") });
		return popup;
	}

	[Fact]
	public void UseCloudTakesTheServersSaveIntoTheGarageAndStages()
	{
		using (TestServer server = new TestServer(new Dictionary<string, object>()))
		{
			UIConflictPopup popup = BootIntoConflict(server);
			TestServer.Click(popup.transform.Find("UseCloudButton"));
			Frames();

			Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.ConflictPopup));
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(5000, ZalnoviaSaveManager<Save>.Current.m_metresTravelled);
			Assert.True(Game.SetLibrary.FindStageById(2).IsUnlocked);
			Assert.True(Game.TruckLibrary.GetTruck("Buggy").IsUnlocked);
			EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
			Frames();
			Component garage = Game.ScreenManager.CurrentScreen;
			TestServer.Click(garage.transform.Find("NextButton"));
			Assert.Equal("Buggy", Game.Player.LastPreviewedTruck.Name);
			Assert.False(garage.transform.Find("LockedPanel").gameObject.activeSelf);
			TestServer.Click(Game.ScreenManager.GetComponentInChildren<UITopBar>().transform.Find("LevelsButton"));
			Assert.False(Game.ScreenManager.CurrentScreen.GetComponentsInChildren<UILevelSelectScrollerItem>()[1].transform.Find("Locked").gameObject.activeSelf);
		}
	}

	[Fact]
	public void UseLocalKeepsTheDevicesProgressAndSendsItOverTheServersRevision()
	{
		using (TestServer server = new TestServer(new Dictionary<string, object>()))
		{
			UIConflictPopup popup = BootIntoConflict(server);
			ZalnoviaSaveManager<Save>.Current.m_metresTravelled = 120;
			TestServer.Click(popup.transform.Find("UseLocalButton"));
			Frames();

			Assert.Equal(120, ZalnoviaSaveManager<Save>.Current.m_metresTravelled);
			Assert.False(Game.TruckLibrary.GetTruck("Buggy").IsUnlocked);
			Assert.Equal(7, (int)m_sent.Last()["revision"]);
			Assert.Equal(120, (int)m_sent.Last()["save"]["m_metresTravelled"]);
		}
	}

	[Fact]
	public void ANewInstallSignedInTakesTheStoredProfileAndAPlayedOneKeepsItsOwn()
	{
		Dictionary<string, object> profile = new Dictionary<string, object> { { "Currency_MicroCoins", 500L } };
		using (TestServer server = new TestServer(new Dictionary<string, object> { { "profile", profile }, { "hardCurrency1", 50 } }))
		{
			Boot.Start();
			Assert.True(FramesUntil(() => Game.LoginManager.HasSynced));
			Assert.Equal(500, Game.Currency.GetBalance("MicroCoins"));
			Assert.Equal(50, Game.Currency.GetBalance("Premium"));

			Game.Currency.SetBalance(new Currency.Amount("MicroCoins", 20));
			Game.LoginManager.SyncServer();
			Frames();
			Assert.Equal(20, Game.Currency.GetBalance("MicroCoins"));
		}
	}

	[Fact]
	public void AnOfflineBootAsksNothingOfTheServerUntilSignedIn()
	{
		Boot.Start();
		Frames(700);
		Assert.DoesNotContain(m_log, line => line.Contains("NetworkRequest"));
	}
}
