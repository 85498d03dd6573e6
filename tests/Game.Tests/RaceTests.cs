using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A stage's track built from its sections, and the race on it: start, checkpoints, respawn, finish, quit, pickups.</summary>
public class RaceTests : SceneTest
{
	static T At<T>(float x) where T : Component
	{
		T found = Object.FindObjectsOfType<T>().FirstOrDefault(c => Mathf.Abs(c.transform.position.x - x) < 0.01f);
		Assert.True(found != null, typeof(T).Name + " at " + x);
		return found;
	}

	[Fact]
	public void TrackIsBuiltFromTheStagesSectionsWithEachPieceOnItsSection()
	{
		Boot.Start();
		Level level = Game.Level;

		// Countryside: a rope bridge of 13 planks a lane over the ravine from 50 to 62, fixed at both ends.
		RopeBridgeSection[] planks = Object.FindObjectsOfType<RopeBridgeSection>().Where(p => p.transform.position.z < 0f).OrderBy(p => p.transform.position.x).ToArray();
		Assert.Equal(13, planks.Length);
		Assert.Equal(50.15f, planks[0].transform.position.x, 3);
		Assert.Equal(61.85f, planks[12].transform.position.x, 3);
		Assert.True(planks[0].m_rigidbody.isKinematic && planks[12].m_rigidbody.isKinematic && !planks[6].m_rigidbody.isKinematic);
		// Four hills share three hill parts: the fourth (from 122) is built once the truck reaches the third.
		EdgeCollider2D[] hills = Object.FindObjectsOfType<EdgeCollider2D>().Where(c => c.name == "TropicalHillColliderPlayer").ToArray();
		Assert.Equal(new[] { 0f, 30f, 82f }, hills.Select(c => c.points[0].x).OrderBy(x => x));
		Race.DriveTo(90f);
		Frames(1);
		Assert.Equal(new[] { 30f, 82f, 122f }, hills.Select(c => c.points[0].x).OrderBy(x => x));
		Assert.Equal(level.LevelSections[6].EdgePoints, hills.First(c => c.points[0].x == 122f).points);

		level = Race.Load(1);
		// Quarry: each section starts where the one before ends, and the race ends at the finish line.
		for (int i = 1; i < level.LevelSections.Count; ++i)
		{
			Assert.Equal(level.LevelSections[i - 1].EndPos, level.LevelSections[i].StartPos);
		}
		Assert.Equal(398f, level.GetLevelDistance());
		At<StartlineSection>(0f);
		At<FinishLineSection>(398f);
		// Five crumble pieces a lane over the ravine from 20 to 30, and a platform bridge of its width.
		Assert.Equal(new[] { 21.12f, 23.06f, 25f, 26.94f, 28.88f }, Object.FindObjectsOfType<CrumbleBridgeSection>().Where(p => p.transform.position.z > 0f).Select(p => (float)System.Math.Round(p.transform.position.x, 2)).OrderBy(x => x));
		Assert.Equal(9.85f, At<PlatformBridgeSection>(50f).m_end.transform.localPosition.x, 3);
		DrawBridgeSection drawbridge = At<DrawBridgeSection>(60f);
		Assert.True(drawbridge.m_startOpen);
		LoopSection loop = At<LoopSection>(80f);
		Assert.Equal(new Vector3(120f, 0f, 0f), loop.EndPos);
		At<FlipFlapSection>(120f);
		Assert.NotNull(level.LevelSections[7].transform.Find("Switchback"));
		At<SeeSawSection>(170f);
		At<SeeSawSmashSection>(190f);
		At<WreckingBallSection>(210f);
		At<DoorDropSection>(230f);
		At<PowerPulleySection>(250f);
		Assert.Equal(8f, At<BoulderBashSection>(270f).m_end.transform.localPosition.x);
		At<CarCrushingSection>(278f);
		Assert.Equal(8f, At<BoosterSection>(348f).BoostForce);
		Assert.Same(level.LevelSections[17], At<BoosterBehaviour>(348f).m_parentSction);

		// Pickups near the truck are placed in its lane; the props further on wait switched off.
		Assert.Equal(new[] { 8f, 12f }, Object.FindObjectsOfType<CoinObject>().Select(c => c.transform.position.x).OrderBy(x => x));
		Assert.Empty(Object.FindObjectsOfType<FuelObject>());
		PropObject fan = At<PropObject>(388f);
		Assert.Equal(new Vector3(388f, 9f, -3.9f), fan.transform.position);
		Race.DriveTo(360f);
		Frames(1);
		Assert.Equal(new Vector3(383f, 12f, -3.9f), Object.FindObjectOfType<FuelObject>().transform.position);
	}

