using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Records a truck's run (the pose of each of its bodies and its pedals, a few times a second) or
/// plays a recorded run back onto a truck: the opponent's ghost, or the player's own run in replay
/// mode. With SelfApply the recorded poses are put on the truck, otherwise only its pedals are
/// driven. The recording travels as bytes in a ReplayDescription.
/// </summary>
public class RaceRecorder : MonoBehaviour
{
	private const int k_version = 1;
	/// <summary>
	/// Seconds between two recorded samples.
	/// </summary>
	private const float k_sampleInterval = 0.1f;

	private const byte k_flagRestart = 1 << 0;
	private const byte k_flagGas = 1 << 1;
	private const byte k_flagBrake = 1 << 2;

	/// <summary>
	/// One moment of a run.
	/// </summary>
	public class Sample
	{
		public float m_time;
		/// <summary>
		/// The run restarted here (a respawn), so playback jumps to this sample instead of
		/// moving there.
		/// </summary>
		public bool m_restart;
		public bool m_gas;
		public bool m_brake;
		public int m_distance;
		public Vector2[] m_positions;
		public float[] m_angles;
	}

	/// <summary>
	/// A recorded run: who ran it, how far and how long, and (when extracted in full) its samples.
	/// </summary>
	public class RaceData
	{
		public string m_truckType = string.Empty;
		public int m_prestigeLevel;
		public int m_distance;
		public float m_time;
		public List<Sample> m_samples = new List<Sample>();
	}

	private Truck m_target;
	private bool m_replay;
	private bool m_selfApply;
	private RaceData m_data = new RaceData();
	private float m_time;
	private float m_nextSampleTime;
	private bool m_pendingRestart;
	private int m_playIndex;
	private Rigidbody2D[] m_bodies;

	/// <summary>
	/// The truck recorded, or the one the recording is played onto.
	/// </summary>
	public Truck Target
	{
		get { return m_target; }
		set
		{
			m_target = value;
			m_bodies = null;
		}
	}

	/// <summary>
	/// Plays the recording back instead of recording.
	/// </summary>
	public bool Replay
	{
		get { return m_replay; }
		set { m_replay = value; }
	}

	/// <summary>
	/// Playback puts the recorded poses on the truck itself rather than only pressing its pedals.
	/// </summary>
	public bool SelfApply
	{
		get { return m_selfApply; }
		set { m_selfApply = value; }
	}

	public bool HasData
	{
		get { return m_data.m_samples.Count > 0; }
	}

	/// <summary>
	/// The distance reached in the recorded run.
	/// </summary>
	public int RaceDistance
	{
		get { return m_data.m_distance; }
	}

	/// <summary>
	/// The time of the recorded run.
	/// </summary>
	public float RaceTime
	{
		get { return m_data.m_time; }
	}

	/// <summary>
	/// Starts over from time 0: a recording starts empty, a playback from its first sample.
	/// </summary>
	public void Restart()
	{
		m_time = 0f;
		m_nextSampleTime = 0f;
		m_playIndex = 0;
		m_pendingRestart = false;
		m_bodies = null;
		if (!m_replay)
		{
			m_data = new RaceData();
		}
	}

	/// <summary>
	/// The recorded truck was put somewhere else (a respawn at a checkpoint) and the run goes on
	/// from raceTime: the next sample is taken at once and marked as a jump.
	/// </summary>
	public void AddRestartEvent(float raceTime)
	{
		m_time = raceTime;
		m_nextSampleTime = raceTime;
		m_pendingRestart = true;
	}

	/// <summary>
	/// Drops the recording and goes back to recording mode.
	/// </summary>
	public void Clear()
	{
		m_data = new RaceData();
		m_replay = false;
		m_playIndex = 0;
	}

	/// <summary>
	/// Takes a recording (as GetData wrote it) to play back.
	/// </summary>
	public void LoadData(byte[] data)
	{
		m_data = ExtractData(data, true);
		m_replay = true;
		m_playIndex = 0;
		m_time = 0f;
	}

	private void FixedUpdate()
	{
		if (m_target == null || m_target.TruckController == null)
		{
			return;
		}

		m_time += Time.fixedDeltaTime;
		if (m_replay)
		{
			Play(m_target.TruckController);
		}
		else if (m_time >= m_nextSampleTime || m_pendingRestart)
		{
			Record(m_target.TruckController);
			m_nextSampleTime = m_time + k_sampleInterval;
		}
	}

	/// <summary>
	/// A recording that stops (the level switches the recorder off at the finish) ends with the
	/// truck where the run ended, so its distance and time are the whole run's.
	/// </summary>
	private void OnDisable()
	{
		if (!m_replay && m_data.m_samples.Count > 0 && m_target != null && m_target.TruckController != null)
		{
			Record(m_target.TruckController);
		}
	}

	private Rigidbody2D[] GetBodies(TruckController controller)
	{
		if (m_bodies == null)
		{
			m_bodies = controller.GetComponentsInChildren<Rigidbody2D>(true);
		}
		return m_bodies;
	}

