using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One piece of a level's track: its type, its ground shape (HillCurve, whose first key sits at
/// m_startPos) and what is placed on it. Level chains the sections one after another and builds
/// their pieces.
/// </summary>
public class LevelSection : MonoBehaviour
{
	/// <summary>
	/// Spacing, in world units along x, of the points sampled from the hill curve for colliders,
	/// meshes and the water surface.
	/// </summary>
	public const float k_edgeStep = 1.0f;
	/// <summary>
	/// Depth below the water line that the water trigger reaches.
	/// </summary>
	private const float k_waterDepth = 20.0f;
	private const int k_waterGridColumns = 16;

	public enum LevelSectionType
	{
		Hill,
		FinishLine,
		CarCrushing,
		Ravine,
		Drawbridge,
		Loop,
		Booster,
		FlipFlaps,
		Switchback,
		SeeSaw,
		PowerPulley,
		BoulderBash,
		SeeSawSmash,
		WreckingBall,
		DoorDrop,
		Catapult,
		Checkpoint
	}

	public enum BridgeType
	{
		None,
		Rope,
		Crumble,
		Platform
	}

	public enum LoopType
	{
		Full,
		Double,
		Split
	}

	/// <summary>
	/// The order matters: the value is the surface index that RavineSection and the tile assets
	/// use (0 tarmac, 1 sand, 2 ice, 3 snow, 4 mud).
	/// </summary>
	public enum SurfaceType
	{
		Tarmac,
		Sand,
		Ice,
		Snow,
		Mud,
		Rock
	}

	/// <summary>
	/// The prop prefab loaded for a prop is "Prop" plus the type name.
	/// </summary>
	public enum PropType
	{
		Trailer,
		TrailerB,
		Ball,
		ExplosiveIncendiary,
		ExplosiveShockwave,
		Log,
		LogB,
		Fan,
		Tyre,
		Kicker,
		Boulder,
		Platform
	}

	/// <summary>
	/// A coin placed on the section; m_position is relative to the curve's first key.
	/// </summary>
	[Serializable]
	public class Coin
	{
		public Vector3 m_position;
		[Range(1, 3)] public int m_value = 1;
		[NonSerialized] public bool m_collected;
	}

	/// <summary>
	/// A fuel can placed on the section; m_position is relative to the curve's first key.
	/// </summary>
	[Serializable]
	public class Fuel
	{
		public Vector3 m_position;
		[NonSerialized] public bool m_collected;
	}

	/// <summary>
	/// A prop placed on the section, with the values its PropObject instances take over.
	/// </summary>
	[Serializable]
	public class Prop
	{
		public PropType m_type;
		public Vector3 m_position;
		public Vector3 m_handleOffset;
		public float m_rotation;
		public bool m_waitForTrigger;
		public float m_triggerDistance = -10f;
		public float m_windForce = 1f;
		public float m_windDistance = 15f;

		[NonSerialized] public PropObject m_propInstancePlayer;
		[NonSerialized] public PropObject m_propInstanceOpponent;

		/// <summary>
		/// The offset of the prop's handle from its pivot, taken off its position when it is placed.
		/// </summary>
		public Vector3 HandleOffset
		{
			get { return m_handleOffset; }
		}
	}

	/// <summary>
	/// The tile prefabs of a switchback; any left unset are loaded from the fallback environment by
	/// the level and cached here.
	/// </summary>
	[Serializable]
	public class Switchback
	{
		public GameObject m_leftMainPrefab;
		public GameObject m_leftStartPrefab;
		public GameObject m_leftEndPrefab;
		public GameObject m_rightMainPrefab;
		public GameObject m_rightStartPrefab;
		public GameObject m_rightEndPrefab;
	}

	/// <summary>
	/// The drawbridge settings that the level copies onto both drawbridge halves of the section.
	/// </summary>
	[Serializable]
	public class Drawbridge
	{
		public DrawBridgeSection.Length m_length;
		public bool m_hingeFromRight;
		public bool m_startOpen;
		public bool m_waitForTrigger;
		public bool m_instantRotate;
		public float m_triggerDistance = -10f;
		public float m_openingTime = 1f;
		public float m_openTime = 1f;
		public float m_closingTime = 1f;
		public float m_closedTime = 1f;
		public float m_openAngle = 90f;
	}

