/*
 * Checks CollisionDetector's record of a truck hit and the audio components of props. Hit builds a
 * Collision2D through the Set helper, so collision messages can be sent straight to a component.
 * Source adds a child AudioSource with a silent clip of a given length. Inactive gives an object
 * on which components and fields are set before activation runs their startup. Each test then sets
 * a body's velocity or spin, steps frames and checks which sources play and at what volume or
 * pitch.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Props hit by trucks: the collision detector and the sounds that props play from their collisions and frames.</summary>
public class PropTests : SceneTest
{
	/// <summary>Sets a field as Unity's serializer does from the prefab.</summary>
	static void Set(object target, string field, object value)
	{
		// Both public and non-public fields are searched, so either kind can be set by name.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	/// <summary>A collision as Unity's physics reports it: the other collider, the relative velocity and one contact.</summary>
	static Collision2D Hit(Collider2D other, Vector2 relativeVelocity, Vector2 normal, Vector2 point = default(Vector2))
	{
		// ContactPoint2D is a struct, so it is boxed before its fields are set. SetValue then
		// changes the boxed copy, which is unboxed into the contacts array.
		object contact = new ContactPoint2D();
		Set(contact, "m_Point", point);
		Set(contact, "m_Normal", normal);
		Collision2D collision = new Collision2D();
		Set(collision, "m_Collider", other);
		Set(collision, "m_RelativeVelocity", relativeVelocity);
		Set(collision, "m_Contacts", new[] { (ContactPoint2D)contact });
		return collision;
	}

	static AudioSource Source(GameObject owner, string name, float seconds, bool loop = false, float volume = 1f)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(owner.transform, false);
		AudioSource source = go.AddComponent<AudioSource>();
		source.playOnAwake = false;
		// At 44100 samples a second, mono, the clip lasts the given number of seconds.
		source.clip = AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
		source.loop = loop;
		source.volume = volume;
		return source;
	}

	static GameObject Inactive(string name)
	{
		GameObject go = new GameObject(name);
		// Components added to an inactive object are not awakened until it is activated, so tests
		// can set their fields first.
		go.SetActive(false);
		return go;
	}

	[Fact]
	public void CollisionDetectorRecordsTheLatestTruckContactForOneStep()
	{
		CollisionDetector detector = Make<CollisionDetector>();
		// UpdateImpactPosition makes the detector record where the hit landed.
		detector.UpdateImpactPosition = true;
		int told = 0;
		detector.OnCollision = d => ++told;
		BoxCollider2D truck = Make<BoxCollider2D>("Truck");
		truck.tag = "TruckCollider";
		truck.transform.position = new Vector3(5f, 0f, 2f);

		detector.SendMessage("OnCollisionEnter2D", Hit(truck, new Vector2(3f, 4f), Vector2.up, new Vector2(1f, 2f)));
		Assert.True(detector.Contact);
		// Speed 5 squared, times the 0.8 share of the hit along the normal.
		Assert.Equal(20f, detector.ImpactForceSquared, 3);
		Assert.Equal(Vector2.up, detector.ImpactNormal);
		// The impact position takes the contact point's x and y together with the truck's z of 2.
		Assert.Equal(new Vector3(1f, 2f, 2f), detector.ImpactPosition);
		Assert.Equal(new Vector3(5f, 0f, 2f), detector.ColliderPosition);
		Assert.Equal(1, told);

		// Two frames clear the record. A hit by an untagged collider is then ignored, and no one
		// is told.
		Frames(2);
		Assert.False(detector.Contact);
		Assert.Equal(0f, detector.ImpactForceSquared);

		BoxCollider2D rock = Make<BoxCollider2D>("Rock");
		detector.SendMessage("OnCollisionStay2D", Hit(rock, new Vector2(0f, 9f), Vector2.up));
		Assert.False(detector.Contact);
		Assert.Equal(1, told);
	}

	[Fact]
	public void FlipFlapSoundsForAHitHarderThanItsThreshold()
	{
		GameObject flap = Object.Instantiate(Resources.Load<GameObject>("TropicalFlipFlaps")).transform.Find("Flap").gameObject;
		AudioSource source = flap.GetComponent<AudioSource>();

		// A hit of 2 is under its threshold of 3, one of 8 over it; the blank clip ends at once.
		flap.SendMessage("OnCollisionEnter2D", Hit(null, new Vector2(0f, 2f), Vector2.up));
		Assert.False(source.isPlaying);
		flap.SendMessage("OnCollisionEnter2D", Hit(null, new Vector2(0f, 8f), Vector2.up));
		Assert.True(source.isPlaying);
		Frames(1);
		Assert.False(source.isPlaying);
	}

	[Fact]
	public void BoulderRollsOnTheGroundHitsTrucksAndPausesInTheAir()
	{
		GameObject boulder = Inactive("Boulder");
		BoulderAudio audio = boulder.AddComponent<BoulderAudio>();
		AudioSource truckHit = Source(boulder, "TruckImpact", 1f);
		AudioSource groundHit = Source(boulder, "GroundImpact", 1f);
		AudioSource rolling = Source(boulder, "Rolling", 2f, true, 0.8f);
		Set(audio, "m_truckImpactAudio", truckHit);
		Set(audio, "m_groundImpactAudio", groundHit);
		Set(audio, "m_rollingLoopAudio", rolling);
		boulder.SetActive(true);
		// Before any ground hit the rolling loop stays silent, even after 65 frames.
		Frames(65);
		Assert.Equal(0f, rolling.volume);

		boulder.GetComponent<Rigidbody2D>().velocity = new Vector2(3f, 0f);
		// A downward hit of 2 against an upward normal plays the ground sound, not the truck
		// sound. With the body rolling at 3, the loop starts within 6 frames and its volume lies
		// between silence and its set 0.8.
		boulder.SendMessage("OnCollisionEnter2D", Hit(null, new Vector2(0f, -2f), Vector2.up));
		Assert.True(groundHit.isPlaying);
		Assert.False(truckHit.isPlaying);
		Frames(6);
		Assert.True(rolling.isPlaying);
		Assert.InRange(rolling.volume, 0.01f, 0.8f);

		// A sideways hit of 12 plays the truck sound.
		boulder.SendMessage("OnCollisionEnter2D", Hit(null, new Vector2(12f, 0f), Vector2.right));
		Assert.True(truckHit.isPlaying);

		// No ground contact for half a second: the loop fades out and pauses.
		Frames(90);
		Assert.False(rolling.isPlaying);
		Assert.Equal(0f, rolling.volume);
	}

	[Fact]
	public void SeeSawKnocksWhenItsSpinStopsSharply()
	{
		SeeSawAudio seesaw = Make<SeeSawAudio>();
		AudioSource knock = seesaw.GetComponent<AudioSource>();
		// The 13230 samples are 0.3 s at 44100.
		knock.clip = AudioClip.Create("Knock", 13230, 1, 44100, false);
		Rigidbody2D body = seesaw.GetComponent<Rigidbody2D>();
		body.angularVelocity = 40f;
		Frames(3);
		Assert.False(knock.isPlaying);
		// The spin drops from 40 to 0.5 within two frames, which counts as a sharp stop and
		// knocks.
		body.angularVelocity = 0.5f;
		Frames(2);
		Assert.True(knock.isPlaying);
	}

	[Fact]
	public void PowerPulleyHumsWhileMovingKnocksOnASuddenStopAndFadesOut()
	{
		GameObject pulley = Inactive("Pulley");
		PowerPulleyAudio audio = pulley.AddComponent<PowerPulleyAudio>();
		AudioSource hum = pulley.GetComponent<AudioSource>();
		hum.clip = AudioClip.Create("Hum", 44100, 1, 44100, false);
		hum.loop = true;
		hum.volume = 0.6f;
		AudioSource knock = Source(pulley, "Knock", 0.5f);
		Set(audio, "m_impactAudio", knock);
		pulley.SetActive(true);
		Frames(1);
		// The hum starts silent and rises only while the body moves.
		Assert.Equal(0f, hum.volume);

		Rigidbody2D body = pulley.GetComponent<Rigidbody2D>();
		body.velocity = new Vector2(0f, 2f);
		Frames(30);
		Assert.True(hum.isPlaying);
		// After 30 frames of moving at 2, the hum plays at a volume between 0.05 and 0.2.
		Assert.InRange(hum.volume, 0.05f, 0.2f);
		Assert.False(knock.isPlaying);

		// A drop in speed from 2 to 0.2 counts as a sudden stop and knocks.
		body.velocity = new Vector2(0f, 0.2f);
		Frames(2);
		Assert.True(knock.isPlaying);

		body.velocity = Vector2.zero;
		// At rest, 45 frames fade the hum out and stop it.
		Frames(45);
		Assert.False(hum.isPlaying);
	}

	[Fact]
	public void SeeSawSmashFadesInWhileSpinningAndRetriggersAfterAFullFade()
	{
		SeeSawSmashAudio smash = Make<SeeSawSmashAudio>();
		AudioSource creak = smash.GetComponent<AudioSource>();
		creak.clip = AudioClip.Create("Creak", 44100 * 5, 1, 44100, false);
		Frames(1);
		// The creak is silent until the body spins.
		Assert.Equal(0f, creak.volume);

		Rigidbody2D body = smash.GetComponent<Rigidbody2D>();
		body.angularVelocity = 2f;
		Frames(30);
		Assert.True(creak.isPlaying);
		Assert.InRange(creak.volume, 0.05f, 0.2f);

		body.angularVelocity = 0f;
		Frames(45);
		Assert.False(creak.isPlaying);

		// A fade to silence clears the 12 s wait, so the next spin plays at once.
		body.angularVelocity = -2f;
		Frames(2);
		Assert.True(creak.isPlaying);
	}

	[Fact]
	public void WreckingBallWhooshesWithADopplerPitchAndSmashesTrucks()
	{
		GameObject ball = Inactive("WreckingBall");
		WreckingballAudio audio = ball.AddComponent<WreckingballAudio>();
		AudioSource whoosh = ball.GetComponent<AudioSource>();
		whoosh.clip = AudioClip.Create("Whoosh", 44100 * 5, 1, 44100, false);
		whoosh.volume = 0.2f;
		AudioSource smash = Source(ball, "Smash", 1f);
		Set(audio, "m_truckImpactAudio", smash);
		ball.SetActive(true);
		Frames(1);

		Rigidbody2D body = ball.GetComponent<Rigidbody2D>();
		body.angularVelocity = 100f;
		Frames(6);
		Assert.True(whoosh.isPlaying);
		// Worked pitches: 0.85 at 100 degrees a second and 0.65 at 400, so faster spin lowers the
		// pitch.
		Assert.Equal(0.85f, whoosh.pitch, 3);
		body.angularVelocity = 400f;
		Frames(2);
		Assert.Equal(0.65f, whoosh.pitch, 3);

		ball.SendMessage("OnCollisionEnter2D", Hit(null, new Vector2(8f, 3f), Vector2.right));
		Assert.False(smash.isPlaying);
		// Whether judged by speed (about 8.5 against 9) or along the normal (8 against 9), the
		// second hit is the harder one, and only it smashes.
		ball.SendMessage("OnCollisionEnter2D", Hit(null, new Vector2(9f, 0f), Vector2.right));
		Assert.True(smash.isPlaying);
	}
}
