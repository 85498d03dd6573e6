using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Zalnovia;

public class SaveConflictTests : SceneTest
{
	public override void Dispose()
	{
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	static string Text(Component popup, string path)
	{
		return popup.transform.Find(path).GetComponent<ZalnoviaText>().text;
	}

	/// <summary>Opens the conflict popup over the screens, as the screen manager makes a popup.</summary>
	static UIConflictPopup OpenPopup(Save local, Save cloud)
	{
		UIConflictPopup popup = Object.Instantiate(Resources.Load<GameObject>("UI/ConflictPopup"), Game.ScreenManager.transform).GetComponent<UIConflictPopup>();
		popup.RefreshContent(new UIConflictPopup.Data(local, cloud));
		popup.Open();
		return popup;
	}

	[Fact]
	public void ConflictPopupComparesTheSavesAndUseCloudOrUseLocalResolvesTheConflict()
	{
		Boot.Start();
		List<JObject> sent = new List<JObject>();
		JObject cloudSave = null;
		ZalnoviaBackend.Connected = true;
		ZalnoviaBackend.Handler = request =>
		{
			JObject save = JObject.Parse((string)request.Payload["save"]);
			sent.Add(new JObject { { "revision", (int)request.Payload["revision"] }, { "metres", save["m_metresTravelled"] } });
			save["m_metresTravelled"] = 5000;
			save["m_stages"] = new JObject { { "1", new JObject { { "m_isUnlocked", true } } }, { "2", new JObject { { "m_isUnlocked", true } } } };
			cloudSave = save;
			request.Succeed(new Dictionary<string, object> { { "conflict", new Dictionary<string, object> { { "save", save.ToString() }, { "revision", 7 } } } });
		};
		Save local = ZalnoviaSaveManager<Save>.Current;
		local.m_metresTravelled = 120;
		ZalnoviaSaveManager<Save>.SaveServer();

		UIConflictPopup popup = OpenPopup(local, cloudSave.ToObject<Save>());
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("120", Text(popup, "Local/Metres"));
		Assert.Equal("5000", Text(popup, "Cloud/Metres"));
		Assert.Equal("2", Text(popup, "Cloud/Levels"));
		Assert.Equal(local.CountNumTrucksUnlocked().ToString(), Text(popup, "Local/Vehicles"));

		ConnectionTests.Press(popup, "UseCloudButton");
		Assert.False(popup.IsOpen);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(5000, ZalnoviaSaveManager<Save>.Current.m_metresTravelled);
		Assert.Equal(2, ZalnoviaSaveManager<Save>.Current.CountNumLevelsUnlocked());

		ZalnoviaSaveManager<Save>.Current.m_metresTravelled = 6000;
		ZalnoviaSaveManager<Save>.SaveServer();
		popup = OpenPopup(ZalnoviaSaveManager<Save>.Current, cloudSave.ToObject<Save>());
		ZalnoviaBackend.Handler = request =>
		{
			sent.Add(new JObject { { "revision", (int)request.Payload["revision"] }, { "metres", JObject.Parse((string)request.Payload["save"])["m_metresTravelled"] } });
			request.Succeed(new Dictionary<string, object> { { "revision", 8 } });
		};
		ConnectionTests.Press(popup, "UseLocalButton");

		Assert.Equal(6000, ZalnoviaSaveManager<Save>.Current.m_metresTravelled);
		Assert.Equal("[{\"revision\":0,\"metres\":120},{\"revision\":7,\"metres\":6000},{\"revision\":7,\"metres\":6000}]", JsonConvert.SerializeObject(sent));
	}
}
