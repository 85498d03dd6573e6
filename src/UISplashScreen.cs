/*
 * Shows a loading bar while it boots the game. It preloads the last used vehicle controller prefab
 * and loads the main scene additively, then tracks scheduler tasks until the boot-started event
 * arrives. The bar is split into budgets: 0 to 0.1 for the prefab, 0.1 to 0.2 for the scene, and
 * 0.2 to 1.0 for boot tasks. After the event it fades the canvas group out and destroys itself.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UISplashScreen : MonoBehaviour
{
	private const string k_startingVehicle = "MicroTruck";

	[SerializeField]
	private string m_sceneName = "Main";

	private string m_startingVehicle = "MicroTruck";

	[SerializeField]
	private Image m_fillBar;

	[SerializeField]
	private Image m_spinner;

	[SerializeField]
	private Text m_loadingHint;

	[SerializeField]
	private SplashScreenData m_data;

	private IEnumerator m_coroutine;

	private CanvasGroup m_canvasGroup;

	private bool m_gameStarted;

	public const string k_controllerKey = "LastVehicleController";

	protected float _lastUpdateTime;

	private void Awake()
	{
		EventRouter global = EventRouter.Global;
		EventCode eventCode = BootCodes.BOOT_GameStarted;
		EventRouter.Handler0 callback = OnGameStarted;
		System.Enum[] eventCodes = new System.Enum[1] { eventCode };
		// AddTo ties the subscription's lifetime to this component, so it is released when the
		// splash is destroyed.
		global.Subscribe(callback, eventCodes).AddTo(this);
	}

	private void OnGameStarted()
	{
		m_gameStarted = true;
	}

	private void Start()
	{
		m_canvasGroup = GetComponent<CanvasGroup>();
		// Persisting across scene loads keeps the splash visible until the coroutine destroys it.
		Object.DontDestroyOnLoad(base.gameObject);
		m_coroutine = LoadingCoroutine();
		StartCoroutine(m_coroutine);
	}

	private void Update()
	{
		m_loadingHint.enabled = false;
		m_spinner.enabled = false;
	}

	private IEnumerator LoadingCoroutine()
	{
		float percentile_TaskQueue = 0.8f;
		ThreadPriority priority = Application.backgroundLoadingPriority;
		Application.backgroundLoadingPriority=ThreadPriority.High;
		// Loads the controller saved under the "LastVehicleController" key, or the starting
		// vehicle if nothing is saved.
		string controllerPrefab = PlayerPrefs.GetString("LastVehicleController", m_startingVehicle);
		ResourceRequest request = Resources.LoadAsync(controllerPrefab);
		while (!request.isDone)
		{
			m_fillBar.fillAmount = request.progress * 0.1f;
			yield return null;
		}
		
		GameObject gameObject;
		// A loaded prefab that has a TruckController is stored statically and flagged as prewarmed
		// for Truck to reuse.
		if (request.asset != null && (gameObject = (request.asset as GameObject)) != null)
		{
			TruckController component = gameObject.GetComponent<TruckController>();
			if (component != null)
			{
				Truck.m_truckPrefab = component;
				Truck.m_isControllerPrewarmed = true;
			}
		}
		AsyncOperation async = SceneManager.LoadSceneAsync(m_sceneName,LoadSceneMode.Additive);
		while (!async.isDone)
		{
			m_fillBar.fillAmount = async.progress * 0.1f + 0.1f;
			yield return null;
		}
		// The saved loading priority is restored only after both asynchronous loads finish.
		Application.backgroundLoadingPriority = priority;
		yield return new WaitForEndOfFrame();
		int taskCount = m_data.AssumedBootTaskCount;
		while (!m_gameStarted)
		{
			if (taskCount > 0)
			{
				int totalTasksProcessed = DelayableScheduler.Global.TotalTasksProcessed;
				// For example, 40 of 100 assumed tasks gives 0.4 × 0.8 + 0.2 = 0.52. With
				// taskCount 0, the bar stays where the scene load left it.
				m_fillBar.fillAmount = (float)totalTasksProcessed / (float)taskCount * percentile_TaskQueue + 0.1f + 0.1f;
			}
			yield return null;
		}
		yield return null;
		m_fillBar.fillAmount = 1f;
		while (m_canvasGroup.alpha > 0f)
		{
			// Fading at five units per second empties full alpha in about 0.2 seconds of real
			// time.
			m_canvasGroup.alpha -= Time.unscaledDeltaTime * 5f;
			yield return null;
		}
		Object.Destroy(base.gameObject);
	}
}
