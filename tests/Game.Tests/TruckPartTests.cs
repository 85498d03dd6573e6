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
	public void SuspensionRodStretchesAndTurnsTowardsItsAxle()
	{
		GameObject body = new GameObject("Body");
		GameObject axle = Child(body, "Axle", new Vector3(0f, -0.5f, 1f));
		GameObject rod = Inactive("Rod");
		rod.transform.SetParent(body.transform, false);
		rod.transform.localPosition = new Vector3(0f, 0f, 1f);
		SuspensionRodAnchor anchor = Child(rod, "Anchor", new Vector3(0f, -0.5f, 0f)).AddComponent<SuspensionRodAnchor>();
		rod.AddComponent<SuspensionRodController>().m_axle = axle;
		rod.SetActive(true);
		Frames(1);
		Assert.Same(axle.transform, anchor.transform.parent);
		Assert.Equal(1f, anchor.transform.localScale.y, 4);

		// The wheel drops 0.2: the rod of length 0.8 stretches by a quarter and keeps pointing at the anchor.
		axle.transform.localPosition += new Vector3(0.1f, -0.2f, 0f);
		Frames(2);
		Assert.Equal(1.25f, anchor.transform.localScale.y, 3);
		Vector3 toAnchor = (anchor.transform.position - rod.transform.position).normalized;
		Assert.Equal(1f, Vector3.Dot(rod.transform.TransformDirection(new Vector3(0f, -1f, 0f)), toAnchor), 3);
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
	public void TankTrackSendsWheelHeightsToItsOwnMaterial()
	{
		GameObject tank = Inactive("Tank");
		SkinnedMeshRenderer skin = tank.AddComponent<SkinnedMeshRenderer>();
		Material shared = new Material(Shader.Find("TankTrack"));
		skin.sharedMaterial = shared;
		skin.sharedMesh = TrackMesh();
		TankTrackController track = tank.AddComponent<TankTrackController>();
		track.m_wheel1 = Child(tank, "Wheel1").transform;
		track.m_wheel2 = Child(tank, "Wheel2").transform;
		track.m_wheel3 = Child(tank, "Wheel3").transform;
		track.m_wheel4 = Child(tank, "Wheel4", new Vector3(0f, 0.3f, 0f)).transform;
		track.m_wheel5 = Child(tank, "Wheel5").transform;
		track.m_wheelRigidbody = Make<Rigidbody2D>("Sprocket");
		track.m_wheelRigidbody.angularVelocity = -360f;
		tank.SetActive(true);

		track.m_wheel1.localPosition += new Vector3(0f, 0.1f, 0f);
		track.m_wheel4.localPosition += new Vector3(0f, -0.05f, 0f);
		Frames(1);
		Material material = skin.material;
		Assert.NotSame(shared, material);
		Assert.Equal(0.1f, material.GetFloat("_Suspension1"), 4);
		Assert.Equal(0f, material.GetFloat("_Suspension2"), 4);
		Assert.Equal(-0.05f, material.GetFloat("_Suspension4"), 4);
		Assert.False(shared.HasProperty("_Suspension1"));
		// Backwards at 360 deg/s scrolls forward 0.18 of a cycle.
		Assert.Equal(36f, skin.GetBlendShapeWeight(0), 2);
		Assert.Equal(0f, skin.GetBlendShapeWeight(1), 2);
	}

	[Fact]
	public void WheelHubShowsItsMeshesByViewAndFollowsTheAxlesTurn()
	{
		Camera camera = Make<Camera>("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 0f, -10f);
		WheelHubController hub = Make<WheelHubController>("Hub");
		GameObject standard = Child(hub.gameObject, "Standard");
		GameObject blurred = Child(hub.gameObject, "Blurred");
		hub.m_viewDirectionDisableThreshold = 0.5f;
		Frames(1);
		Assert.True(standard.activeSelf && blurred.activeSelf);

		// Seen edge on, the hub's meshes are hidden.
		hub.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		Frames(1);
		Assert.False(standard.activeSelf || blurred.activeSelf);

		hub.transform.rotation = Quaternion.identity;
		GameObject axle = new GameObject("Axle");
		axle.transform.rotation = Quaternion.Euler(0f, 0f, 30f);
		hub.Axle = axle.transform;
		hub.m_lockRotationToAxle = true;
		Frames(1);
		Assert.True(standard.activeSelf);
		Assert.Equal(30f, hub.transform.localEulerAngles.z, 3);
		Assert.Equal(0f, hub.transform.localEulerAngles.y, 3);
	}

	[Fact]
	public void UnderCarriageSendsAxleMovesToItsMaterial()
	{
		GameObject truck = Inactive("Truck");
		GameObject front = Child(truck, "FrontAxle", new Vector3(1.5f, -0.3f, 0f));
		GameObject rear = Child(truck, "RearAxle", new Vector3(-1.5f, -0.3f, 0f));
		MeshRenderer renderer = truck.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = new Material(Shader.Find("Undercarriage"));
		UnderCarriageController undercarriage = truck.AddComponent<UnderCarriageController>();
		undercarriage.m_frontAxle = front;
		undercarriage.m_rearAxle = rear;
		truck.SetActive(true);
		Material material = renderer.material;
		Assert.True(material.IsKeywordEnabled("UNDERCARRIAGE_LOD_ON"));
		Assert.False(material.IsKeywordEnabled("UNDERCARRIAGE_LOD_OFF"));

		front.transform.localPosition += new Vector3(0.2f, -0.1f, 0f);
		Frames(1);
		Near(new Vector4(0.2f, 0f, 0f, 0f), material.GetVector("_AxlePositions"));
		Near(new Vector4(0.1f, 0.1f, 0f, 0f), material.GetVector("_AxleSuspension"));
		Near(new Vector3(0.2f, -0.1f, 0f), material.GetMatrix("_AxleFront").MultiplyPoint3x4(Vector3.zero));
		Near(Vector3.zero, material.GetMatrix("_AxleRear").MultiplyPoint3x4(Vector3.zero));

		undercarriage.enabled = false;
		Assert.True(material.IsKeywordEnabled("UNDERCARRIAGE_LOD_OFF"));
		Assert.False(material.IsKeywordEnabled("UNDERCARRIAGE_LOD_ON"));
	}
}
