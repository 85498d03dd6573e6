/*
 * Checks three physics helpers by stepping frames. Buoyancy pushes a Rigidbody up only below its
 * water line. The coin pickup particles fly to a point near the top right of the screen.
 * ExplosionController turns its point effector and collider on for a given time.
 */
using UnityEngine;
using Xunit;

/// <summary>Forces and pulls in the world: water buoyancy, the coin attractor's particles, the explosion's effector.</summary>
public class PhysicsEffectTests : SceneTest
{
	[Fact]
	public void BuoyancyLiftsABodyUnderTheWaterLineOnly()
	{
		Rigidbody barrel = Make<Rigidbody>("Barrel");
		barrel.gameObject.AddComponent<Buoyancy>();
		// The crate starts 3 up, above the line, so it gets no push.
		Rigidbody crate = Make<Rigidbody>("Crate");
		crate.transform.position = new Vector3(0f, 3f, 0f);
		crate.gameObject.AddComponent<Buoyancy>();
		// One physics step: 0.6 under the line at 5 a unit pushes up 3 per unit of mass, for 0.02 s.
		Frames(1, 0.02f);
		// Worked: 3 per unit of mass over 0.02 s adds 0.06 to the vertical speed and nothing
		// sideways.
		Assert.Equal(0.06f, barrel.velocity.y, 4);
		Assert.Equal(0f, barrel.velocity.x);
		Assert.Equal(Vector3.zero, crate.velocity);

		// Without a Rigidbody the component logs a warning and disables itself.
		Buoyancy loose = Make<Buoyancy>("Loose");
		Assert.False(loose.enabled);
		Assert.Contains("Warning: Loose requires a Rigidbody to use buoyancy", m_log);
	}

	[Fact]
	public void CoinPickupParticlesFlyToTheCounterAndEndThere()
	{
		Camera camera = Make<Camera>("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 0f, -10f);
		ParticleSystem coins = Object.Instantiate(Resources.Load<ParticleSystem>("CoinPickupEffect"));
		coins.Play();
		coins.Emit(3);

		Frames(1);
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[3];
		Assert.Equal(3, coins.GetParticles(particles));
		// The target is 90% across and 90% up the screen, 10 in front of a camera at z = -10, so
		// it lies on the z = 0 plane.
		Vector3 target = camera.ScreenToWorldPoint(new Vector3(Screen.width * 0.9f, Screen.height * 0.9f, 10f));
		// 10 units a second towards the target.
		Assert.Equal(10f / 60f, particles[0].position.magnitude, 3);
		// A dot product of 1 between the two directions shows the particle heads straight at the
		// target.
		Assert.Equal(1f, Vector3.Dot(particles[0].position.normalized, target.normalized), 3);

		// All particles must be gone within 120 frames.
		Assert.True(FramesUntil(() => coins.particleCount == 0, 120));
	}

	[Fact]
	public void ExplosionTurnsItsEffectorOnForTheTimeGiven()
	{
		GameObject blast = new GameObject("Blast");
		PointEffector2D effector = blast.AddComponent<PointEffector2D>();
		CircleCollider2D area = blast.AddComponent<CircleCollider2D>();
		ExplosionController explosion = blast.AddComponent<ExplosionController>();
		Assert.False(effector.enabled || area.enabled);

		// The mask limits the push to the Debris layer, and 0.1 s is how long it stays on.
		explosion.TriggerExplosionForce(LayerMask.GetMask("Debris"), 0.1f);
		Assert.True(effector.useColliderMask);
		Assert.Equal(LayerMask.GetMask("Debris"), effector.colliderMask);
		// The effector is on two frames later and off again by eleven, which is past 0.1 s at 60
		// frames a second.
		Frames(2);
		Assert.True(effector.enabled && area.enabled);
		Frames(9);
		Assert.False(effector.enabled || area.enabled);
	}
}