	[Fact]
	public void FirstPedalStartsTheRaceARespawnReturnsToTheLastCheckpointAndTheFinishRecordsTheRun()
	{
		UIRaceScreen hud = Race.Open();
		Level level = Game.Level;
		StageInfo stage = level.StageInfo;
		Frames(10);
		Assert.False(level.HasRaceStarted);
		Assert.False(level.PlayerRaceRecorder.enabled);

		Race.Hold(hud, "Gas");
		Frames(1);
		Assert.True(level.HasRaceStarted);
		Assert.True(Race.Truck.RightInput);
		Assert.True(level.PlayerRaceRecorder.enabled);
		Assert.True(Game.CloudProfileManager.SyncPaused);

		// Past the checkpoint section (62 to 82), a crash puts the truck back on its middle and it waits for the pedal.
		Race.DriveTo(70f);
		Frames(2);
		Assert.Same(level.LevelSections[3], level.FurthestCheckpointPassed);
		Race.Hold(hud, "Gas", false);
		Race.Truck.TriggerOutOfFuelDeath();
		UIRespawn respawn = Race.Popup<UIRespawn>();
		Game.Currency.AddToBalance(new Currency.Amount("Premium", 10));
		Race.Click(respawn, "BuyRespawn");
		Assert.False(Race.Truck.IsDead);
		Assert.Equal(72f, Race.Truck.PlayerPosition);
		Assert.Equal(1, level.NumRespawns);
		Assert.True(level.IsWaitingForRespawnStart);
		float time = level.RaceTime;
		Frames(30);
		Assert.Equal(time, level.RaceTime);
		Race.Hold(hud, "Gas");
		Frames(2);
		Assert.False(level.IsWaitingForRespawnStart);
		Assert.True(level.RaceTime > time);

		// Over the finish line: the run is the personal best and the ghost to race next, and the next stage can unlock.
		Assert.Null(Game.SetLibrary.GetPendingStageUnlock());
		Race.DriveTo(153f);
		Assert.True(FramesUntil(() => Game.ScreenManager.CurrentScreen is UIResultsSP));
		Assert.False(level.PlayerRaceRecorder.enabled);
		Assert.False(Game.CloudProfileManager.SyncPaused);
		Assert.True(stage.IsCompleted);
		Assert.Equal(1, stage.Runs);
		Assert.True(Race.Truck.HasSetNewRecord);
		Assert.Same(Game.SetLibrary.Stages[1], Game.SetLibrary.GetPendingStageUnlock());
		ReplayDescription ghost = Game.ReplayManager.GetGhostReplay(stage.m_id);
		Assert.Equal(152, ghost.distanceCovered);
		Assert.Equal(level.RaceTime, ghost.timeTaken);
		Assert.Equal("Micro", RaceRecorder.ExtractData(ghost.ghostData, false).m_truckType);
	}

