// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer (Unity engine): the modules keep what the code sets; Play/Stop/Emit and the particles that GetParticles/SetParticles exchange are kept, and particles run out with time; nothing is simulated or drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear,
		StopEmitting
	}

	public enum ParticleSystemCurveMode
	{
		Constant = 0,
		TwoConstants = 3
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public sealed class ParticleSystem : Component
	{
		[Serializable]
		public struct MinMaxCurve
		{
			[SerializeField]
			ParticleSystemCurveMode m_Mode;
			[SerializeField]
			float m_ConstantMin;
			[SerializeField]
			float m_ConstantMax;

			public MinMaxCurve(float constant)
			{
				m_Mode = ParticleSystemCurveMode.Constant;
				m_ConstantMin = 0f;
				m_ConstantMax = constant;
			}

			public MinMaxCurve(float min, float max)
			{
				m_Mode = ParticleSystemCurveMode.TwoConstants;
				m_ConstantMin = min;
				m_ConstantMax = max;
			}

			public ParticleSystemCurveMode mode
			{
				get { return m_Mode; }
			}

			public float constantMin
			{
				get { return m_ConstantMin; }
				set { m_ConstantMin = value; }
			}

			/// <summary>The upper constant, which is also the constant of a one-constant curve and what a module's multiplier sets.</summary>
			public float constantMax
			{
				get { return m_ConstantMax; }
				set { m_ConstantMax = value; }
			}
		}

		/// <summary>The settings that the modules (views on this system, as in Unity) read and write.</summary>
		[Serializable]
		internal class Settings
		{
			public bool loop = true;
			public float duration = 5f;
			public MinMaxCurve startLifetime = new MinMaxCurve(5f);
			public MinMaxCurve startSpeed = new MinMaxCurve(5f);
			public MinMaxCurve startSize = new MinMaxCurve(1f);
			public bool emissionEnabled = true;
			public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
			public MinMaxCurve velocityY;
		}

		public struct MainModule
		{
			readonly Settings m_settings;

			internal MainModule(Settings settings)
			{
				m_settings = settings;
			}

			public bool loop
			{
				get { return m_settings.loop; }
				set { m_settings.loop = value; }
			}

			public float startLifetimeMultiplier
			{
				get { return m_settings.startLifetime.constantMax; }
				set { m_settings.startLifetime.constantMax = value; }
			}

			public MinMaxCurve startSpeed
			{
				get { return m_settings.startSpeed; }
				set { m_settings.startSpeed = value; }
			}

			public float startSpeedMultiplier
			{
				get { return m_settings.startSpeed.constantMax; }
				set { m_settings.startSpeed.constantMax = value; }
			}

			public MinMaxCurve startSize
			{
				get { return m_settings.startSize; }
				set { m_settings.startSize = value; }
			}

			public float startSizeMultiplier
			{
				get { return m_settings.startSize.constantMax; }
				set { m_settings.startSize.constantMax = value; }
			}
		}

		public struct EmissionModule
		{
			readonly Settings m_settings;

			internal EmissionModule(Settings settings)
			{
				m_settings = settings;
			}

			public bool enabled
			{
				get { return m_settings.emissionEnabled; }
				set { m_settings.emissionEnabled = value; }
			}

			public float rateOverTimeMultiplier
			{
				get { return m_settings.rateOverTime.constantMax; }
				set { m_settings.rateOverTime.constantMax = value; }
			}
		}

		public struct VelocityOverLifetimeModule
		{
			readonly Settings m_settings;

			internal VelocityOverLifetimeModule(Settings settings)
			{
				m_settings = settings;
			}

			public MinMaxCurve y
			{
				get { return m_settings.velocityY; }
				set { m_settings.velocityY = value; }
			}
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
			public float remainingLifetime { get; set; }
		}

		[SerializeField]
		Settings m_settings = new Settings();
		[NonSerialized]
		List<Particle> m_particles = new List<Particle>();
		/// <summary>The time at which the kept particles' remaining lifetimes were last counted.</summary>
		[NonSerialized]
		float m_countedAt;
		[NonSerialized]
		bool m_playing;
		[NonSerialized]
		float m_playedAt;

		public MainModule main
		{
			get { return new MainModule(m_settings); }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(m_settings); }
		}

		public VelocityOverLifetimeModule velocityOverLifetime
		{
			get { return new VelocityOverLifetimeModule(m_settings); }
		}

		/// <summary>Playing from Play until Stop, or until its duration has passed when it does not loop.</summary>
		public bool isPlaying
		{
			get { return m_playing && (m_settings.loop || Time.time - m_playedAt < m_settings.duration); }
		}

		public int particleCount
		{
			get { return Live().Count; }
		}

		IEnumerable<ParticleSystem> WithChildren(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem system in WithChildren(withChildren))
			{
				if (!system.isPlaying)
				{
					system.m_playedAt = Time.time;
				}
				system.m_playing = true;
			}
		}

		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			foreach (ParticleSystem system in WithChildren(withChildren))
			{
				system.m_playing = false;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
				{
					system.m_particles.Clear();
				}
			}
		}

		public void Clear(bool withChildren = true)
		{
			foreach (ParticleSystem system in WithChildren(withChildren))
			{
				system.m_particles.Clear();
			}
		}

		/// <summary>Alive while it plays or while any of its particles (or its children's) lives.</summary>
		public bool IsAlive(bool withChildren = true)
		{
			return WithChildren(withChildren).Any(s => s.isPlaying || s.particleCount > 0);
		}

		/// <summary>Adds particles at the system's origin, living for the main module's start lifetime.</summary>
		public void Emit(int count)
		{
			List<Particle> live = Live();
			for (int i = 0; i < count; ++i)
			{
				live.Add(new Particle { remainingLifetime = m_settings.startLifetime.constantMax });
			}
		}

		/// <summary>The particles still alive, their remaining lifetimes counted down to now.</summary>
		List<Particle> Live()
		{
			float elapsed = Time.time - m_countedAt;
			m_countedAt = Time.time;
			if (elapsed > 0f)
			{
				for (int i = 0; i < m_particles.Count; ++i)
				{
					Particle p = m_particles[i];
					p.remainingLifetime -= elapsed;
					m_particles[i] = p;
				}
			}
			m_particles.RemoveAll(p => p.remainingLifetime <= 0f);
			return m_particles;
		}

		public int GetParticles(Particle[] particles)
		{
			List<Particle> live = Live();
			int count = Mathf.Min(particles.Length, live.Count);
			live.CopyTo(0, particles, 0, count);
			return count;
		}

		/// <summary>Replaces the particles with the first size of the array; those with no lifetime left are gone.</summary>
		public void SetParticles(Particle[] particles, int size)
		{
			m_particles = particles.Take(size).ToList();
			m_countedAt = Time.time;
			Live();
		}
	}
}
