/*
 * Drives level obstacles, built from their resource prefabs, through the hits, triggers, forces
 * and frames that set off their behaviour, then checks how each one resets. The helpers take the
 * engine's place: Truck makes a tagged body with a Rigidbody2D, Hit assembles a Collision2D by
 * reflection so a collision message can be sent straight to a component, and Fixed steps frames at
 * the physics interval. Most tests follow one pattern: trigger, advance a counted number of
 * frames, assert the state, then re-place or reset the obstacle and assert that its starting state
 * returns.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The obstacles of a level, each by its own rules, built from their prefabs as the level builds them.</summary>
public class ObstacleTests : SceneTest
{
	static GameObject Load(string prefab)
	{
		// Instantiates a copy, so each test changes its own object and not the loaded prefab
		// asset.
		return Object.Instantiate(Resources.Load<GameObject>(prefab));
	}

	static BoxCollider2D Truck()
	{
		// The TruckCollider tag and the Rigidbody2D give the collider the parts a truck collider
		// carries. The prop tests show that an untagged collider is ignored by the collision
		// detector.
		BoxCollider2D truck = Make<BoxCollider2D>("Truck");
		truck.tag = "TruckCollider";
		truck.gameObject.AddComponent<Rigidbody2D>();
		return truck;
	}

	/// <summary>A collision as Unity's physics reports it: the other collider, the relative velocity and one contact.</summary>
	internal static Collision2D Hit(Collider2D other, Vector2 relativeVelocity)
	{
		// Collision2D and ContactPoint2D expose no setters, so their private fields are written by
		// reflection. ContactPoint2D is a struct, so it is boxed into an object first: SetValue
		// then changes that boxed copy, which is unboxed into the contacts array. Setting a field
		// on an unboxed local would change only a throwaway copy.
		Collision2D collision = new Collision2D();
		object contact = new ContactPoint2D();
		typeof(ContactPoint2D).GetField("m_Normal", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(contact, new Vector2(-1f, 0f));
		typeof(Collision2D).GetField("m_Collider", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(collision, other);
		typeof(Collision2D).GetField("m_RelativeVelocity", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(collision, relativeVelocity);
		typeof(Collision2D).GetField("m_Contacts", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(collision, new[] { (ContactPoint2D)contact });
		return collision;
	}

	static void Fixed(int steps = 1)
	{
		// Each frame advances Time.fixedDeltaTime. That is 0.02 s, as the see-saw torque check
		// assumes, so 50 steps make one second of physics.
		Frames(steps, Time.fixedDeltaTime);
	}

	[Fact]
	public void CrumbleBridgeJigglesFallsAfterTheTrucksDelayAndSwitchesOff()
	{
		Make<Camera>("Main Camera").tag = "MainCamera";
		CrumbleBridgeSection piece = Load("TropicalBridgeCrumble").GetComponent<CrumbleBridgeSection>();
		MeshRenderer whole = piece.m_masterMesh.GetComponent<MeshRenderer>();
		MeshRenderer broken = piece.m_brokenMesh.GetComponent<MeshRenderer>();
		piece.ResetCrumbleBridge();
		// The buggy halves the delay of 2 s.
		piece.UpdateTruckName("Buggy");
		bool heard = false;
		RouterSubscription listener = EventRouter.Global.Subscribe(AudioEventCode.BridgeCrumble, () => heard = true);

		// Sending the message calls the handler directly, without the physics engine, as if the
		// truck landed at relative velocity (0, -1). On that first touch the piece primes and
		// swaps its whole mesh for the broken one.
		piece.SendMessage("OnCollisionEnter2D", Hit(Truck(), new Vector2(0f, -1f)));
		Assert.True(piece.Primed);
		Assert.False(whole.enabled);
		Assert.True(broken.enabled);
		// At 60 frames a second, the step the coin test's 10/60 implies, 55 frames are about 0.92
		// s. That is short of the halved 1 s delay, so the piece stays kinematic. Ten more frames
		// bring it to about 1.08 s, when it crumbles, raises BridgeCrumble and hands itself to
		// gravity.
		Frames(55);
		Assert.False(piece.Crumbled);
		Assert.True(piece.m_rigidbody.isKinematic);
		Frames(10);
		// The subscription is ended here, before the asserts, so it does not stay on the global
		// router after this test.
		listener.Dispose();
		Assert.True(piece.Crumbled);
		Assert.True(heard);
		Assert.False(piece.m_rigidbody.isKinematic);

		// Fallen 20 below where it stood, it is hidden and stops simulating.
		piece.transform.position += new Vector3(0f, -21f, 0f);
		// Two frames let the piece notice the drop. At 21 down, past its 20 limit, it turns off
		// itself, its broken mesh and its body's simulation.
		Frames(2);
		Assert.True(piece.Disabled);
		Assert.False(piece.enabled);
		Assert.False(broken.enabled);
		Assert.False(piece.m_rigidbody.simulated);

		// Resetting restores the whole mesh and a kinematic, simulated body, ready for the next
		// truck.
		piece.ResetCrumbleBridge();
		Assert.True(whole.enabled);
		Assert.False(broken.enabled);
		Assert.True(piece.m_rigidbody.simulated && piece.m_rigidbody.isKinematic);
	}

	[Fact]
	public void DrawbridgeWaitsForItsTruckCyclesOpenAndItsSpringBreaksUnderTheTrucksForce()
	{
		GameObject bridge = Load("TropicalDrawbridge");
		DrawBridgeSection player = bridge.transform.Find("Player").GetComponent<DrawBridgeSection>();
		// Turning the object off and on runs its disable and enable handlers again, this time with
		// the flag set.
		player.m_waitForTrigger = true;
		bridge.SetActive(false);
		bridge.SetActive(true);
		SpringJoint2D spring = player.m_springJoint;

		// Closed, the spring pulls the tip of the short bridge (10 long) flat.
		Fixed(100);
		// Fixed(100) is 2 s of steps. The anchor stays at (10, 0) because the bridge is waiting
		// for its truck.
		Assert.Equal(new Vector2(10f, 0f), spring.connectedAnchor);
		player.SendMessage("OnTriggerEnter2D", Truck());
		// 1 s closed, 1 s opening, then open: the tip straight up.
		Fixed(125);
		// The 125 steps are 2.5 s: 1 s closed, 1 s swinging up, then half a second at rest with
		// the tip at (0, 10), checked to three decimals.
		Assert.Equal(0f, spring.connectedAnchor.x, 3);
		Assert.Equal(10f, spring.connectedAnchor.y, 3);

		// The buggy doubles the squared break force of 100: 120 holds, 150 breaks.
		player.UpdateTruckType("Buggy");
		// Worked: the squared limit becomes 2 × 100² = 20000, which is a force of about 141. A
		// force of 120 (14400 squared) stays under it, and 150 (22500) goes over, so the joint
		// turns itself off. Two steps let the physics apply each force.
		player.m_rigidbody.AddForce(new Vector2(0f, -120f));
		Fixed(2);
		Assert.True(spring.enabled);
		player.m_rigidbody.AddForce(new Vector2(0f, -150f));
		Fixed(2);
		Assert.False(spring.enabled);
		bridge.SetActive(false);
		// Re-enabling the object restores the broken spring.
		bridge.SetActive(true);
		Assert.True(spring.enabled);
	}

	[Fact]
	public void DoorRisesWhileItsButtonIsDownAndBreaksIntoDebris()
	{
		DoorDropSection section = Load("TropicalDoorDrop").GetComponent<DoorDropSection>();
		SpringJoint2D player = section.m_doorPlayer.GetComponent<SpringJoint2D>();
		SpringJoint2D opponent = section.m_doorOpponent.GetComponent<SpringJoint2D>();

		// The pressed button lifts the door 0.8 a second; the other door stays down at 6.
		section.m_buttonPlayer.localPosition = new Vector3(0f, -0.2f, 0f);
		// The 50 steps are 1 s, so the pressed door's anchor rises from 6 to 6.8. The opponent's
		// door, whose button is untouched, stays at 6.
		Fixed(50);
		Assert.Equal(6.8f, player.connectedAnchor.y, 3);
		Assert.Equal(6f, opponent.connectedAnchor.y);
		// With the button released the door drops: in 25 steps (0.5 s) it falls back 0.6, to 6.2.
		section.m_buttonPlayer.localPosition = Vector3.zero;
		Fixed(25);
		Assert.Equal(6.2f, player.connectedAnchor.y, 3);

		// A scale of 4 doubles the break force of 1000: 1500 holds, 2100 breaks.
		section.BreakForceScalePlayer = 4f;
		Rigidbody2D door = section.m_doorPlayer.GetComponent<Rigidbody2D>();
		Rigidbody2D debris = section.m_debrisGroupPlayer.GetComponentInChildren<Rigidbody2D>(true);
		// Worked: the scale of 4 multiplies the squared limit, so the force limit is 1000 × √4 =
		// 2000. A force of 1500 stays under it and 2100 goes over.
		door.AddForce(new Vector2(1500f, 0f));
		Fixed(2);
		Assert.True(door.simulated);
		door.AddForce(new Vector2(2100f, 0f));
		Fixed(2);
		// On breaking, the door body stops simulating and its mesh hides. The hidden debris takes
		// over and is flung up and along +x. Only the player's side breaks.
		Assert.False(door.simulated);
		Assert.False(section.m_doorPlayer.GetComponentInChildren<MeshRenderer>().enabled);
		Assert.True(debris.simulated);
		Assert.True(debris.GetComponentInChildren<MeshRenderer>().enabled);
		Assert.True(debris.velocity.x > 0f && debris.velocity.y > 0f);
		Assert.True(section.m_doorOpponent.GetComponent<Rigidbody2D>().simulated);

		// Placed again, the door is whole and down.
		section.gameObject.SetActive(false);
		// Disabling and enabling the section runs its placement again.
		section.gameObject.SetActive(true);
		Assert.True(door.simulated);
		Assert.False(debris.simulated);
		Assert.Equal(6f, player.connectedAnchor.y);
	}

	[Fact]
	public void SeeSawSmashSpinsItsArmForTwoSecondsAfterItsButtonAndOpensTheDroppedFlap()
	{
		SeeSawSmashSection section = Load("TropicalSeeSawSmash").GetComponent<SeeSawSmashSection>();
		section.PlayerRotateForceScale = 0.5f;

		section.m_buttonPlayer.localPosition = new Vector3(0f, -0.2f, 0f);
		Fixed(1);
		// 750 of torque for one step of 0.02 s on an inertia of 1.
		Assert.Equal(750f * 0.02f * Mathf.Rad2Deg, section.m_armPlayer.angularVelocity, 1);
		section.m_buttonPlayer.localPosition = Vector3.zero;
		// Torque keeps coming after the release. After 110 more steps the arm has had 101 steps of
		// it, the press step plus 100 steps (2 s), so the spin is 101 times the first.
		Fixed(110);
		float spin = section.m_armPlayer.angularVelocity;
		Assert.Equal(101f * 750f * 0.02f * Mathf.Rad2Deg, spin, 0);
		// Twenty steps more leave the spin unchanged, which shows the push stops at 2 s; the
		// opponent's arm never turns.
		Fixed(20);
		Assert.Equal(spin, section.m_armPlayer.angularVelocity);
		Assert.Equal(0f, section.m_armOpponent.angularVelocity);

		// The flap's upper limit stays 0 until the flap falls. Dropped 25, one step later its
		// limit opens to 98, while the opponent's flap stays shut.
		Assert.Equal(0f, section.m_flapPlayer.limits.max);
		section.m_flapPlayer.transform.localPosition = new Vector3(0f, -25f, 0f);
		Fixed(1);
		Assert.Equal(98f, section.m_flapPlayer.limits.max);
		Assert.Equal(0f, section.m_flapOpponent.limits.max);
	}

	[Fact]
	public void WreckingBallSwingsOnceItsLanesTruckComesWithin20()
	{
		// Boot.Start and Race.Load(1) build a full level, and the section is looked up in it
		// rather than loaded from a prefab.
		Boot.Start();
		Race.Load(1);
		WreckingBallSection section = Object.FindObjectOfType<WreckingBallSection>();
		// At 185 the player's ball is held kinematic; at 195 it is in range and released, while
		// the opponent's ball stays held. Each move gets three steps to take effect.
		Race.DriveTo(185f);
		Fixed(3);
		Assert.True(section.m_wreckingBallPlayer.isKinematic);
		Race.DriveTo(195f);
		Fixed(3);
		Assert.False(section.m_wreckingBallPlayer.isKinematic);
		Assert.True(section.m_wreckingBallOpponent.isKinematic);
	}

	[Fact]
	public void QuarrysMineFlashesThrowsTheTruckAfterItsDelayAndRearms()
	{
		// The mine is found in the level that Race.Open sets up. Its spring is off until it fires.
		Race.Open(1);
		SpringMineController mine = Object.FindObjectOfType<SpringMineController>();
		SpringJoint2D spring = mine.GetComponentInChildren<SpringJoint2D>();
		ParticleSystem light = mine.m_flashingLights[0];
		Assert.False(spring.enabled);

		Collider2D truck = Race.Truck.TransformNear.GetComponent<Collider2D>();
		// One frame after the truck enters, the lights flash but the spring still waits.
		mine.SendMessage("OnTriggerEnter2D", truck);
		Frames(1);
		Assert.True(light.emission.enabled);
		Assert.False(spring.enabled);
		// The 122 further frames, about 2 s at 60 frames a second, take it past its delay: the
		// spring throws and the lights stop.
		Frames(122);
		Assert.True(spring.enabled);
		Assert.False(light.emission.enabled);
		// Deployed, it ignores the truck; 5 s later it is down again and a truck still on it primes it anew.
		mine.SendMessage("OnTriggerStay2D", truck);
		// The 302 frames, just over 5 s, take it past its deployed time, so the spring is off
		// again and the next stay message primes it anew.
		Frames(302);
		Assert.False(spring.enabled);
		mine.SendMessage("OnTriggerStay2D", truck);
		Frames(1);
		Assert.True(light.emission.enabled);
	}

	[Fact]
	public void BoosterPushesByItsForceTimesTheTrucksScaleAndIsSwitchedOffWhenTooClose()
	{
		BoosterSection booster = Load("TropicalBooster").GetComponent<BoosterSection>();
		// The effector's force is kept as the product of the two values, whichever is set: 8 × 1.5
		// = 12.
		booster.BoostForce = 8f;
		booster.BoostForceScale = 1.5f;
		Assert.Equal(12f, booster.m_areaEffector.forceMagnitude);

		// BoosterBehaviour decides on the next frame whether the booster is on. Clearing
		// m_shouldBeActive turns off both the effector and the mesh.
		BoosterBehaviour spacing = booster.gameObject.AddComponent<BoosterBehaviour>();
		Frames(1);
		Assert.True(booster.m_areaEffector.enabled);
		spacing.m_shouldBeActive = false;
		Frames(1);
		Assert.False(booster.m_areaEffector.enabled);
		Assert.False(booster.GetComponentInChildren<MeshRenderer>().enabled);
	}

	[Fact]
	public void FinishSignBreaksOnAHardHitOrWhenPushedAndIsWholeAgainWhenPlaced()
	{
		FinishLineSection finish = Load("TropicalFinishLine").GetComponent<FinishLineSection>();
		GameObject piece = finish.m_debrisGroup.GetChild(0).gameObject;
		Assert.False(piece.activeSelf);

		// A hit at relative speed 3 is hard enough to break the sign: one step later it is gone
		// and its debris is shown, thrown upward.
		finish.m_master.SendMessage("OnCollisionEnter2D", Hit(Truck(), new Vector2(-3f, 0f)));
		Fixed(1);
		Assert.False(finish.m_master.gameObject.activeSelf);
		Assert.True(piece.activeSelf);
		Assert.True(piece.GetComponent<Rigidbody2D>().velocity.y > 0f);

		finish.gameObject.SetActive(false);
		// Re-placing shows the whole sign again and hides the debris. The following step checks
		// that it does not break again at once, now that it is back in its place.
		finish.gameObject.SetActive(true);
		Assert.True(finish.m_master.gameObject.activeSelf);
		Assert.False(piece.activeSelf);
		Fixed(1);
		Assert.True(finish.m_master.gameObject.activeSelf);

		// Pushed 0.2 off its place (more than 0.1), it breaks too.
		finish.m_master.localPosition += new Vector3(0.2f, 0f, 0f);
		Fixed(1);
		Assert.False(finish.m_master.gameObject.activeSelf);
	}

	[Fact]
	public void BoulderShowsWhenATruckReachesItsTriggerAndIsPutBackHiddenOnReset()
	{
		GameObject bash = Load("TropicalBoulderBash");
		EnableOnTrigger trigger = bash.GetComponentInChildren<EnableOnTrigger>();
		Rigidbody2D rock = bash.transform.Find("Boulder").GetComponent<Rigidbody2D>();
		// One frame after loading, the boulder is hidden and stays so until its trigger is hit.
		Frames(1);
		Assert.False(rock.gameObject.activeSelf);

		// The truck's entry shows the boulder at once, without waiting a frame.
		trigger.SendMessage("OnTriggerEnter2D", Truck());
		Assert.True(rock.gameObject.activeSelf);
		rock.position = new Vector2(9f, -2f);
		rock.velocity = Vector2.one;

		// The reset moves the boulder back to (5, 6) and stops it within the event call itself.
		EventRouter.Global.RouteEvent(GameEventCode.Level_Reset);
		Assert.Equal(new Vector2(5f, 6f), rock.position);
		Assert.Equal(Vector2.zero, rock.velocity);
		// Others' reset handlers still find it shown for a frame.
		Frames(1);
		Assert.True(rock.gameObject.activeSelf);
		Frames(1);
		Assert.False(rock.gameObject.activeSelf);
	}
}
