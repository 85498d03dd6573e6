/*
 * Wraps an Animator so it runs only while needed: setting a trigger wakes it, and once a
 * non-looping state on layer 0 ends, a 0.25s unscaled timer disables the animator and this
 * component, then invokes the stored callback. Setup caches components on first use, which lets
 * every public call work before Awake. On first setup, the component's enabled flag follows its
 * graphic's canvas. RectTransformDummy children have SyncColor switched on with the animator and
 * off when it sleeps.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using UniRx;

[RequireComponent(typeof(Animator))]
[ExecuteInEditMode]
public class ZalnoviaAnimatedUI : MonoBehaviour {
	[SerializeField] private bool m_sleepOnAnimationEnd = true;
	
	private const float k_minAnimTime = 0.25f;
	private const string k_tvBool = "IsTV";

	[SerializeField] private bool m_hasTVClips;
	public bool HasTVClips {
		get {
			return m_hasTVClips;
		}
		set {
			m_hasTVClips = value;
		}
	}

	private Graphic m_graphic;

	private bool m_hasRectDummy;
	private bool m_isTV;
	private IDisposable m_sleepDisposable;

	private bool m_isSetup;

	private Animator m_animator;
	private RectTransformDummy[] m_rectDummies;

	private Action m_callback;

	private void Awake() {
		Setup();
	}

	private void Update() {
		if (Application.isPlaying && m_animator.enabled && m_animator.hasBoundPlayables) {
			var info = m_animator.GetCurrentAnimatorStateInfo(0);
			// The timer starts only once per finished state; any frame where the state loops,
			// transitions or is still playing disposes it, so a new animation cancels a pending
			// sleep.
			if (!info.loop && !m_animator.IsInTransition(0) && info.normalizedTime >= 1f && m_sleepOnAnimationEnd) {
				if (m_sleepDisposable == null) {
					m_sleepDisposable = Observable.Timer(TimeSpan.FromSeconds(k_minAnimTime), Scheduler.MainThreadIgnoreTimeScale)
																.DoOnCancel(() => {
																})
																.DoOnError(e => {
																})
																.DoOnCompleted(() => {
																	// The callback runs after sleeping, so it may wake
																	// the animator again with a new trigger.
																	SleepAnimator();
																	m_sleepDisposable = null;
																	// m_callback is not cleared here, so it is invoked
																	// again at the next sleep unless SetTrigger or
																	// FastForward replaces it.
																	m_callback?.Invoke();
																})
																.Subscribe();
				}
			} else {
				DisposeOfSleepable();
			}
		}
	}

	public void WakeAnimator() {
		enabled = true;
		// On first use, Setup may turn the component back off if its canvas is disabled.
		Setup();

		if (!m_animator.enabled) {
			m_animator.enabled = true;
			if (m_hasRectDummy) {
				foreach (var dummy in m_rectDummies) {
					dummy.SyncColor = true;
				}
			}
			if (Application.isPlaying && m_hasTVClips) {
				// The IsTV bool is sent each time the animator is re-enabled, and only in play
				// mode.
				m_animator.SetBool(k_tvBool, m_isTV);
			}
		}

		DisposeOfSleepable();
	}

	public void SleepAnimator() {
		m_animator.enabled = false;
		if (m_hasRectDummy) {
			foreach (var dummy in m_rectDummies) {
				dummy.SyncColor = false;
			}
		}
		enabled = false;
	}

	public void SetTrigger(string trigger, Action callback = null) {
		Setup();
		if (m_animator.hasBoundPlayables) {
			m_callback = callback;
			WakeAnimator();
			// Speed is reset in case a FastForward left it at float.MaxValue.
			m_animator.speed = 1f;
			
			m_animator.SetTrigger(trigger);
		} else {
			// Without bound playables the callback fires at once, so callers still get their
			// completion.
			callback?.Invoke();
		}
	}

	public void ResetTrigger(string trigger) {
		Setup();
		if (m_animator.hasBoundPlayables) {
			m_animator.ResetTrigger(trigger);
		}
	}

	public void SetInt(string name, int value) {
		Setup();
		m_animator.SetInteger(name, value);
	}

	public void SetFloat(string name, float value) {
		Setup();
		m_animator.SetFloat(name, value);
	}

	public void SetBool(string name, bool value) {
		Setup();
		m_animator.SetBool(name, value);
	}

	public void FastForward(string trigger) {
		Setup();
		if (m_animator.hasBoundPlayables) {
			m_callback = FastForwardFinished;
			WakeAnimator();
			// Maximum speed makes the triggered state finish on the next evaluation;
			// FastForwardFinished restores speed 1 when the sleep timer completes. Without bound
			// playables nothing happens.
			m_animator.speed = float.MaxValue;
			
			m_animator.SetTrigger(trigger);
		} 
	}

	private void DisposeOfSleepable() {
		if (m_sleepDisposable != null) {
			m_sleepDisposable.Dispose();
			m_sleepDisposable = null;
		}
	}

	private void FastForwardFinished() {
		m_animator.speed = 1f;
	}

	private void Setup() {
		if (!m_isSetup) {
			m_isSetup = true;
			// GetComponentInChildren also checks this GameObject itself.
			m_graphic = GetComponentInChildren<Graphic>();
			m_animator = GetComponent<Animator>();
			m_rectDummies = GetComponentsInChildren<RectTransformDummy>();
			m_hasRectDummy = m_rectDummies.Length > 0;
			if (Application.platform == RuntimePlatform.tvOS) {
				m_isTV = true;
			}
			CheckCanvasState();
		}
	}

	private void CheckCanvasState() {
		// With no Graphic found, enabled is left as it is.
		if (m_graphic != null) {
			var canvas = m_graphic.canvas;
			if (canvas != null) {
				enabled = canvas.enabled;
			} else {
				enabled = false;
			}
		}
	}

	private void OnDestroy() {
		// Disposing stops a pending sleep timer from running its completion on a destroyed object.
		DisposeOfSleepable();
	}
}
