using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The truck controller on its own prefab, its ground detectors fed the contacts that the physics would report.</summary>
public class TruckControllerTests : SceneTest
{
	public override void Dispose()
	{
		ZalnoviaAnalytics.ReceiveABTestData(new Dictionary<string, object>());
		base.Dispose();
	}

	/// <summary>One physics step a frame.</summary>
	const float k_step = 0.02f;

	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	static TruckController Spawn(float x, float y)
	{
		TruckController truck = UnityEngine.Object.Instantiate(Resources.Load<TruckController>("MicroTruck"));
		truck.ResetPosition(new Vector2(x, y));
		return truck;
	}

	static Rigidbody2D Part(TruckController truck, string path)
	{
		return truck.transform.Find(path).GetComponent<Rigidbody2D>();
	}

	/// <summary>A collider of the level: on a layer, or tagged as a trigger the detectors know.</summary>
	static Collider2D Ground(string layer = "Hill Player", string tag = null)
	{
		GameObject ground = new GameObject(tag ?? layer) { layer = LayerMask.NameToLayer(layer) };
		if (tag != null)
		{
			ground.tag = tag;
		}
		BoxCollider2D box = ground.AddComponent<BoxCollider2D>();
		box.size = new Vector2(40f, 40f);
		return box;
	}

	/// <summary>The contact that the physics step reports to a part resting on the ground at the point.</summary>
	static void Touch(Rigidbody2D part, Collider2D ground, Vector2 point)
	{
		object contact = new ContactPoint2D();
		Set(contact, "m_Point", point);
		Set(contact, "m_Normal", Vector2.up);
		Collision2D collision = new Collision2D();
		Set(collision, "m_Collider", ground);
		Set(collision, "m_Contacts", new[] { (ContactPoint2D)contact });
		part.SendMessage("OnCollisionStay2D", collision);
	}

	[Fact]
	public void GasSpinsTheWheelsAndLiftsTheNoseInTheAirAndBurnsFuel()
	{
		TruckController truck = Spawn(0f, 5f);
		truck.m_throttleTime = 0.1f;
		Set(truck, "m_fuelBurnRate", 1f);
		Rigidbody2D rear = Part(truck, "RearWheel");

		// Gas: the wheels turn forward (clockwise) and, with nothing touching the ground, the chassis turns nose up.
		truck.RightInput = true;
		Frames(10, k_step);
		Assert.True(rear.angularVelocity < -100f);
		Assert.True(truck.RigidBodyNear.angularVelocity > 0f);
		Assert.Equal(0.8f, truck.FuelLevel, 3);

		// An empty tank stops the gas pulling; running out ends the run, until the truck is reset.
		Frames(45, k_step);
		Assert.Equal(0f, truck.FuelLevel);
		Frames(5, k_step);
		float spin = rear.angularVelocity;
		Frames(5, k_step);
		Assert.Equal(spin, rear.angularVelocity);
		Assert.True(truck.RightInput);
		truck.TriggerOutOfFuelDeath();
		Assert.True(truck.IsDead);
		Assert.Equal(Player.CauseOfDeath.NoFuel, truck.CauseOfDeath);
		Assert.False(truck.RightInput);
		truck.ResetPosition(new Vector2(0f, 5f));
		Assert.False(truck.IsDead);
		Assert.Equal(1f, truck.FuelLevel);
		truck.LeftInput = true;
		Frames(10, k_step);
		Assert.True(rear.angularVelocity > 100f);
	}