	private void Record(TruckController controller)
	{
		Rigidbody2D[] bodies = GetBodies(controller);
		Sample sample = new Sample
		{
			m_time = m_time,
			m_restart = m_pendingRestart,
			m_gas = controller.RightInput,
			m_brake = controller.LeftInput,
			m_distance = (int)controller.CourseDistance,
			m_positions = new Vector2[bodies.Length],
			m_angles = new float[bodies.Length]
		};
		for (int i = 0; i < bodies.Length; ++i)
		{
			Transform body = bodies[i].transform;
			sample.m_positions[i] = body.position;
			sample.m_angles[i] = body.eulerAngles.z;
		}
		m_pendingRestart = false;

		m_data.m_samples.Add(sample);
		m_data.m_truckType = m_target.m_name;
		m_data.m_prestigeLevel = controller.PrestigeLevel;
		m_data.m_distance = Mathf.Max(m_data.m_distance, sample.m_distance);
		m_data.m_time = m_time;
	}

	/// <summary>
	/// Moves on to the sample due now and applies it; past the last sample the truck lets go of
	/// its pedals.
	/// </summary>
	private void Play(TruckController controller)
	{
		List<Sample> samples = m_data.m_samples;
		if (samples.Count == 0)
		{
			return;
		}
		while (m_playIndex < samples.Count - 1 && samples[m_playIndex + 1].m_time <= m_time)
		{
			++m_playIndex;
		}

		Sample sample = samples[m_playIndex];
		bool isOver = m_playIndex == samples.Count - 1 && m_time > sample.m_time;
		controller.RightInput = !isOver && sample.m_gas;
		controller.LeftInput = !isOver && sample.m_brake;

		if (!m_selfApply)
		{
			return;
		}

		Sample next = m_playIndex < samples.Count - 1 ? samples[m_playIndex + 1] : null;
		float t = next == null || next.m_restart ? 0f : Mathf.Clamp01((m_time - sample.m_time) / (next.m_time - sample.m_time));
		Rigidbody2D[] bodies = GetBodies(controller);
		int count = Mathf.Min(bodies.Length, sample.m_positions.Length);
		for (int i = 0; i < count; ++i)
		{
			Vector2 position = next == null ? sample.m_positions[i] : Vector2.Lerp(sample.m_positions[i], next.m_positions[i], t);
			float angle = next == null ? sample.m_angles[i] : Mathf.LerpAngle(sample.m_angles[i], next.m_angles[i], t);
			Transform body = bodies[i].transform;
			bodies[i].isKinematic = true;
			bodies[i].velocity = Vector2.zero;
			bodies[i].angularVelocity = 0f;
			body.position = new Vector3(position.x, position.y, body.position.z);
			body.rotation = Quaternion.Euler(0f, 0f, angle);
		}
	}

	#region Serialisation

	/// <summary>
	/// The recording as bytes: a header (version, truck, prestige, distance, time) and the samples.
	/// </summary>
	public byte[] GetData()
	{
		using (MemoryStream stream = new MemoryStream())
		using (BinaryWriter writer = new BinaryWriter(stream))
		{
			writer.Write(k_version);
			writer.Write(m_data.m_truckType);
			writer.Write(m_data.m_prestigeLevel);
			writer.Write(m_data.m_distance);
			writer.Write(m_data.m_time);
			writer.Write(m_data.m_samples.Count);
			foreach (Sample sample in m_data.m_samples)
			{
				byte flags = (byte)((sample.m_restart ? k_flagRestart : 0) | (sample.m_gas ? k_flagGas : 0) | (sample.m_brake ? k_flagBrake : 0));
				writer.Write(sample.m_time);
				writer.Write(flags);
				writer.Write(sample.m_distance);
				writer.Write(sample.m_positions.Length);
				for (int i = 0; i < sample.m_positions.Length; ++i)
				{
					writer.Write(sample.m_positions[i].x);
					writer.Write(sample.m_positions[i].y);
					writer.Write(sample.m_angles[i]);
				}
			}
			writer.Flush();
			return stream.ToArray();
		}
	}

	/// <summary>
	/// Reads a recording: its header only, or with its samples when includeSamples is set. Data
	/// of another version gives an empty run.
	/// </summary>
	public static RaceData ExtractData(byte[] data, bool includeSamples)
	{
		RaceData raceData = new RaceData();
		using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
		{
			if (reader.ReadInt32() != k_version)
			{
				return raceData;
			}
			raceData.m_truckType = reader.ReadString();
			raceData.m_prestigeLevel = reader.ReadInt32();
			raceData.m_distance = reader.ReadInt32();
			raceData.m_time = reader.ReadSingle();
			if (!includeSamples)
			{
				return raceData;
			}

			int count = reader.ReadInt32();
			for (int s = 0; s < count; ++s)
			{
				Sample sample = new Sample();
				sample.m_time = reader.ReadSingle();
				byte flags = reader.ReadByte();
				sample.m_restart = (flags & k_flagRestart) != 0;
				sample.m_gas = (flags & k_flagGas) != 0;
				sample.m_brake = (flags & k_flagBrake) != 0;
				sample.m_distance = reader.ReadInt32();
				int bodies = reader.ReadInt32();
				sample.m_positions = new Vector2[bodies];
				sample.m_angles = new float[bodies];
				for (int i = 0; i < bodies; ++i)
				{
					sample.m_positions[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
					sample.m_angles[i] = reader.ReadSingle();
				}
				raceData.m_samples.Add(sample);
			}
		}
		return raceData;
	}

	#endregion
}
