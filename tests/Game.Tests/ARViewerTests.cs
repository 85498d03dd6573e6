/*
 * Drives the AR vehicle viewer end to end in one scene test: a plane set on the AR session stands
 * for the detected surface, a tap places the truck on it, then drag, zoom and photo are checked,
 * and closing must bring back the normal camera and the truck's scale.
 */
using UnityEngine;
using UnityEngine.XR.iOS;
using Xunit;

public class ARViewerTests : SceneTest
{
	/// <summary>
	/// The plane and the axes dictionary are static, so they are cleared here; otherwise later
	/// tests would still see the wall and the drag.
	/// </summary>
	public override void Dispose()
	{
		UnityARSessionNativeInterface.Plane = null;
		Input.s_axes.Clear();
		base.Dispose();
	}

	/// <summary>
	/// Reads activeSelf, so a child counts as shown even under a hidden parent; a wrong path makes
	/// Find return null and the read throws.
	/// </summary>
	static bool Shown(Component viewer, string child)
	{
		return viewer.transform.Find(child).gameObject.activeSelf;
	}

	[Fact]
	public void TruckIsPlacedAtTheTappedSurfaceThenRotatedZoomedAndPhotographed()
	{
		Boot.Start();
		RenderTextureArea area = Game.RenderTextureArea;
		// The device's camera sees a wall 3 m in front of it.
		UnityARSessionNativeInterface.Plane = (area.ARCamera.transform.position + new Vector3(0f, 0f, 3f), new Vector3(0f, 0f, -1f));
		// The photo step expects this object, found by its name, to be hidden and shown again by
		// the viewer.
		GameObject backBar = new GameObject("TopBarBackAR(Clone)");
		UIARVehicleViewer viewer = Object.Instantiate(Resources.Load<GameObject>("UI/ARVehicleViewer"), Game.ScreenManager.transform).GetComponent<UIARVehicleViewer>();
		viewer.Open();
		Assert.True(area.ARCamera.gameObject.activeSelf);
		Assert.False(area.CameraRoot.gameObject.activeSelf);
		// Until a surface is tapped, the truck waits parked far from the camera.
		Assert.Equal(new Vector3(1000f, 0f, 0f), area.TruckRoot.localPosition);
		Frames(3);
		Assert.True(Shown(viewer, "TapToPlace"));
		Assert.False(Shown(viewer, "MoveCamera"));

		viewer.OnPointerDown(null);
		viewer.OnPointerUp(null);
		Frames(1);
		// From the wall set above: the truck lands at the camera's z plus 3 m, to three decimals.
		Assert.Equal(area.ARCamera.transform.position.z + 3f, area.TruckRoot.localPosition.z, 3);
		Assert.True(area.TruckRoot.localPosition.x < area.ARCamera.transform.position.x);
		Assert.True(Shown(viewer, "ButtonCallouts"));
		Assert.False(Shown(viewer, "TapToPlace"));

		Input.s_axes["Mouse X"] = 10f;
		viewer.OnVehicleDrag(null);
		// A Mouse X of 10 turns the truck to 330°, that is −30°.
		Assert.Equal(330f, area.TruckRoot.localEulerAngles.y, 3);
		ConnectionTests.Press(viewer, "ButtonCallouts/ZoomIn");
		ConnectionTests.Press(viewer, "ButtonCallouts/ZoomOut");
		ConnectionTests.Press(viewer, "ButtonCallouts/ZoomOut");
		// One zoom in and two zoom outs leave the scale at 0.025.
		Assert.Equal(0.025f, area.TruckRoot.localScale.x, 5);

		ConnectionTests.Press(viewer, "ButtonCallouts/TakePhoto");
		Assert.False(Shown(viewer, "ButtonCallouts") || backBar.activeSelf);
		Assert.True(Shown(viewer, "PhotoWatermark"));
		Assert.Contains(m_log, line => line.StartsWith("Log: ZalnoviaDevice: screenshot for album"));
		// Reports the photo as not saved; the callouts and back bar return and a confirm popup
		// opens.
		viewer.SendMessage("OnPhotoComplete", false);
		Assert.True(Shown(viewer, "ButtonCallouts") && backBar.activeSelf);
		Assert.True(Game.ScreenManager.IsPopupOpen(PopupNames.ConfirmPopup));

		viewer.Close();
		Assert.True(area.CameraRoot.gameObject.activeSelf);
		Assert.False(area.ARCamera.gameObject.activeSelf);
		Assert.Equal(Vector3.one, area.TruckRoot.localScale);
	}
}
