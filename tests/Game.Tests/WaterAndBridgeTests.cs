using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The rope bridge and the water pool of a level.</summary>
public class WaterAndBridgeTests : SceneTest
{
	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	static BoxCollider2D Truck(Vector3 position, Vector2 velocity)
	{
		GameObject go = new GameObject("Truck") { tag = "TruckCollider" };
		go.transform.position = position;
		go.AddComponent<Rigidbody2D>().velocity = velocity;
		return go.AddComponent<BoxCollider2D>();
	}

	[Fact]
	public void WaterPoolSplashesWhereABodyCrossesTheWater()
	{
		WaterPoolSection pool = Make<WaterPoolSection>();
		pool.transform.position = new Vector3(0f, 2f, 0f);
		Frames(1);
		ParticleSystem[] splashes = pool.GetComponentsInChildren<ParticleSystem>();
		Assert.Equal(8, splashes.Length);
		Assert.Equal(2f, splashes[0].GetComponent<ParticleSystemRenderer>().material.GetFloat("_WaterHeight"));

		// Physics reports the triggers after the physics step and before the frame's update.
		pool.SendMessage("OnTriggerEnter2D", Truck(new Vector3(5f, 2.2f, 1f), new Vector2(3f, -4f)));
		pool.SendMessage("OnTriggerStay2D", Truck(new Vector3(9f, 4f, 0f), new Vector2(5f, 0f)));
		Engine.Step(0f);

		Assert.Equal(new Vector3(5f, 2f, 0.5f), splashes[0].transform.position);
		Assert.True(splashes[0].isPlaying);
		Assert.Equal(3f, splashes[0].main.startSpeedMultiplier);
		Assert.Equal(2.5f, splashes[0].main.startSizeMultiplier);
		Assert.Equal(25f, splashes[0].emission.rateOverTimeMultiplier);
		Assert.All(splashes.Skip(1), s => Assert.False(s.isPlaying));
		// A falling truck's splash aims up along its speed: (3, -4) aims at (3, 4).
		Assert.Equal(new Vector3(0.6f, 0.8f, 0f), splashes[0].transform.forward);

		// The next physics step forgets the truck that left the water.
		Frames(1, Time.fixedDeltaTime);
		Assert.False(splashes[0].isPlaying);
	}

	[Fact]
	public void RopeBridgeRoutesAHardTruckImpact()
	{
		Camera camera = Make<Camera>("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 0f, -10f);
		GameObject plank = new GameObject("Plank");
		plank.AddComponent<Rigidbody2D>();
		plank.AddComponent<HingeJoint2D>();
		plank.AddComponent<BoxCollider2D>();
		plank.AddComponent<RopeBridgeSection>();
		plank.transform.position = new Vector3(3f, 4f, 0f);
		float? heard = null;
		RouterSubscription listener = EventRouter.Global.Subscribe(new EventRouter.Handler2((code, parameter) => heard = (float)parameter), AudioEventCode.RopeBridge);

		// Squared speeds of 5 and under make no sound.
		Collision2D soft = new Collision2D();
		Set(soft, "m_Collider", Truck(Vector3.zero, Vector2.zero));
		Set(soft, "m_RelativeVelocity", new Vector2(2f, -1f));
		plank.SendMessage("OnCollisionEnter2D", soft);
		Assert.Null(heard);
		Collision2D hard = new Collision2D();
		Set(hard, "m_Collider", soft.collider);
		Set(hard, "m_RelativeVelocity", new Vector2(2f, -1.5f));
		plank.SendMessage("OnCollisionEnter2D", hard);
		listener.Dispose();

		Assert.Equal(125f, heard);
	}

	[Fact]
	public void RopeBridgePlankBreaksItsHingeUnderTooGreatAForceUntilEnabledAgain()
	{
		GameObject plank = Object.Instantiate(Resources.Load<GameObject>("TropicalBridgeSection"));
		AudioSource snap = plank.AddComponent<AudioSource>();
		snap.clip = AudioClip.Create("Snap", 44100, 1, 44100, false);
		plank.SetActive(false);
		plank.SetActive(true);
		RopeBridgeSection section = plank.GetComponent<RopeBridgeSection>();
		Frames(1, Time.fixedDeltaTime);

		// The joint answers the force of the last physics step: 1.5 holds against a break force of 2, 2.5 breaks it.
		section.m_rigidbody.AddForce(new Vector2(0f, -1.5f));
		Frames(2, Time.fixedDeltaTime);
		Assert.True(section.m_hingeJoint.enabled);
		section.m_rigidbody.AddForce(new Vector2(1.5f, -2f));
		Frames(2, Time.fixedDeltaTime);
		Assert.False(section.m_hingeJoint.enabled);
		Assert.True(snap.isPlaying);
		Frames(2, Time.fixedDeltaTime);
		Assert.False(section.m_hingeJoint.enabled);

		// Placed again (switched off and on), the plank hangs from its hinge once more.
		plank.SetActive(false);
		plank.SetActive(true);
		Frames(1, Time.fixedDeltaTime);
		Assert.True(section.m_hingeJoint.enabled);
	}
}