	[Fact]
	public void DetectorsTellGroundSurfaceAndWaterUnderEachPartAndTheDeathTriggersEndTheRun()
	{
		Boot.Start();
		LevelSection mud = Game.Level.LevelSections.First(section => section.m_surfaceType == LevelSection.SurfaceType.Mud);
		float x = (mud.m_startPos.x + mud.m_endPos.x) * 0.5f;
		TruckController truck = Spawn(x, 5f);
		truck.EnvironmentType = "Tropical";
		truck.m_mudFrictionScale = 0.6f;
		truck.m_waterPoolLinearDrag = 3f;
		truck.m_waterPoolBuoyancy = 8f;
		truck.WheelFriction = 1.5f;
		Rigidbody2D front = Part(truck, "FrontWheel"), rear = Part(truck, "RearWheel");
		GroundDetector rearDetector = rear.GetComponent<GroundDetector>();
		Collider2D hill = Ground();

		// The rear wheel lands spinning in the mud: grounded on the mud, slipping with mud thrown up; the front wheel is in the air.
		rear.angularVelocity = -720f;
		Touch(rear, hill, rear.position - new Vector2(0f, 0.45f));
		Frames(1, k_step);
		Assert.True(truck.IsRearWheelGrounded);
		Assert.False(truck.IsFrontWheelGrounded);
		Assert.Equal(0.9f, rear.GetComponent<Collider2D>().sharedMaterial.friction, 3);
		Assert.Equal(1.5f, front.GetComponent<Collider2D>().sharedMaterial.friction, 3);
		ParticleSystem mudSlip = rearDetector.WheelSlipParticlesMud[0];
		Assert.True(mudSlip.emission.enabled);
		Assert.Equal(3, mudSlip.particleCount);
		Assert.False(rearDetector.WheelSlipParticlesTarmac[0].emission.enabled);
		Assert.False(front.GetComponent<GroundDetector>().WheelSlipParticlesMud[0].emission.enabled);

		// In water the chassis takes the water's drag and is lifted by its depth.
		Collider2D water = Ground("Default", "Water");
		truck.RigidBodyNear.SendMessage("OnTriggerStay2D", water);
		Frames(1, k_step);
		Assert.Equal(3f, truck.RigidBodyNear.drag);
		Assert.True(truck.RigidBodyNear.velocity.y > 0f);

		// The mascot touching the ground ends the run; so do a ravine and an explosion.
		bool mascotHit = false;
		EventRouter.Global.Subscribe(FeedbackEventCode.MascotTrigger, () => mascotHit = true).AddTo(truck);
		Part(truck, "Near/MascotMount/Mascot").SendMessage("OnCollisionEnter2D", new Collision2D());
		Frames(1, k_step);
		Assert.Equal(Player.CauseOfDeath.Mascot, truck.CauseOfDeath);
		Assert.True(mascotHit);
		truck.ResetPosition(new Vector2(x, 5f));
		front.SendMessage("OnTriggerEnter2D", Ground("Default", "RavineDeathTrigger"));
		Frames(1, k_step);
		Assert.Equal(Player.CauseOfDeath.Fell, truck.CauseOfDeath);
		truck.ResetPosition(new Vector2(x, 5f));
		Frames(1, k_step);
		Assert.False(truck.IsDead);
		truck.RigidBodyFar.SendMessage("OnTriggerStay2D", Ground("Default", "ExplosionDeathTrigger"));
		Frames(1, k_step);
		Assert.Equal(Player.CauseOfDeath.Exploded, truck.CauseOfDeath);
	}

	[Fact]
	public void StuntsCountAirTimeFlipsAndWheeliesAsXpAndTheChestLocksTheBarUntilItsTimer()
	{
		Boot.Start();
		ZalnoviaAnalytics.ReceiveABTestData(new Dictionary<string, object> { { "StuntLockTimeHours", 30 } });
		StuntTracker stunts = Game.Player.StuntTracker;
		TruckController truck = Game.Player.LoadedTruck.TruckController;
		truck.ResetPosition(new Vector2(20f, 10f));
		Rigidbody2D front = Part(truck, "FrontWheel"), rear = Part(truck, "RearWheel");
		Collider2D hill = Ground();
		List<object> heard = new List<object>();
		EventRouter.Global.Subscribe((code, parameter) => heard.Add(parameter ?? code), UIEventCode.StuntStart, UIEventCode.StuntAirStart, UIEventCode.StuntAirEnd).AddTo(truck);

		// Two seconds in the air turning a backflip, then both wheels land: the flip and the air time count.
		for (int i = 1; i <= 100; ++i)
		{
			truck.RigidBodyNear.rotation = i * 3.6f;
			Frames(1, k_step);
		}
		Touch(front, hill, front.position);
		Touch(rear, hill, rear.position);
		Frames(1, k_step);
		Assert.Equal(new object[] { UIEventCode.StuntAirStart, "StuntBackFlip", UIEventCode.StuntAirEnd }, heard);
		Assert.Equal(1, stunts.FlipCount);
		Assert.Equal(5f, stunts.XP, 2);

		// A second and a half on the rear wheel alone is a wheelie, worth its time.
		for (int i = 0; i < 75; ++i)
		{
			Touch(rear, hill, rear.position);
			Frames(1, k_step);
		}
		Assert.Equal("StuntWheelie", heard.Last());
		Assert.InRange(stunts.XP, 5.4f, 5.6f);

		// The chest locks the bar for the A/B test's 30 hours, and its early unlock costs the full price that long before.
		stunts.ApplyLatestABTestData();
		stunts.IssueReward();
		Assert.True(stunts.IsLocked);
		Assert.InRange(stunts.SecondsUntilNextStuntChest, 30 * 3600 - 60, 30 * 3600);
		Assert.Equal(500, stunts.UnlockCost);
		stunts.UnlockTime = DateTime.UtcNow.AddSeconds(-1);
		Frames(1, k_step);
		Assert.False(stunts.IsLocked);
		Assert.InRange(stunts.XP, 0f, 0.1f);

		// The "Stunts" debug section comes with the debug panel; it can lock the bar.
		Make<DebugPanel>();
		Frames(1, k_step);
		Assert.Contains("Stunts", DebugPanelTests.Titles());
		GUI.s_press = "Lock now";
		Frames(1, k_step);
		Assert.True(stunts.IsLocked);
	}
}
