using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR.iOS;

/// <summary>
/// Screen that shows the last previewed truck in the AR camera feed. It moves through three
/// prompts: move the camera, then tap to place, then the button callouts.
/// </summary>
public class UIARVehicleViewer : ZalnoviaScreenBase
{
	// Max duration for a tap gesture
	private const float k_maxClickDuration = 0.3f;

	[SerializeField] private uint m_numPointsToShow = 100;
	[SerializeField] private RawImage m_backgroundImage;
	[SerializeField] private RawImage m_vehicleImage;
	[SerializeField] private GameObject m_pointCloudPrefab;
	[SerializeField] private GameObject m_planePrefab;
	[SerializeField] private GameObject m_tapToPlace;
	[SerializeField] private GameObject m_moveCamera;
	[SerializeField] private GameObject m_buttonCallouts;
	[SerializeField] private GameObject m_photoWatermark;
	private GameObject m_backBar;

	// AR camera manager and original camera settings
	private UnityARCameraManager m_arCameraManager;
	private int m_orgCullingMask;
	private CameraClearFlags m_orgClearFlags;
	private Color m_orgBackgroundColor;

	// Keep track of when we are clicking
	private float m_clickDownTime;

	// Scale
	private float m_currentTruckScale = 0.05f;
	private float m_dragGain = 3.0f;

	// AR readiness
	private bool m_arReady;
	private bool m_isTruckPlacable;
	private bool m_hasTruckBeenPlaced;

	public
	override void OnWillTransitionIn()
	{
		// Initialise AR state
		m_hasTruckBeenPlaced = false;
		m_arReady = false;
		m_isTruckPlacable = false;

		// Hide everything
		m_buttonCallouts.SetActive(false);
		m_photoWatermark.SetActive(false);
		m_moveCamera.SetActive(false);
		m_tapToPlace.SetActive(false);

		// Configure the main camera as an AR camera
		Game.RenderTextureArea.ARCamera.targetTexture = Game.RenderTextureArea.BackgroundRenderTexture;
		m_backgroundImage.texture = Game.RenderTextureArea.BackgroundRenderTexture;
		m_vehicleImage.enabled = false;
		Game.RenderTextureArea.Callback = null;

		// Switch over to the AR camera
		Game.RenderTextureArea.CameraRoot.gameObject.SetActive(false);
		Game.RenderTextureArea.ARCamera.gameObject.SetActive(true);
		Game.GameCamera.DisableCamera();
		Player player = Game.Player;
		Truck selected_truck = player.LastPreviewedTruck;
		Game.RenderTextureArea.ShowVehicle(selected_truck.Name, selected_truck.SelectedPrestigeLevel, selected_truck.EquippedPaintJobID, selected_truck.EquippedMascotID, selected_truck.EquippedHubID);

		// Position the truck at a reasonable 3D location
		m_currentTruckScale = 0.05f;
		// The truck stays off to the side until a tap places it, so it cannot show at the origin
		// before a surface is found.
		Game.RenderTextureArea.TruckRoot.localPosition = new Vector3(1000, 0, 0); // Just out of view at first
		Game.RenderTextureArea.TruckRoot.localEulerAngles = new Vector3(0, 0, 0);
		Game.RenderTextureArea.TruckRoot.localScale = new Vector3(m_currentTruckScale, m_currentTruckScale, m_currentTruckScale);

		// Now configure the stuff to get the device moving
		m_arCameraManager = GetComponent<UnityARCameraManager>();
		m_arCameraManager.m_camera = Game.RenderTextureArea.ARCamera;
		m_arCameraManager.enabled = true;

		// Match the AR session clip planes to the AR camera
		UnityARSessionNativeInterface.GetARSessionNativeInterface().SetCameraClipPlanes(m_arCameraManager.m_camera.nearClipPlane, m_arCameraManager.m_camera.farClipPlane);

		// Handle the base
		base.OnWillTransitionIn();

		// Start tracking AR
		UnityARSessionNativeInterface.ARFrameUpdatedEvent += ARReady;

		// Start looking for a plane
		StartCoroutine(UpdateUserFeedback());
	}

	public
	override void OnHasTransitionedIn()
	{
		base.OnHasTransitionedIn();
		// Looked up by name once the transition in has finished. OnTakePhoto and OnPhotoComplete
		// use this field, so it stays null until this lookup has run.
		m_backBar = GameObject.Find("TopBarBackAR(Clone)");
	}

	public
	override void OnWillTransitionOut()
	{
		// Switch back from the AR camera
		m_arCameraManager.m_camera = null;
		m_arCameraManager.enabled = false;
		Game.RenderTextureArea.CameraRoot.gameObject.SetActive(true);
		Game.RenderTextureArea.ARCamera.gameObject.SetActive(false);
		Game.GameCamera.EnableCamera();
		Game.RenderTextureArea.TruckRoot.localPosition = new Vector3(0, 0, 0);
		Game.RenderTextureArea.TruckRoot.localEulerAngles = new Vector3(0, 0, 0);
		Game.RenderTextureArea.TruckRoot.localScale = new Vector3(1, 1, 1);

		base.OnWillTransitionOut();
	}

