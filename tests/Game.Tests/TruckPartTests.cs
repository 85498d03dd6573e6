using UnityEngine;
using Xunit;

/// <summary>Truck-part visuals: suspension rods, track blend shapes and shader values, wheel hubs, the undercarriage.</summary>
public class TruckPartTests : SceneTest
{
	static GameObject Child(GameObject parent, string name, Vector3 localPosition = default(Vector3))
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		child.transform.localPosition = localPosition;
		return child;
	}

	static GameObject Inactive(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>A track mesh with its two scroll blend shapes.</summary>
	static Mesh TrackMesh()
	{
		Mesh mesh = new Mesh();
		mesh.AddBlendShapeFrame("Scroll", 100f, new Vector3[0], null, null);
		mesh.AddBlendShapeFrame("ScrollEnd", 100f, new Vector3[0], null, null);
		return mesh;
	}

	static void Near(Vector4 expected, Vector4 actual)
	{
		Assert.True((expected - actual).sqrMagnitude < 1e-8f, "expected " + expected + " but was " + actual);
	}

	[Fact]
	public void RaceTrucksRodsUndercarriageAndHubsFollowItsWheels()
	{
		Race.Open();
		TruckController truck = Race.Truck;
		Transform front = truck.transform.Find("FrontWheel");
		Transform rod = truck.transform.Find("Near/FrontRod");
		Transform anchor = front.GetComponentInChildren<SuspensionRodAnchor>().transform;
		Material undercarriage = truck.transform.Find("Near/Undercarriage").GetComponent<MeshRenderer>().material;
		Assert.NotNull(front.GetComponent<AxleController>());
		Assert.True(undercarriage.IsKeywordEnabled("UNDERCARRIAGE_LOD_ON"));
		Frames(1);
		Assert.Equal(1f, anchor.localScale.y, 4);

		// The wheel drops 0.2 under the chassis: the rod of 0.625 stretches by 0.32 and keeps pointing at the wheel.
		front.localPosition += new Vector3(0.1f, -0.2f, 0f);
		Frames(2);
		Assert.Equal(1.32f, anchor.localScale.y, 3);
		Vector3 toAnchor = (anchor.position - rod.position).normalized;
		Assert.Equal(1f, Vector3.Dot(rod.TransformDirection(new Vector3(0f, -1f, 0f)), toAnchor), 3);
		Near(new Vector4(0.1f, 0f, 0f, 0f), undercarriage.GetVector("_AxlePositions"));
		Near(new Vector4(0.2f, 0.2f, 0f, 0f), undercarriage.GetVector("_AxleSuspension"));

		// Flames hubs replace the truck's own, each locked to the wheel it sits on.
		truck.SetHubs("micro-flames-hub");
		WheelHubController hub = front.GetComponentInChildren<WheelHubController>();
		Assert.Equal("FlamesHub(Clone)", hub.name);
		Assert.Same(front, hub.Axle);
		Assert.False(front.Find("HubSpawnPoint/Hub").gameObject.activeSelf);
		Frames(1);
		Assert.True(hub.transform.Find("Standard").gameObject.activeSelf);
	}

	[Fact]
	public void EngineRevsUpWhileAPedalIsDownAndFadesBackToIdle()
	{
		UIRaceScreen hud = Race.Open();
		AudioSource engine = Race.Truck.transform.Find("Near/Engine").GetComponent<AudioSource>();
		// Faded in from silence, it idles at pitch 1 and half volume.
		Frames(30);
		Assert.True(engine.isPlaying);
		Assert.Equal(1f, engine.pitch, 3);
		Assert.Equal(0.5f, engine.volume, 3);

		// The rev curve climbs from pitch 1 to 2 over a second, entered at the idle's pitch.
		Race.Hold(hud, "Gas");
		Frames(30);
		Assert.Equal(1.48f, engine.pitch, 2);
		Frames(40);
		Assert.Equal(2f, engine.pitch, 3);
		Assert.Equal(1f, engine.volume, 3);

		// Let go, it fades back to idle over 0.3 s.
		Race.Hold(hud, "Gas", false);
		Frames(10);
		Assert.Equal(1.5f, engine.pitch, 2);
		Frames(9);
		Assert.Equal(1f, engine.pitch, 3);
	}

	[Fact]
	public void SkidooTrackScrollsItsBlendShapesWithTheWheel()
	{
		Rigidbody2D wheel = Make<Rigidbody2D>("Wheel");
		wheel.angularVelocity = 540f;
		GameObject track = Inactive("Track");
		SkinnedMeshRenderer skin = track.AddComponent<SkinnedMeshRenderer>();
		skin.sharedMesh = TrackMesh();
		track.AddComponent<SkidooTrackController>().m_wheelRigidbody = wheel;
		track.SetActive(true);

		// 540 deg/s * 0.03 over a 60th of a second scrolls back 0.27 of a cycle, to 0.73.
		Frames(1);
		Assert.Equal(54f, skin.GetBlendShapeWeight(0), 2);
		Assert.Equal(46f, skin.GetBlendShapeWeight(1), 2);

		SkidooTrackController bare = Make<SkidooTrackController>();
		Assert.False(bare.enabled);
		Assert.Contains("Log: SkidooTrackController disabled due to missing renderer.", m_log);
	}

	[Fact]
	public void TankTrackSendsItsRoadWheelHeightsToItsOwnMaterial()
	{
		Boot.Start();
		Game.RenderTextureArea.ShowVehicle("Micro", 0, "", "", "");
		Game.RenderTextureArea.ShowVehicle("Tank", 0, "", "", "");
		Transform tank = Game.RenderTextureArea.VehicleTruckController.transform;
		SkinnedMeshRenderer skin = tank.Find("Near/Track").GetComponent<SkinnedMeshRenderer>();
		tank.Find("RearWheel").GetComponent<Rigidbody2D>().angularVelocity = -360f;

		tank.Find("FrontWheel").localPosition += new Vector3(0f, 0.1f, 0f);
		tank.Find("Wheel4").localPosition += new Vector3(0f, -0.05f, 0f);
		Frames(1);
		Material material = skin.material;
		Assert.Equal(0.1f, material.GetFloat("_Suspension1"), 4);
		Assert.Equal(0f, material.GetFloat("_Suspension2"), 4);
		Assert.Equal(-0.05f, material.GetFloat("_Suspension4"), 4);
		Assert.False(Resources.Load<Material>("TankTrack").HasProperty("_Suspension1"));
		// Backwards at 360 deg/s scrolls forward 0.18 of a cycle.
		Assert.Equal(36f, skin.GetBlendShapeWeight(0), 2);
		Assert.Equal(0f, skin.GetBlendShapeWeight(1), 2);
	}
}