	[Fact]
	public void CoinsPayTheTruckUnlessFullyUpgradedTheMagnetPullsThemAndFuelRefills()
	{
		UIRaceScreen hud = Race.Open();
		Level level = Game.Level;
		Race.Hold(hud, "Gas");
		Frames(1);
		Collider2D truck = Race.Truck.TransformNear.GetComponent<Collider2D>();
		Truck micro = Game.Player.LoadedTruck;

		CoinObject coin = At<CoinObject>(10f);
		coin.SendMessage("OnTriggerEnter2D", truck);
		coin.SendMessage("OnTriggerEnter2D", truck);
		Assert.Equal(1, Game.Currency.GetBalance(micro.CurrencyName));
		Assert.Equal(1, level.NormalCurrencyCollected);

		// The truck's shell starts the pull; the coin flies to the chassis, faster and faster.
		micro.HasCoinMagnet = true;
		CoinObject next = At<CoinObject>(14f);
		next.SendMessage("OnTriggerEnter2D", Race.Truck.m_artShell.GetComponent<Collider2D>());
		float before = Vector3.Distance(next.transform.position, Race.Truck.TransformNear.position);
		Frames(10);
		Assert.True(Vector3.Distance(next.transform.position, Race.Truck.TransformNear.position) < before - 1f);
		Assert.Equal(1, Game.Currency.GetBalance(micro.CurrencyName));

		// A fully upgraded truck still counts the coins of the run, but is paid none.
		for (Truck.UpgradePart part = Truck.UpgradePart.Speed; part < Truck.UpgradePart.None; ++part)
		{
			micro.DebugSetUpgradeLevel(part, micro.MaxUpgradeLevel);
		}
		Assert.True(micro.IsAtMaxUpgrades);
		next.SendMessage("OnTriggerEnter2D", truck);
		Assert.Equal(1, Game.Currency.GetBalance(micro.CurrencyName));
		Assert.Equal(2, level.NormalCurrencyCollected);

		// Fuel fills the tank and is gone.
		Race.DriveTo(35f);
		Frames(120);
		Assert.True(Race.Truck.FuelLevel < 1f);
		FuelObject fuel = Object.FindObjectOfType<FuelObject>();
		fuel.SendMessage("OnTriggerEnter2D", truck);
		Assert.Equal(1f, Race.Truck.FuelLevel);
		Assert.False(fuel.gameObject.activeSelf);
	}

	[Fact]
	public void PropsBreakExplodeAndBlowByTheirTrucksScales()
	{
		Boot.Start();
		Collider2D truck = Race.Truck.TransformNear.GetComponent<Collider2D>();
		Game.Player.LoadedTruck.PropWindForceScale = 1.5f;

		// Countryside's log breaks under a hit of more than its break force of 10.
		Race.DriveTo(130f);
		Frames(1);
		PropObject log = At<PropObject>(137f);
		MeshRenderer logMesh = log.m_master.GetComponentInChildren<MeshRenderer>();
		Assert.True(logMesh.enabled);
		log.m_master.SendMessage("OnCollisionEnter2D", ObstacleTests.Hit(truck, new Vector2(-9f, 0f)));
		Frames(1, Time.fixedDeltaTime);
		Assert.True(logMesh.enabled);
		log.m_master.SendMessage("OnCollisionEnter2D", ObstacleTests.Hit(truck, new Vector2(-11f, 0f)));
		Frames(1, Time.fixedDeltaTime);
		Assert.False(logMesh.enabled);

		Race.Load(1);
		// Each lane's start-line explosive collides with its own lane's truck.
		PropObject[] startline = Object.FindObjectsOfType<PropObject>().Where(p => p.name.StartsWith("PropExplosiveStartline")).OrderBy(p => p.transform.position.z).ToArray();
		Assert.Equal(LayerMask.NameToLayer("Player Only"), startline[0].m_master.gameObject.layer);
		Assert.Equal(LayerMask.NameToLayer("Opponent Only"), startline[1].m_master.gameObject.layer);

		// Quarry's fan blows 2 along 15, times the truck's wind scale for the truck's bodies.
		Race.DriveTo(360f);
		Frames(1);
		PropObject fan = At<PropObject>(388f);
		Assert.Equal(2f, fan.m_areaEffectorDefault.forceMagnitude);
		Assert.Equal(3f, fan.m_areaEffectorTruck.forceMagnitude);
		Assert.Equal(15f, fan.m_colliderTruck.size.x);

		// The incendiary waits for the truck to cross 10 before it, then blows up 2 s later and kills near it.
		PropObject bomb = At<PropObject>(376f);
		bool exploded = false;
		RouterSubscription listener = EventRouter.Global.Subscribe(FeedbackEventCode.PipeExplode, () => exploded = true);
		bomb.SendMessage("OnTriggerEnter2D", truck);
		Frames(110);
		Assert.False(exploded);
		Frames(15);
		listener.Dispose();
		Assert.True(exploded);
		PointEffector2D blast = bomb.GetComponentInChildren<PointEffector2D>();
		Assert.True(blast.enabled);
		Assert.Equal(10f, blast.forceMagnitude);
		Assert.True(bomb.transform.Find("DeathTrigger").GetComponent<Collider2D>().enabled);
		Frames(10);
		Assert.False(blast.enabled);
	}
}