	// AR content placement
	bool DoHitTest(Vector3 screenPos, out Vector3 arWorldPos)
	{
		arWorldPos = Vector3.zero;
		// The hit test takes viewport coordinates from 0 to 1, so the screen point is converted
		// with the background camera first.
		Vector3 viewPortPoint = Game.RenderTextureArea.BackgroundCamera.ScreenToViewportPoint(screenPos);
		ARHitTestResultType[] resultTypes = { ARHitTestResultType.ARHitTestResultTypeFeaturePoint };
		ARPoint hitPoint = new ARPoint() { x = viewPortPoint.x, y = viewPortPoint.y };
		// Only feature points are tested. The first type that has any hits returns its first hit's
		// position.
		foreach (ARHitTestResultType resultType in resultTypes)
		{
			List<ARHitTestResult> hits = UnityARSessionNativeInterface.GetARSessionNativeInterface().HitTest(hitPoint, resultType);
			if (hits.Count > 0)
			{
				ZalnoviaCore.Log(string.Format("AR HitTest: {0},{1}->{2},{3}={4} hits of type {5}", Input.mousePosition.x, Input.mousePosition.y, viewPortPoint.x, viewPortPoint.y, hits.Count, resultType));
				// Grab the first ray cast result
				foreach (var hit in hits)
				{
					arWorldPos = UnityARMatrixOps.GetPosition(hit.worldTransform);
					return true;
				}

				// Stop iterating over hit types if one succeeded
				break;
			}
		}
		return false;
	}

	// Check for taps, and place the object
	public
	void OnPointerDown(BaseEventData data)
	{
		m_clickDownTime = Time.realtimeSinceStartup;
	}

	public
	void OnPointerUp(BaseEventData data)
	{
		// Only presses shorter than 0.3 s count as taps, so a rotate drag that ends on release
		// never moves the truck.
		if (Time.realtimeSinceStartup - m_clickDownTime < k_maxClickDuration)
		{
			Vector3 arWorldPos;
			// m_isTruckPlacable becomes true only after a hit at the screen centre, so a tap is
			// ignored before any surface is found.
			if (m_isTruckPlacable && DoHitTest(Input.mousePosition, out arWorldPos))
			{
				// Position the truck at the point of intersection
				Game.RenderTextureArea.TruckRoot.localPosition = arWorldPos;
				m_hasTruckBeenPlaced = true;
			}
		}
	}

	public
	void OnVehicleDrag(BaseEventData data)
	{
		// Only horizontal pointer motion rotates the truck about its own up axis. The gain of 3
		// turns one unit of axis motion into 3 degrees.
		float mouseX = Input.GetAxis("Mouse X") * m_dragGain;
		Game.RenderTextureArea.TruckRoot.Rotate(new Vector3(0, -mouseX, 0), Space.Self);
	}

	public
	void OnZoomOut()
	{
		// Each step halves or doubles the scale with no limit. From 0.05, two zoom outs give
		// 0.0125.
		m_currentTruckScale /= 2.0f;
		Game.RenderTextureArea.TruckRoot.localScale = new Vector3(m_currentTruckScale, m_currentTruckScale, m_currentTruckScale);
	}

	public
	void OnZoomIn()
	{
		m_currentTruckScale *= 2.0f;
		Game.RenderTextureArea.TruckRoot.localScale = new Vector3(m_currentTruckScale, m_currentTruckScale, m_currentTruckScale);
	}

	public
	void OnTakePhoto()
	{
		// Hide Ui and back bar
		m_tapToPlace.SetActive(false);
		m_buttonCallouts.SetActive(false);
		// UI is hidden before the capture so only the truck, the feed and the watermark appear in
		// the saved photo.
		m_backBar.SetActive(false);
		m_photoWatermark.SetActive(true);

		// Set String for photo album
		string albumName = ZalnoviaText.Localise(LocalisationKeys.STUNT_NOTIFICATION_TITLE);
		ZalnoviaCore.SaveScreenshotToPhotoAlbum(albumName);
	}

	void OnPhotoComplete(bool success)
	{
		// Show the result and re show the UI
		LocalisationKeys message = success ? LocalisationKeys.STUNT_NOTIFICATION_CONFIRM : LocalisationKeys.STUNT_NOTIFICATION_DENY;
		UIConfirmPopup.Data popupData = new UIConfirmPopup.Data(LocalisationKeys.STUNT_NOTIFICATION_TITLE, message, null, null);
		popupData.SetOneButton();
		ZalnoviaScreenManager.OpenPopup(PopupNames.ConfirmPopup, popupData);

		m_buttonCallouts.SetActive(true);
		m_backBar.SetActive(true);
		m_photoWatermark.SetActive(false);
	}

	public
	void ARReady(UnityARCamera camera)
	{
		m_arReady = true;
		UnityARSessionNativeInterface.ARFrameUpdatedEvent -= ARReady;
	}

	private
	IEnumerator UpdateUserFeedback()
	{
		m_moveCamera.SetActive(true);

		// Wait for AR to be ready
		while (!m_arReady)
		{
			yield return null;
		}

		// Screen.width / 2 is integer division, so on odd widths the point is rounded down by half
		// a pixel.
		Vector3 screenCentre = new Vector3(Screen.width / 2, Screen.height / 2);
		Vector3 arWorldPos;
		// Polled every frame until the centre of the view hits a feature point. Only then is
		// tapping to place enabled.
		while (!DoHitTest(screenCentre, out arWorldPos))
		{
			yield return null;
		}

		m_isTruckPlacable = true;

		m_tapToPlace.SetActive(true);
		m_moveCamera.SetActive(false);

		// Wait for the Vehicle to be placed
		while (!m_hasTruckBeenPlaced)
		{
			yield return null;
		}

		m_tapToPlace.SetActive(false);
		m_buttonCallouts.SetActive(true);
	}
}
