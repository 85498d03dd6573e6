/*
 * Builds a customisation preview stage: vehicle prefabs are cloned onto a plinth and filmed by a
 * truck camera and a background camera into render textures. Awake creates the textures, preloads
 * the player's vehicle plus neighbouring library entries, and prepares lighting and unlock
 * particles. ShowVehicle either switches the live preview and animates the camera, or, with once
 * set, renders a single snapshot into a chosen texture and then restores the stored vehicle,
 * background and shadow state. FocusOn takes framing values from the current per-vehicle settings
 * and either snaps the camera with PositionCamera or runs the animateCamera coroutine. Hide clears
 * the stored selection so the next show starts fresh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class RenderTextureArea : MonoBehaviour
{
	/// <summary>
	/// Per-vehicle camera framing, matched by m_vehicleName against the shown vehicle's name.
	/// Offset becomes the camera root's local position, rotation its Euler angles, and distance the
	/// cameras' local z; the default offset's x and z also shift the spawned truck in
	/// LoadTruckForPreview.
	/// </summary>
	[Serializable]
	public class VehiclePlinthSettings
	{
		public string m_vehicleName = "Micro";

		[Header("Default")]
		public Vector3 m_defaultOffset = new Vector3(0.05f, 2.3f, -6.0f);
		public Vector3 m_defaultRotation = new Vector3(0.0f, -45.0f, 0.0f);
		public float m_defaultDistance = -7.5f;
		public float m_defaultFOV = 60.0f;

		[Header("Focus on hubs")]
		public Vector3 m_hubsOffset = new Vector3(0.05f, 1.3f, -6.0f);
		public Vector3 m_hubsRotation = new Vector3(0.0f, -30.0f, 0.0f);
		public float m_hubsDistance = -7.5f;
		public float m_hubsFOV = 45.0f;

		[Header("Focus on mascot")]
		public Vector3 m_mascotOffset = new Vector3(0.05f, 3.5f, -6.0f);
		public Vector3 m_mascotRotation = new Vector3(0.0f, -30.0f, 0.0f);
		public float m_mascotDistance = -7.5f;
		public float m_mascotFOV = 45.0f;
	};

	public enum RenderTarget
	{
		Player,
		Opponent,
		Prestige
	}
	
	const float k_dropHeight = 0.25f;

	[SerializeField] Transform m_plinth = null;
	[SerializeField] Camera m_camera = null;
	[SerializeField] Camera m_cameraBackground = null;
	[SerializeField] Camera m_cameraAR = null;
	[SerializeField] Transform m_cameraRoot = null;
	/// <summary>
	/// Vanishing-point offset that is reapplied to the background camera each time its projection
	/// matrix is reset.
	/// </summary>
	[SerializeField] Vector2 m_cameraBackgroundOffset = Vector2.zero;
	[SerializeField] VehiclePlinthSettings[] m_plinthSettings = null;
	[SerializeField] string m_unlockParticles = null;
	public AnimationCurve m_cameraAnimationCurve = null;
	public AnimationCurve m_cameraAnimationCurvePos = null;
	public AnimationCurve m_cameraAnimationCurveUnlock = null;
	public float m_cameraAnimationTime = 0.7f;
	public float m_switchVehicleOffset = 10.0f;
	const int k_instantiateOnBoot = 5;

	/// <summary>
	/// The stored selection (name, prestige and the three guids) describes what the live preview
	/// shows; ShowVehicle compares against it to decide whether anything changed.
	/// </summary>
	int m_vehiclePrestigeLevel = 0;
	string m_vehicleName = string.Empty;
	string m_paintJobGuid = string.Empty;
	string m_mascotGuid = string.Empty;
	string m_hubGuid = string.Empty;
	/// <summary>
	/// One clone per loaded vehicle, named after its truck name, so EnableVehicle can find it by
	/// name.
	/// </summary>
	List<TruckController> m_vehicleInstances = new List<TruckController>();
	/// <summary>
	/// Background clones are named after the requested environment type, even when a fallback
	/// prefab was used.
	/// </summary>
	List<GameObject> m_backgroundInstances = new List<GameObject>();
	TruckController m_vehicleTruckController = null;
	Action m_callback = null;
	/// <summary>
	/// Captured in Awake from the truck camera's parent and restored onto the camera root by Hide.
	/// </summary>
	Vector3 m_cameraRotation = Vector3.zero;
	VehiclePlinthSettings m_currentSettings = null;
	RenderTexture m_playerRenderTexture = null;
	RenderTexture m_opponentRenderTexture = null;
	RenderTexture m_prestigeRenderTexture = null;
	RenderTexture m_backgroundRenderTexture = null;
	GameObject m_renderOnceLighting = null;
	string m_environmentType = string.Empty;
	ParticleSystem m_unlockParticlesInstance = null;
	/// <summary>
	/// Set by FocusOn for mascot and hub framing; Drag uses it to pull the view back to the default
	/// framing.
	/// </summary>
	bool m_zoomedIn = false;
	/// <summary>
	/// While true, the next FocusOn snaps instead of animating; PositionCamera clears it, and Hide
	/// and the snapshot path set it again.
	/// </summary>
	bool m_firstFocus = true;

	public Action Callback
	{
		get { return m_callback; }
		set { m_callback = value; }	
	}

	public RenderTexture PlayerRenderTexture
	{
		get { return m_playerRenderTexture; }
		set { m_playerRenderTexture = value; }
	}

	public RenderTexture OpponentRenderTexture
	{
		get { return m_opponentRenderTexture; }
		set { m_opponentRenderTexture = value; }
	}

	public RenderTexture PrestigeRenderTexture
	{
		// Creates the prestige texture the first time it is read, so reads never return null after
		// that.
		get { return GetPrestigeRenderTexture();  }
		set { m_prestigeRenderTexture = value; }
	}
	
	public RenderTexture BackgroundRenderTexture
	{
		get { return m_backgroundRenderTexture; }
		set { m_backgroundRenderTexture = value; }
	}

	public TruckController VehicleTruckController
	{
		get { return m_vehicleTruckController; }
		set { m_vehicleTruckController = value; }
	}

	public bool FirstFocus 
	{
		get { return m_firstFocus; }
		set { m_firstFocus = value; }
	}

	public Camera TruckCamera
	{
		get { return m_camera; }
	}

	public Camera BackgroundCamera
	{
		get { return m_cameraBackground; }
	}

	public Transform TruckRoot
	{
		get { return  m_plinth; }
	}

	public Transform CameraRoot
	{
		get { return m_cameraRoot; }
	}

	public Camera ARCamera
	{
		get { return m_cameraAR; }
	}

	private void Awake()
	{
		// Must run before any camera movement so that Hide can return the root to this starting
		// rotation.
		m_cameraRotation = m_camera.transform.parent.localEulerAngles;

		// Make Player RenderTexture
		if(m_playerRenderTexture == null)
		{
			// Square texture sized to screen height with a 16-bit depth buffer; for example, a
			// 1080-pixel-high screen gives 1080x1080.
			int size = Mathf.FloorToInt(Screen.height);
			m_playerRenderTexture = new RenderTexture(size, size, 16);
		}

		// Make Opponent RenderTexture
		if(m_opponentRenderTexture == null)
		{
			int size = Mathf.FloorToInt(Screen.height);
			m_opponentRenderTexture = new RenderTexture(size, size, 16);
		}

		// Make Background RenderTexture
		if(m_backgroundRenderTexture == null)
			m_backgroundRenderTexture = new RenderTexture(Screen.width, Screen.height, 16);

		// Assign camera rendertextures
		m_camera.targetTexture = m_playerRenderTexture;
		m_cameraBackground.targetTexture = m_backgroundRenderTexture;
		OffsetVanishingPoint.SetVanishingPoint(m_cameraBackground, m_cameraBackgroundOffset);

		// Instantiate vehicles
		int numberToInstantiate = Mathf.Min(k_instantiateOnBoot, 9);
		LoadTruckForPreview(Game.Player.TruckName);

		int vehicleID = Game.TruckLibrary.GetTruckID(Game.Player.TruckName);

		if(numberToInstantiate == 2) // also instantiate the next vehicle
		{
			// The next vehicle is vehicleID + 1, or, when the player's truck is last in the
			// library, the one before it.
			int nextVehicleID = (vehicleID >= Game.TruckLibrary.Trucks.Length - 1) ? Game.TruckLibrary.Trucks.Length - 2 : vehicleID + 1;
			LoadTruckForPreview(Game.TruckLibrary.Trucks[nextVehicleID].Name);
		}
		else if(numberToInstantiate == 3) // also instantiate one after and one before
		{
			int nextVehicleID = (vehicleID >= Game.TruckLibrary.Trucks.Length - 1) ? Game.TruckLibrary.Trucks.Length - 2 : vehicleID + 1;
			int prevVehicleID = (vehicleID <= 0) ? vehicleID + 2 : vehicleID - 1;
			LoadTruckForPreview(Game.TruckLibrary.Trucks[nextVehicleID].Name);
			LoadTruckForPreview(Game.TruckLibrary.Trucks[prevVehicleID].Name);
		}
		else if(numberToInstantiate >= 4) // also instantiate neighbouring vehicles
		{
			int nextVehicleID = (vehicleID >= Game.TruckLibrary.Trucks.Length - 1) ? Game.TruckLibrary.Trucks.Length - 2 : vehicleID + 1;
			LoadTruckForPreview(Game.TruckLibrary.Trucks[nextVehicleID].Name);

			// Starting from the lower of the two loaded IDs, the loop walks downward to 0, then
			// jumps to sourceID + 2 and counts up. For example, vehicleID 3 loads 3, 4, then 2, 1,
			// 0; vehicleID 1 loads 1, 2, then 0, 3, 4.
			int sourceID = Mathf.Min(nextVehicleID, vehicleID);
			int activeID = sourceID;
			for(int i = 2; i < numberToInstantiate; ++i)
			{
				if(activeID <= sourceID)
				{
					activeID = (activeID <= 0) ? sourceID + 2 : activeID - 1; // next prev
				}
				else
				{
					++activeID;
				}

				LoadTruckForPreview(Game.TruckLibrary.Trucks[activeID].Name);
			}
		}

		// Background prefabs are requested for every environment type name with the "BackgroundUI"
		// suffix, passing the two fallback paths that LoadBackground also tries.
		string[] backgroundActive = Enum.GetNames(typeof(Level.EnvironmentType));
		for(int i = 0; i < backgroundActive.Length; ++i)
		{
			string BGPath = backgroundActive[i] + "BackgroundUI";
			ResourceManager.LoadResource<GameObject>(BGPath, true, Game.GetFallbackPath(BGPath), Game.GetFallbackPath(BGPath, true));
		}

		LoadRenderOnceLighting();

		// When the particle prefab loads, it is parented to the plinth; the unlock animation
		// repositions and replays it.
		GameObject unlockParticles = ResourceManager.LoadResource<GameObject>(m_unlockParticles);
		if(unlockParticles)
		{
			GameObject unlockParticlesObj = GameObject.Instantiate(unlockParticles, m_plinth.position, Quaternion.identity, m_plinth);
			m_unlockParticlesInstance = unlockParticlesObj.GetComponent<ParticleSystem>();
		}

		// Ensures the first focus after boot snaps the camera into place.
		m_firstFocus = true;
	}

	public void ShowVehicle(int index)
	{
		// An index outside the library shows nothing and just runs the callback.
		if(index >= 0 && index < Game.TruckLibrary.Trucks.Length)
		{
			ShowVehicle(Game.TruckLibrary.Trucks[index].Name);
		}
		else
		{
			if(m_callback != null)
				m_callback();
		}
	}

	public void ShowVehicle(string vehicleName, int prestigeLevel = 0, string paintJobGuid = "", string mascotGuid = "", string hubGuid = "", bool once = false, RenderTarget target = RenderTarget.Player)
	{
		// Any difference in name, prestige or one of the three guids counts as a change; when
		// nothing differs and once is false, only the callback runs.
		bool changeVehicle = (m_vehicleName != vehicleName || m_vehiclePrestigeLevel != prestigeLevel || m_paintJobGuid != paintJobGuid || m_mascotGuid != mascotGuid ||m_hubGuid != hubGuid);

		Light shadowLight = null; 
		bool shadowEnabled = false;
		if(ZalnoviaSingleton<Game>.Exists && Game.ProjectedShadow && Game.ProjectedShadow.Light)
		{
			shadowLight = Game.ProjectedShadow.Light;
		}

		if(changeVehicle || once)
		{
			// Saved so the snapshot path can put the live framing back after rendering.
			VehiclePlinthSettings currentSettingsCopy = m_currentSettings;
			// When several entries share a name, the last match wins; with no match, the previous
			// settings stay in use.
			for(int i = 0; i < m_plinthSettings.Length; ++i)
			{
				if(m_plinthSettings[i].m_vehicleName == vehicleName)
				{
					m_currentSettings = m_plinthSettings[i];
				}
			}

			// With once set, this activates the requested vehicle only briefly; the stored
			// selection is not updated and is re-enabled below.
			EnableVehicle(vehicleName, prestigeLevel, paintJobGuid, mascotGuid, hubGuid);

			if(once)
			{
				// Background camera, shadow light and backgrounds are turned off so the snapshot
				// shows only the vehicle under the render-once lighting.
				bool backgroundCameraEnabled = m_cameraBackground.enabled;
				shadowEnabled = shadowLight != null && shadowLight.enabled;
				m_cameraBackground.enabled = false;
				if(shadowLight)
				{
					shadowLight.enabled = false;
				}

				DeactivateAllBackgrounds();

				for(int i = 0; i < m_plinthSettings.Length; ++i)
				{
					if(m_plinthSettings[i].m_vehicleName == vehicleName)
					{
						m_currentSettings = m_plinthSettings[i];
					}
				}

				if(m_renderOnceLighting)
				{
					m_renderOnceLighting.SetActive(true);
				}

				// Chooses which texture receives the single manual Render call.
				switch(target)
				{
					case RenderTarget.Player:
						m_camera.targetTexture = m_playerRenderTexture;
						break;
					case RenderTarget.Opponent:
						m_camera.targetTexture = m_opponentRenderTexture;
						break;
					case RenderTarget.Prestige:
						m_camera.targetTexture = GetPrestigeRenderTexture();
						break;
				}

				// Snaps the camera to the default framing so the snapshot never catches an
				// animation midway.
				FocusOn(CustomisationItem.Category.PaintJobs, true);
				m_camera.Render();

				if(m_renderOnceLighting)
				{
					m_renderOnceLighting.SetActive(false);
				}

				// The camera is repositioned with the saved settings and retargeted to the player
				// texture before the stored vehicle and background are re-enabled. With no settings
				// saved (nothing shown yet), the next show still snaps into place.
				m_currentSettings = currentSettingsCopy;
				if(m_currentSettings != null)
					FocusOn(CustomisationItem.Category.PaintJobs, true);
				else
					m_firstFocus = true;
				m_camera.targetTexture = m_playerRenderTexture;
				m_cameraBackground.enabled = backgroundCameraEnabled;

				// Restores the live preview from the stored selection and environment, which this
				// path left unchanged.
				EnableVehicle(m_vehicleName, m_vehiclePrestigeLevel, m_paintJobGuid, m_mascotGuid, m_hubGuid);
				EnableBackground(m_environmentType);
				if(shadowLight) 
				{
					shadowLight.enabled = shadowEnabled;
				}
			}
			else
			{
				// For a live show, the selection is stored first so that later calls compare
				// against it, then the camera animates to the default framing.
				m_cameraBackground.enabled = true;
				
				// Only a change of vehicle name adds the sideways swing in animateCamera; paint,
				// mascot, hub or prestige changes do not.
				bool switchedVehicle = m_vehicleName != vehicleName;

				m_vehicleName = vehicleName;
				m_vehiclePrestigeLevel = prestigeLevel;
				m_paintJobGuid = paintJobGuid;
				m_mascotGuid = mascotGuid;
				m_hubGuid = hubGuid;

				FocusOn(CustomisationItem.Category.PaintJobs, false, switchedVehicle);
			}
		}
		else
		{
			if(m_callback != null)
				m_callback();
		}
	}

	public void ShowBackground(string environmentType)
	{
		EnableBackground(environmentType);
	}

	void EnableVehicle(string vehicleName, int prestigeLevel = 0, string paintJobGuid = "", string mascotGuid = "", string hubGuid = "")
	{
		// Stays null when no clone matches and none can be loaded, as with the empty name used by
		// Hide.
		m_vehicleTruckController = null;
		bool loadTruck = true;

		int i;
		// Every clone is hidden first so that at most the matching one ends up visible.
		for(i = 0; i < m_vehicleInstances.Count; ++i)
		{
			m_vehicleInstances[i].gameObject.SetActive(false);
		}

		CustomisationManager customisationManager = Game.CustomisationManager;

		for(int j = 0; j < m_vehicleInstances.Count; ++j)
		{
			if(m_vehicleInstances[j].name == vehicleName)
			{
				m_vehicleTruckController = m_vehicleInstances[j];
				m_vehicleTruckController.PrestigeLevel = prestigeLevel;
				m_vehicleTruckController.SetPaintJob(vehicleName, paintJobGuid);
				m_vehicleTruckController.SetMascot(mascotGuid);
				m_vehicleTruckController.SetHubs(hubGuid);
				m_vehicleTruckController.gameObject.SetActive(true);
				loadTruck = false;
			}
		}

		if(loadTruck)
		{
			// Loading with setActive true also makes the new clone the current controller.
			LoadTruckForPreview(vehicleName, true);
		}
	}

		public void EnableBackground(string environmentType)
	{
		bool loadBackground = true;

		// Hides all backgrounds before activating the one whose clone name matches the requested
		// type.
		DeactivateAllBackgrounds();

		for(int i = 0; i < m_backgroundInstances.Count; ++i)
		{
			if(m_backgroundInstances[i].name == environmentType)
			{
				m_backgroundInstances[i].SetActive(true);
				m_environmentType = environmentType;
				loadBackground = false;
			}
		}

		if(loadBackground)
		{
			// A type not yet loaded is instantiated and shown; LoadBackground also records it as
			// the current environment.
			LoadBackground(environmentType, true);
		}

		// The projected shadow light stays off while a background is shown; Hide turns it back on.
		if(ZalnoviaSingleton<Game>.Exists && Game.ProjectedShadow && Game.ProjectedShadow.Light)
		{
			Game.ProjectedShadow.Light.enabled = false;
		}
	}

	void DeactivateAllBackgrounds()
	{
		for(int i = 0; i < m_backgroundInstances.Count; ++i)
		{
			if(m_backgroundInstances[i].activeSelf)
			{
				m_backgroundInstances[i].SetActive(false);
			}
		}
	}

	public void Hide()
	{
		// Clears the stored selection to empty values, so the next ShowVehicle call always counts
		// as a change.
		m_cameraBackground.enabled = false;
		m_cameraRoot.localRotation = Quaternion.Euler(m_cameraRotation);
		// An empty name hides every clone, and LoadTruckForPreview returns early for it, so
		// nothing is loaded.
		EnableVehicle(string.Empty);
		m_vehicleName = string.Empty;
		m_vehiclePrestigeLevel = 0;
		m_paintJobGuid = string.Empty;
		m_mascotGuid = string.Empty;
		m_hubGuid = string.Empty;
		DeactivateAllBackgrounds();
		m_environmentType = string.Empty;
		
		if(ZalnoviaSingleton<Game>.Exists && Game.ProjectedShadow && Game.ProjectedShadow.Light)
		{
			Game.ProjectedShadow.Light.enabled = true;
		}

		m_firstFocus = true;
	}

	public void ResetCamera()
	{
		FocusOn(CustomisationItem.Category.PaintJobs, false);
	}

	/// <summary>
	/// Needs m_currentSettings to be set, which ShowVehicle does when a settings entry matches the
	/// vehicle name.
	/// </summary>
	public void FocusOn(CustomisationItem.Category category, bool instant = false, bool switchedVehicle = false, bool unlockAnim = false)
	{
		m_zoomedIn = (category == CustomisationItem.Category.Mascots || category == CustomisationItem.Category.Hubs);
		Vector3 offset;
		Vector3 rotation;
		float fov;
		float distance;

		switch(category)
		{
			case CustomisationItem.Category.Mascots:
				offset = m_currentSettings.m_mascotOffset;
				rotation = m_currentSettings.m_mascotRotation;
				fov = m_currentSettings.m_mascotFOV;
				distance = m_currentSettings.m_mascotDistance;
				break;
			case CustomisationItem.Category.Hubs:
				offset = m_currentSettings.m_hubsOffset;
				rotation = m_currentSettings.m_hubsRotation;
				fov = m_currentSettings.m_hubsFOV;
				distance = m_currentSettings.m_hubsDistance;
				break;
			default:
				// The default framing drops the x and z offset and keeps only the height, because
				// LoadTruckForPreview already shifts the truck by the negative x and z.
				offset = new Vector3(0.0f, m_currentSettings.m_defaultOffset.y, 0.0f);
				rotation = m_currentSettings.m_defaultRotation;
				fov = m_currentSettings.m_defaultFOV;
				distance = m_currentSettings.m_defaultDistance;
				break;
		}

		// An unlock animation always animates, even on a first focus or when instant is requested.
		if((instant || m_firstFocus) && !unlockAnim)
		{
			PositionCamera(offset, rotation, fov, distance);
		}
		else
		{
			StartCoroutine(animateCamera(offset, rotation, fov, distance, switchedVehicle, unlockAnim));
		}
	}

	IEnumerator animateCamera(Vector3 offset, Vector3 rotation, float fov, float distance, bool switchedVehicle = false, bool unlockAnim = false)
	{
		if(switchedVehicle)
		{
			// Swings the camera root around the plinth by m_switchVehicleOffset degrees, so the
			// animation back to the target angle makes the change of vehicle visible.
			m_cameraRoot.RotateAround(m_plinth.position, Vector3.up, m_switchVehicleOffset);
		}

		// The unlock animation starts at the target position, 1.5 times farther out along z and
		// turned 175 degrees in yaw, then sweeps into the final framing.
		Vector3 startPos = (!unlockAnim) ? m_cameraRoot.localPosition : offset;
		float startFOV = m_camera.fieldOfView;
		float startDistance = (!unlockAnim) ? m_camera.transform.localPosition.z : m_camera.transform.localPosition.z * 1.5f;
		Quaternion startRot = (!unlockAnim) ? m_cameraRoot.localRotation : Quaternion.Euler(new Vector3(rotation.x, rotation.y + 175.0f, rotation.z));

		Quaternion finalRot = Quaternion.Euler(rotation);

		float timer = 0.0f;

		// Uses unscaled time, so the animation runs even when the time scale is zero; each step is
		// evaluated as a 0 to 1 fraction of m_cameraAnimationTime.
		while(timer < m_cameraAnimationTime)
		{
			timer += Time.unscaledDeltaTime;
			// Unlock uses a single curve for both position and rotation; otherwise position has
			// its own curve.
			AnimationCurve rotCurve = (!unlockAnim) ? m_cameraAnimationCurve : m_cameraAnimationCurveUnlock;
			AnimationCurve posCurve = (!unlockAnim) ? m_cameraAnimationCurvePos : m_cameraAnimationCurveUnlock;
			float rotValue = rotCurve.Evaluate(timer / m_cameraAnimationTime);
			float posValue = posCurve.Evaluate(timer / m_cameraAnimationTime);

			m_cameraRoot.localPosition = Vector3.Lerp(startPos, offset, posValue);
			m_cameraRoot.localRotation = Quaternion.Lerp(startRot, finalRot, rotValue);
			// The background camera mirrors the truck camera's field of view and distance each
			// frame, and its vanishing-point offset is reapplied after the reset.
			m_cameraBackground.ResetProjectionMatrix();
			m_cameraBackground.fieldOfView = m_camera.fieldOfView = Mathf.Lerp(startFOV, fov, rotValue);
			m_cameraBackground.transform.localPosition = m_camera.transform.localPosition = new Vector3(m_camera.transform.localPosition.x, m_camera.transform.localPosition.y, Mathf.Lerp(startDistance, distance, rotValue));
			OffsetVanishingPoint.SetVanishingPoint(m_cameraBackground, m_cameraBackgroundOffset);

			yield return new WaitForEndOfFrame();
		}

		// Particles are cleared and replayed slightly above the final camera-root offset only
		// after the sweep finishes.
		if(unlockAnim && m_unlockParticlesInstance)
		{
			m_unlockParticlesInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			m_unlockParticlesInstance.transform.localPosition = offset + (Vector3.up * 0.2f);
			m_unlockParticlesInstance.Play();
		}
	}

	public void PositionCamera(Vector3 offset, Vector3 rotation, float fov, float distance)
	{
		m_cameraRoot.localPosition = offset;
		m_cameraRoot.localRotation = Quaternion.Euler(rotation);
		m_cameraBackground.ResetProjectionMatrix();
		m_cameraBackground.fieldOfView = m_camera.fieldOfView = fov;
		m_cameraBackground.transform.localPosition = m_camera.transform.localPosition = new Vector3(m_camera.transform.localPosition.x, m_camera.transform.localPosition.y, distance);
		OffsetVanishingPoint.SetVanishingPoint(m_cameraBackground, m_cameraBackgroundOffset);
		// After any snap, later focus calls animate unless instant is set.
		m_firstFocus = false;
	}

	public void Drag(float amount)
	{
		// Spins the camera root around its own vertical axis; from a zoomed framing, the default
		// framing is animated back in.
		m_cameraRoot.Rotate(new Vector3(0.0f, amount, 0.0f), Space.Self);

		if(m_zoomedIn)
		{
			FocusOn(CustomisationItem.Category.PaintJobs, false);
		}
	}

	void LoadTruckForPreview(string truckName, bool setActive = false)
	{
		// An empty name loads nothing, which is what lets Hide hide every vehicle without loading
		// one.
		if(truckName == string.Empty)
			return;

		TruckController vehiclePrefab = ResourceManager.LoadResource<TruckController>(truckName + "Truck");
		GameObject shadowPrefab = ResourceManager.LoadResource<GameObject>(truckName + "Shadow");

		if(vehiclePrefab != null)
		{
			TruckController vehicleClone = GameObject.Instantiate(vehiclePrefab, Vector3.zero, Quaternion.identity, m_plinth);

			if(vehicleClone != null)
			{
				vehicleClone.IsInPreviewMode = true;
				Vector3 offset = Vector3.zero;
				int i;
				for(i = 0; i < m_plinthSettings.Length; ++i)
				{
					if(m_plinthSettings[i].m_vehicleName == truckName)
						offset = m_plinthSettings[i].m_defaultOffset;
				}

				vehicleClone.name = truckName;
				// The truck is moved by the negative default offset in x and z and raised to its
				// spawn height, so the plinth-relative camera framing lines up with it.
				vehicleClone.transform.localPosition = new Vector3(-offset.x, vehicleClone.m_spawnHeight, -offset.z);
				vehicleClone.transform.localRotation = Quaternion.identity;
				vehicleClone.transform.localScale = Vector3.one;

				GameObject shadowClone = (shadowPrefab != null) ? GameObject.Instantiate(shadowPrefab, Vector3.zero, Quaternion.identity, vehicleClone.transform) : null;

				if(shadowClone != null)
				{
					shadowClone.transform.localPosition = Vector3.zero;
					shadowClone.transform.localRotation = Quaternion.identity;
					shadowClone.transform.localScale = Vector3.one;
				}

				// Fresh clones show the library's equipped mascot, hubs and paint job until
				// EnableVehicle applies a requested look.
				Truck truck = Game.CustomisationManager.m_truckLibrary.GetTruck(truckName);

				vehicleClone.SetMascot(truck.EquippedMascotID);
				vehicleClone.SetHubs(truck.EquippedHubID);
				vehicleClone.SetPaintJob(truck.Type, truck.EquippedPaintJobID);
				m_vehicleInstances.Add(vehicleClone);

				vehicleClone.gameObject.SetActive(setActive);

				if(setActive)
				{
					m_vehicleTruckController = vehicleClone;
				}

				// Meshes on the shadow-caster, antenna or wheel layers are moved to the "UI 3D"
				// layer, including inactive children, so they render in this preview.
				MeshRenderer[] mrs = vehicleClone.GetComponentsInChildren<MeshRenderer>(true);
				for(i = 0; i < mrs.Length; ++i)
				{
					if(mrs[i].gameObject.layer == LayerMask.NameToLayer("Projected Shadow Caster") || mrs[i].gameObject.layer ==  LayerMask.NameToLayer("Antenna Player") ||
						mrs[i].gameObject.layer == LayerMask.NameToLayer("Wheel Mesh"))
					{
						mrs[i].gameObject.layer = LayerMask.NameToLayer("UI 3D");
					}
				}

				SkinnedMeshRenderer[] smrs = vehicleClone.GetComponentsInChildren<SkinnedMeshRenderer>(true);
				for(i = 0; i < smrs.Length; ++i)
				{
					if(smrs[i].gameObject.layer == LayerMask.NameToLayer("Projected Shadow Caster") || smrs[i].gameObject.layer ==  LayerMask.NameToLayer("Antenna Player") ||
						smrs[i].gameObject.layer == LayerMask.NameToLayer("Wheel Mesh"))
					{
						smrs[i].gameObject.layer = LayerMask.NameToLayer("UI 3D");
					}
				}
			}
		}
	}

	void LoadBackground(string environmentType, bool setActive = false)
	{
		if(environmentType == string.Empty)
			return;

		// The requested type is recorded before any fallback, so the clone is named after it and
		// EnableBackground finds it on later calls.
		m_environmentType = environmentType;

		string backgroundPath = environmentType + "BackgroundUI";
		GameObject backgroundPrefab = ResourceManager.LoadResource<GameObject>(backgroundPath);

		// Tries the direct path first, then the two fallback paths; the local type is replaced at
		// each step so the lighting lookup below follows the path that was used.
		if(backgroundPrefab == null)
		{
			environmentType = Game.GetFallbackPath(environmentType);
			backgroundPrefab = ResourceManager.LoadResource<GameObject>(Game.GetFallbackPath(backgroundPath));
		}

		if(backgroundPrefab == null)
		{
			environmentType = Game.GetFallbackPath(environmentType, true);
			backgroundPrefab = ResourceManager.LoadResource<GameObject>(Game.GetFallbackPath(backgroundPath, true));
		}

		GameObject backgroundClone = null;

		if(backgroundPrefab != null)
		{
			backgroundClone = GameObject.Instantiate(backgroundPrefab, m_plinth.position, Quaternion.identity, m_plinth);

			if(backgroundClone != null)
			{
				backgroundClone.name = m_environmentType;
				m_backgroundInstances.Add(backgroundClone);
				backgroundClone.SetActive(setActive);
			}
		}

		// When no prefab loads, an empty placeholder with the requested name is added, so later
		// calls find it instead of loading again.
		if(backgroundClone == null)
		{
			backgroundClone = new GameObject(m_environmentType);
			backgroundClone.transform.parent = m_plinth;
			backgroundClone.transform.localPosition = Vector3.zero;
			m_backgroundInstances.Add(backgroundClone);
			backgroundClone.SetActive(setActive);
		}

		string lightingPath = environmentType + "Lighting";
		GameObject roIlluminationPrefab = ResourceManager.LoadResource<GameObject>(lightingPath);
		if(roIlluminationPrefab != null)
		{
			// Environment lighting is parented under the background so it turns on and off with
			// it; a ProjectedShadow component found in it is removed.
			GameObject roInstance = GameObject.Instantiate(roIlluminationPrefab, backgroundClone.transform.position, Quaternion.identity, backgroundClone.transform);
			ProjectedShadow projectedShadow = roInstance.GetComponentInChildren<ProjectedShadow>(true);
			if(projectedShadow)
			{
				GameObject.Destroy(projectedShadow);
			}
		}
	}

	void LoadRenderOnceLighting()
	{
		// Lighting used only during snapshot renders; it is kept inactive except around the manual
		// Render call in ShowVehicle.
		const string k_ROPath = "TropicalLighting";
		GameObject roIlluminationPrefab = ResourceManager.LoadResource<GameObject>(k_ROPath);
		if(roIlluminationPrefab != null)
		{
			m_renderOnceLighting = new GameObject(k_ROPath);
			m_renderOnceLighting.transform.parent = m_plinth;
			m_renderOnceLighting.transform.localPosition = Vector2.zero;
			m_renderOnceLighting.SetActive(false);
			GameObject.Instantiate(roIlluminationPrefab, m_plinth.position, Quaternion.identity, m_renderOnceLighting.transform);
			ProjectedShadow projectedShadow = m_renderOnceLighting.GetComponentInChildren<ProjectedShadow>(true);
			if(projectedShadow)
			{
				GameObject.Destroy(projectedShadow);
			}
		}
	}

	RenderTexture GetPrestigeRenderTexture()
	{
		if(m_prestigeRenderTexture)
			return m_prestigeRenderTexture;

		// Half the screen height, using integer division before the floor; for example, a
		// 1081-pixel-high screen gives 540x540.
		int size = Mathf.FloorToInt(Screen.height / 2);
		m_prestigeRenderTexture = new RenderTexture(size, size, 16);
		return m_prestigeRenderTexture;
	}

	public void TriggerTruckUnlockAnim(Truck unlockedTruck)
	{
		// The unlock animation plays only when the unlocked truck is the one currently shown in
		// the preview.
		if(m_vehicleName == unlockedTruck.m_name)
		{
			FocusOn(CustomisationItem.Category.PaintJobs, false, false, true);
		}
	}
}
