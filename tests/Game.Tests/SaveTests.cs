using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class SaveTests : SceneTest
{
	public class TestSave : ZalnoviaSave
	{
		public int m_coins;
		public List<string> m_stages = new List<string> { "Countryside" };
		[SerializeField] private int m_hidden;
		public int Hidden { get { return m_hidden; } set { m_hidden = value; } }
	}

	public class TestSaveManager : ZalnoviaSaveManager<TestSave>
	{
	}

	public SaveTests()
	{
		ZalnoviaSaveManager<TestSave>.Create<TestSaveManager>();
		File.Delete(Path.Combine(Application.persistentDataPath, "test.json"));
	}

	public override void Dispose()
	{
		ZalnoviaBackend.Handler = null;
		ZalnoviaBackend.Connected = false;
		base.Dispose();
	}

	[Fact]
	public void SaveFileKeepsTheSaveAndABadFileIsRefused()
	{
		Assert.False(ZalnoviaSaveManager<TestSave>.HasSave("test"));
		ZalnoviaSaveManager<TestSave>.ResetLocal("test");
		Assert.True(ZalnoviaSaveManager<TestSave>.HasSave("test"));
		ZalnoviaSaveManager<TestSave>.Current.m_coins = 50;
		ZalnoviaSaveManager<TestSave>.Current.Hidden = 7;
		ZalnoviaSaveManager<TestSave>.SaveLocalAsync();
		ZalnoviaSaveManager<TestSave>.ResetLocal("other");

		Assert.True(ZalnoviaSaveManager<TestSave>.LoadlLocal("test"));
		TestSave loaded = ZalnoviaSaveManager<TestSave>.Current;
		Assert.Equal(50, loaded.m_coins);
		Assert.Equal(7, loaded.Hidden);
		Assert.Equal(new[] { "Countryside" }, loaded.m_stages);

		File.WriteAllText(Path.Combine(Application.persistentDataPath, "test.json"), "{ broken");
		Assert.False(ZalnoviaSaveManager<TestSave>.LoadlLocal("test"));
		Assert.Same(loaded, ZalnoviaSaveManager<TestSave>.Current);
	}

	[Fact]
	public void ServerConflictIsResolvedWithTheChosenSave()
	{
		List<IDictionary<string, object>> sent = new List<IDictionary<string, object>>();
		ZalnoviaSaveManager<TestSave>.ResetLocal("test");
		ZalnoviaSaveManager<TestSave>.Current.m_coins = 5;
		ZalnoviaBackend.Connected = true;
		int serverRevision = 3;
		ZalnoviaBackend.Handler = request =>
		{
			if (request.EndPoint == LoginManager.k_loginEndPoint)
			{
				request.Succeed(new Dictionary<string, object>());
				return;
			}
			sent.Add(request.Payload);
			if ((int)request.Payload["revision"] < serverRevision)
			{
				request.Succeed(new Dictionary<string, object> { { "conflict", new Dictionary<string, object> { { "save", "{\"m_coins\":900}" }, { "revision", serverRevision } } } });
				return;
			}
			request.Succeed(new Dictionary<string, object> { { "revision", ++serverRevision } });
		};
		// Signed out, the save is kept back until the sign-in sends it.
		ZalnoviaSaveManager<TestSave>.SaveServer();
		Assert.Empty(sent);
		Make<LoginManager>().SyncServer();
		ZalnoviaSaveManager<TestSave>.SavePendingServer();
		Assert.Equal(5, ZalnoviaSaveManager<TestSave>.Current.m_coins);
		ZalnoviaSaveManager<TestSave>.ResolveConflict(ZalnoviaSaveManager<TestSave>.ConflictResolution.TakeServer);
		Assert.True(ZalnoviaSaveManager<TestSave>.LoadlLocal("test"));
		Assert.Equal(900, ZalnoviaSaveManager<TestSave>.Current.m_coins);

		// Another device saved meanwhile; taking the local save sends it over the server's revision.
		serverRevision = 5;
		ZalnoviaSaveManager<TestSave>.Current.m_coins = 6;
		ZalnoviaSaveManager<TestSave>.SaveServer();
		ZalnoviaSaveManager<TestSave>.ResolveConflict(ZalnoviaSaveManager<TestSave>.ConflictResolution.TakeLocal);
		Assert.Equal(3, sent.Count);
		Assert.Equal(5, sent[2]["revision"]);
		Assert.Equal(6, (int)JObject.Parse((string)sent[2]["save"])["m_coins"]);
		Assert.Equal(6, serverRevision);
		Assert.Equal(6, ZalnoviaSaveManager<TestSave>.Current.m_coins);
		ZalnoviaSaveManager<TestSave>.ResolveConflict(ZalnoviaSaveManager<TestSave>.ConflictResolution.TakeLocal);
		Assert.Contains(m_log, line => line.Contains("no conflict to resolve"));
	}
}
