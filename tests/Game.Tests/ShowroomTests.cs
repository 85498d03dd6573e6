using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The garage's showroom, which renders the trucks for the screens, and the blur of the cameras.</summary>
public class ShowroomTests : SceneTest
{
	static bool Faces(Transform transform, float yaw)
	{
		return Quaternion.Angle(transform.localRotation, Quaternion.Euler(0f, yaw, 0f)) < 0.01f;
	}

	[Fact]
	public void ShowroomFramesTheSelectedTruckRendersOneOffsAndADragTurnsTheView()
	{
		Boot.Start();
		RenderTextureArea showroom = Game.RenderTextureArea;
		Camera camera = showroom.TruckCamera;
		Assert.Same(showroom.PlayerRenderTexture, camera.targetTexture);
		Assert.Equal(Screen.height, showroom.PlayerRenderTexture.height);
		// A one-off render before any truck is shown (a truck's unlock popup from the main screen) leaves the camera on the player's texture.
		showroom.ShowVehicle("Micro", 0, "", "", "", true, RenderTextureArea.RenderTarget.Opponent);
		Assert.Same(showroom.PlayerRenderTexture, camera.targetTexture);

		// The truck stands still on the plinth, drawn by the showroom camera, which frames it with its settings at once.
		showroom.ShowVehicle("Buggy", 0, "Default", "Default", "Default");
		TruckController buggy = showroom.VehicleTruckController;
		Assert.Equal("Buggy", buggy.name);
		Assert.True(buggy.gameObject.activeSelf);
		Assert.True(buggy.IsInPreviewMode);
		Assert.True(buggy.RigidBodyNear.isKinematic);
		Assert.Equal(LayerMask.NameToLayer("UI 3D"), buggy.transform.Find("Near/Body").gameObject.layer);
		Assert.Equal(55f, camera.fieldOfView);
		Assert.Equal(-8f, camera.transform.localPosition.z);
		Assert.Equal(2.5f, showroom.CameraRoot.localPosition.y);
		Assert.True(Faces(showroom.CameraRoot, -40f));

		// The camera blurs what lies past the truck it looks at, a light of the background drawn as an out-of-focus disc.
		showroom.ShowBackground("Tropical");
		Frames(1);
		Assert.True(camera.GetComponent<BlurZalnovia>().enabled);
		Assert.Equal(8f, Shader.GetGlobalFloat("_BlurStart"), 3);
		Assert.Equal(13f, Shader.GetGlobalFloat("_BlurEnd"), 3);
		Assert.True(Object.FindObjectOfType<BokehController>().BokehObject.activeSelf);

		// A one-off render into the opponent's texture leaves the Buggy on show and the camera on the player's texture.
		showroom.ShowVehicle("Micro", 0, "", "", "", true, RenderTextureArea.RenderTarget.Opponent);
		Assert.Same(buggy, showroom.VehicleTruckController);
		Assert.True(buggy.gameObject.activeSelf);
		Assert.False(showroom.TruckRoot.GetComponentsInChildren<TruckController>(true).First(truck => truck.name == "Micro").gameObject.activeSelf);
		Assert.Same(showroom.PlayerRenderTexture, camera.targetTexture);

		// A drag turns the view about the truck; zoomed in on the mascot, a drag swings back to the whole truck.
		showroom.Drag(30f);
		Assert.True(Faces(showroom.CameraRoot, -10f));
		showroom.FocusOn(CustomisationItem.Category.Mascots);
		Assert.True(FramesUntil(() => camera.fieldOfView == 45f));
		showroom.Drag(10f);
		Assert.True(FramesUntil(() => camera.fieldOfView == 55f));
		Assert.True(Faces(showroom.CameraRoot, -40f));

		showroom.Hide();
		Assert.False(buggy.gameObject.activeSelf);
		Assert.False(showroom.BackgroundCamera.enabled);

		// In the garage, the coins of the watch-to-earn reward take the truck's colour each time they show.
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.VehicleSelect);
		GameObject reward = Game.ScreenManager.CurrentScreen.transform.Find("W2EButton/Reward").gameObject;
		Material coins = reward.GetComponentInChildren<Image>().material;
		coins.SetColor("_Color", Color.white);
		reward.SetActive(false);
		reward.SetActive(true);
		Assert.Equal(Game.Player.LoadedTruck.Colour, coins.GetColor("_Color"));
	}

	[Fact]
	public void BlurSetsItsShaderGlobalsAndSizesItsPassesByQuality()
	{
		int quality = QualitySettings.GetQualityLevel();
		try
		{
			QualitySettings.SetQualityLevel(0);
			GameObject view = new GameObject("View");
			view.SetActive(false);
			Camera camera = view.AddComponent<Camera>();
			camera.nearClipPlane = 0.3f;
			camera.farClipPlane = 100f;
			BlurZalnovia blur = view.AddComponent<BlurZalnovia>();
			blur.m_focusDistance = 10f;
			blur.m_focusFadeOutDistance = 5f;
			view.SetActive(true);
			Frames(1);

			// The blur runs from the focus over the fade, in a helper camera drawn first at the low quality's size.
			Assert.Equal(10f, Shader.GetGlobalFloat("_BlurStart"));
			Assert.Equal(15f, Shader.GetGlobalFloat("_BlurEnd"));
			BlurZalnoviaSeparatePass pass = Object.FindObjectOfType<BlurZalnoviaSeparatePass>();
			Assert.Equal(1, pass.m_blurIterations);
			Assert.Equal(480 >> 2, pass.m_blurredTexture.width);
			Assert.Same(pass.m_blurredTexture, Shader.GetGlobalTexture("_FinalBlur"));
			Assert.Equal(camera.depth - 0.5f, pass.GetComponent<Camera>().depth);

			// A focus object 95 ahead: the blur starts there and ends at the far plane.
			blur.m_focusTransform = new GameObject("Focus").transform;
			blur.m_focusTransform.position = new Vector3(0f, 0f, 95f);
			Frames(1);
			Assert.Equal(95f, Shader.GetGlobalFloat("_BlurStart"));
			Assert.Equal(100f, Shader.GetGlobalFloat("_BlurEnd"));

			// Switched off, the blur gives the camera back its own clear; not rendered in one pass, the camera is back on with the separate pass.
			blur.enabled = false;
			Assert.Equal(CameraClearFlags.Skybox, camera.clearFlags);
			blur.enabled = true;
			blur.m_render = blur.m_renderSeparatePass = false;
			Frames(1);
			blur.m_renderSeparatePass = true;
			Frames(1);
			Assert.True(camera.enabled);

			// At the top quality the passes blur twice at full size; blended, the frame is blurred as an image effect.
			QualitySettings.SetQualityLevel(2);
			BlurZalnovia blended = new GameObject("Blended", typeof(Camera)).AddComponent<BlurZalnovia>();
			blended.m_renderSeparatePass = false;
			blended.m_noBlending = false;
			Frames(1);
			BlurZalnoviaOnRenderImage image = blended.GetComponent<BlurZalnoviaOnRenderImage>();
			Assert.Equal(2, image.m_blurIterations);
			Assert.Equal(960, image.m_rtWidth);
			Assert.False(image.m_renderSeparatePass);
		}
		finally
		{
			QualitySettings.SetQualityLevel(quality);
		}
	}
}