	public LevelSectionType m_type;
	public SurfaceType m_surfaceType;
	public BridgeType m_bridgeType;
	public LoopType m_loopType;

	[SerializeField] private AnimationCurve m_hillCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(20f, 0f));

	// Ravine
	public float m_ravineWidth;
	// Car crushing
	public int m_configID;
	// Booster
	public float m_boostForce = 5.0f;
	// Water pool
	public bool m_waterPool;
	public float m_waterPoolDepth = 0.5f;

	public Drawbridge m_drawbridge = new Drawbridge();
	public Switchback m_switchback = new Switchback();

	public List<Coin> m_coins = new List<Coin>();
	public List<Fuel> m_fuel = new List<Fuel>();
	public List<Prop> m_props = new List<Prop>();

	// Set by the level when it places the section.
	[NonSerialized] public Vector3 m_startPos;
	[NonSerialized] public Vector3 m_endPos;
	[NonSerialized] public GameObject m_booster;

	// Finish line tile, set by the level.
	[NonSerialized] public Mesh m_endMesh;
	[NonSerialized] public Material m_checkerMaterial;
	[NonSerialized] public Material m_endMaterial;

	// Water pool values, worked out by CalculateWaterPoolValues.
	private float m_waterLevel;
	private float m_waterStartX;
	private float m_waterEndX;
	private GameObject m_waterSurface;

	private readonly List<Vector2> m_edgePoints = new List<Vector2>();

	public AnimationCurve HillCurve
	{
		get { return m_hillCurve; }
		set { m_hillCurve = value; }
	}

	public Vector3 StartPos
	{
		get { return m_startPos; }
	}

	public Vector3 EndPos
	{
		get { return m_endPos; }
	}

	/// <summary>
	/// The ground of the section in world space, from its start to its end, sampled every
	/// k_edgeStep. Filled by UpdateEdges.
	/// </summary>
	public List<Vector2> EdgePoints
	{
		get { return m_edgePoints; }
	}

	public float WaterLevel
	{
		get { return m_waterLevel; }
	}

	public float WaterStartX
	{
		get { return m_waterStartX; }
	}

	/// <summary>
	/// The world height of the ground at x, read from the hill curve; x is clamped to the section.
	/// </summary>
	public float GetHeight(float x)
	{
		Keyframe[] keys = m_hillCurve.keys;
		float time = Mathf.Clamp(keys[0].time + (x - m_startPos.x), keys[0].time, keys[keys.Length - 1].time);
		return m_startPos.y + m_hillCurve.Evaluate(time) - m_hillCurve.Evaluate(keys[0].time);
	}

	/// <summary>
	/// The world position of a point given relative to the curve's first key, as coins, fuel and
	/// props store theirs.
	/// </summary>
	public Vector3 GetWorldPosition(Vector3 localPosition)
	{
		Keyframe first = m_hillCurve.keys[0];
		return m_startPos + localPosition - new Vector3(first.time, first.value, 0f);
	}

	#region Edges

	/// <summary>
	/// Samples the hill curve into the section's edge points, from m_startPos to m_endPos.
	/// </summary>
	public void UpdateEdges()
	{
		m_edgePoints.Clear();
		float length = m_endPos.x - m_startPos.x;
		int steps = Mathf.Max(1, Mathf.CeilToInt(length / k_edgeStep));
		for (int i = 0; i <= steps; ++i)
		{
			float x = m_startPos.x + length * i / steps;
			m_edgePoints.Add(new Vector2(x, GetHeight(x)));
		}
	}

	/// <summary>
	/// Lays the edge tiles of the section: the start tile at its start, main tiles along the
	/// ground and the end tile at its end.
	/// </summary>
	public void UpdateEdges(GameObject mainPrefab, GameObject startPrefab, GameObject endPrefab)
	{
		LayTiles("Edges", mainPrefab, startPrefab, endPrefab, false);
	}

	/// <summary>
	/// Lays the far side of a switchback: the same tiles as the edges, mirrored to face back along
	/// the track.
	/// </summary>
	public void CreateSwitchback(GameObject mainPrefab, GameObject startPrefab, GameObject endPrefab)
	{
		LayTiles("Switchback", mainPrefab, startPrefab, endPrefab, true);
	}

	private void LayTiles(string holderName, GameObject mainPrefab, GameObject startPrefab, GameObject endPrefab, bool mirror)
	{
		// Tiles from an earlier build are replaced.
		Transform oldHolder = transform.Find(holderName);
		if (oldHolder)
		{
			Destroy(oldHolder.gameObject);
		}

		if (m_edgePoints.Count == 0)
		{
			UpdateEdges();
		}

		GameObject holder = new GameObject(holderName);
		holder.tag = "LevelAsset";
		holder.transform.SetParent(transform, false);

		Vector3 scale = mirror ? new Vector3(-1f, 1f, 1f) : Vector3.one;
		for (int i = 0; i < m_edgePoints.Count; ++i)
		{
			GameObject prefab = i == 0 ? startPrefab : (i == m_edgePoints.Count - 1 ? endPrefab : mainPrefab);
			if (prefab == null)
			{
				continue;
			}
			GameObject tile = Instantiate(prefab, m_edgePoints[i], Quaternion.identity, holder.transform);
			tile.tag = "LevelAsset";
			tile.transform.localScale = scale;
		}
	}

	#endregion

	#region Water pool

	/// <summary>
	/// Fills the dip of the hill with water up to the lower of its two rims, less the pool depth
	/// setting, and finds where the water line meets the ground on each side.
	/// </summary>
	public void CalculateWaterPoolValues()
	{
		float rim = Mathf.Min(GetHeight(m_startPos.x), GetHeight(m_endPos.x));
		m_waterLevel = rim - m_waterPoolDepth;

		float step = k_edgeStep * 0.25f;
		m_waterStartX = m_startPos.x;
		while (m_waterStartX < m_endPos.x && GetHeight(m_waterStartX) >= m_waterLevel)
		{
			m_waterStartX += step;
		}
		m_waterEndX = m_endPos.x;
		while (m_waterEndX > m_waterStartX && GetHeight(m_waterEndX) >= m_waterLevel)
		{
			m_waterEndX -= step;
		}
	}

	/// <summary>
	/// Builds the water of a pool section: a grid mesh across the surface and a "Water" trigger
	/// down from the water line, which the trucks' ground detectors read. Sections without a pool
	/// get none.
	/// </summary>
	public void GenerateWaterSurface()
	{
		if (m_waterSurface)
		{
			Destroy(m_waterSurface);
			m_waterSurface = null;
		}

		if (!m_waterPool || m_waterEndX <= m_waterStartX)
		{
			return;
		}

		float width = m_waterEndX - m_waterStartX;
		m_waterSurface = new GameObject("WaterSurface");
		m_waterSurface.tag = "Water";
		m_waterSurface.transform.SetParent(transform, false);
		m_waterSurface.transform.position = new Vector3(m_waterStartX, m_waterLevel, 0f);

		Vector3[] vertices = new Vector3[(k_waterGridColumns + 1) * 2];
		Vector2[] uvs = new Vector2[vertices.Length];
		int[] triangles = new int[k_waterGridColumns * 6];
		for (int i = 0; i <= k_waterGridColumns; ++i)
		{
			float u = (float)i / k_waterGridColumns;
			// Front and back rows span both lanes.
			vertices[i * 2] = new Vector3(u * width, 0f, -6f);
			vertices[i * 2 + 1] = new Vector3(u * width, 0f, 6f);
			uvs[i * 2] = new Vector2(u, 0f);
			uvs[i * 2 + 1] = new Vector2(u, 1f);
			if (i < k_waterGridColumns)
			{
				int t = i * 6;
				triangles[t] = i * 2;
				triangles[t + 1] = i * 2 + 1;
				triangles[t + 2] = i * 2 + 2;
				triangles[t + 3] = i * 2 + 1;
				triangles[t + 4] = i * 2 + 3;
				triangles[t + 5] = i * 2 + 2;
			}
		}

		Mesh mesh = new Mesh();
		mesh.name = name + "Water";
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		m_waterSurface.AddComponent<MeshFilter>().sharedMesh = mesh;
		m_waterSurface.AddComponent<MeshRenderer>();

		BoxCollider2D trigger = m_waterSurface.AddComponent<BoxCollider2D>();
		trigger.isTrigger = true;
		trigger.size = new Vector2(width, k_waterDepth);
		trigger.offset = new Vector2(width * 0.5f, -k_waterDepth * 0.5f);
	}

	#endregion
}
