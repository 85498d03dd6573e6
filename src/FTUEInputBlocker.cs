/*
 * Dims the screen around one tagged UI element by fitting this RectTransform to the element's
 * screen rectangle, plus padding, and fading a set of images in and out along a curve. Setup picks
 * a canvas and, when it is enabled and the tag is usable, FindTarget starts a fade-in and routes a
 * FindUITag event carrying this component. OnFoundTarget accepts the element it is handed, and
 * ResolveTagConflict may keep an existing target instead. Canvas changes rerun Setup through
 * SetupNextFrame, or fade out and drop the target when the canvas goes off. Update follows a
 * moving target and drives UpdateFade.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using System;
using System.Collections;

[RequireComponent(typeof(RectTransform))]
public class FTUEInputBlocker: UIBehaviour, ITagSearcher  {
	[SerializeField] private UITagNamesClass m_targetTagName = new UITagNamesClass(UITagNames.None);
	public UITagNames Tag { get { return m_targetTagName.Value; } }
	
	[SerializeField] private string m_customTag;

	[Tooltip("Enable this option to track a UI element that is changing position (for example, due to an animation or scroller). NOTE: On frame update is more expensive, so leave it disabled for UI with a fixed position.")]
	[SerializeField] private bool m_onFrameUpdate;

	/// <summary>
	/// Full colour of the images; its alpha is the peak that the fades scale between zero and this
	/// value.
	/// </summary>
	[SerializeField] private Color m_color = new Color(0f, 0f, 0f, 0.5f);

	/// <summary>
	/// Pixels added beyond each edge of the target, applied as offsets from the anchors in MoveTo.
	/// </summary>
	[SerializeField] private Vector2 m_padding = new Vector2(20f, 20f);

	[SerializeField, Range(0f, 100f)] private float m_inputBlockerPadding = 35f;

	[SerializeField] private CurveUtils.CurveType m_fadeCurveType = CurveUtils.CurveType.kSineInOut;
	public CurveUtils.CurveType FadeCurve { get { return m_fadeCurveType; } }
	
	[SerializeField, Range(0.01f, 5f)] private float m_fadeInDuration = 0.33f;
	[SerializeField, Range(0.01f, 5f)] private float m_fadeOutDuration = 0.25f;

	[SerializeField] private ZalnoviaImage[] m_images = new ZalnoviaImage[5];

	[SerializeField, HideInInspector] private InvisibleHitZone[] m_hitZones;
	
	/// <summary>
	/// True once Setup has found an enabled canvas; while false, a canvas change schedules a fresh
	/// Setup instead of mirroring canvas state.
	/// </summary>
	private bool m_state;

	private bool m_hasTarget;
	private bool m_hasRect;
	private bool m_isFadingIn;
	private bool m_isFadingOut;

	private float m_fadeStart;

	private RectTransform m_rect, m_target;

	private IEnumerator m_coroutine;
	private Canvas m_canvas;
	/// <summary>
	/// When the blocker is not yet active, re-enables itself and restarts a single pending
	/// SetupNextFrame, stopping any earlier one so Setup never runs twice. When active, it follows
	/// the canvas's enabled flag. Turning off starts a fade-out only if a target was held, then
	/// forgets the target.
	/// </summary>
	protected override void OnCanvasHierarchyChanged() {
		if (!m_state) {
			enabled = true;
			if (m_coroutine != null) { StopCoroutine(m_coroutine); }
			m_coroutine = SetupNextFrame();
			StartCoroutine(m_coroutine);
		} else if (m_canvas != null) {
			m_state = m_canvas.enabled;
			if (enabled != m_state) { enabled = m_state; }
		}

		if (!m_state) {
			if (m_hasTarget) { m_isFadingOut = true; m_fadeStart = Time.unscaledTime; UpdateFade(); }
			m_target = null;
		}
		
		base.OnCanvasHierarchyChanged();
	}


	/// <summary>
	/// Setup only searches when the canvas is enabled, so a new tag set while the canvas is off
	/// waits for the next canvas change.
	/// </summary>
	public void ChangeTarget(UITagNamesClass tag, string customTagName) {
		m_targetTagName = tag;
		m_customTag = customTagName;
		Setup();
	}

	// Update is called once per frame
	private void Update() {
		// hasChanged is cleared after each move, so the blocker only repositions on frames where
		// the target's transform changed again.
		if (m_onFrameUpdate && !m_isFadingOut && m_hasTarget) {
			if (m_target == null) { m_hasTarget = false; } else if (m_target.hasChanged) { m_target.hasChanged = false; MoveTo(m_target); }
		}
		// Until a target arrives, the fade-in start is reset each frame, holding the fade at its
		// beginning.
		if (m_isFadingIn && !m_isFadingOut && !m_hasTarget) {
			m_fadeStart = Time.unscaledTime;
		}
		UpdateFade();
	}

	public void OnFoundTarget(RectTransform target, string tag) {
		// An existing target is kept when the new one is null or ResolveTagConflict prefers the
		// current one.
		if (m_hasTarget && ResolveTagConflict(target)) { return; }
		
		m_target = target;
		m_hasTarget = target != null;
		if (m_hasTarget) {
			if (!m_hasRect) { m_rect = GetComponent<RectTransform>(); m_hasRect = true; }
			// During a fade-out the move is deferred; UpdateFade moves to the stored target once
			// the blocker is fully transparent.
			if (!m_isFadingOut) { MoveTo(target); }
		}
	}


	private void Setup() {
		if (m_canvas == null) {
			// The canvas comes from the first image when it has one, otherwise from the nearest
			// parent Canvas, and is cached after that.
			if (m_images != null && m_images.Length > 0 && m_images[0] != null && m_images[0].canvas != null) {
				m_canvas = m_images[0].canvas;
			} else {
				m_canvas = GetComponentInParent<Canvas>();
			}
		}

		if (m_canvas != null && m_canvas.enabled) {
			m_state = true;
			if (m_targetTagName.Value != UITagNames.None) {
				if (m_targetTagName.Value != UITagNames.Custom || !string.IsNullOrEmpty(m_customTag)) {
					FindTarget();
					// This check runs straight after the event is routed, so the error is logged
					// whenever no target has been stored by then.
					if (m_target == null) { Debug.LogError("Unable to find target with UITag: " + m_customTag + ", " + m_targetTagName.Value); }
				}
			}
		}
	}

	private void UpdateFade() {
		if (m_isFadingOut) {
			// Elapsed unscaled time over the duration, clamped to 0..1, is shaped by the curve;
			// for example 0.125s into a 0.25s fade-out gives an input of 0.5.
			var time = CurveUtils.ApplyCurve(m_fadeCurveType, Mathf.Clamp01((Time.unscaledTime - m_fadeStart) / m_fadeOutDuration));
			var color = new Color(m_color.r, m_color.g, m_color.b, m_color.a * (1f - time));
			for (var x = 0; x < m_images.Length; x++) { m_images[x].color = color; }
			// A finished fade-out chains straight into a fade-in, so the jump to the target's
			// position happens while the images are invisible.
			if (time >= 1f) { 
				m_isFadingOut = false;
				m_isFadingIn = true;
				m_fadeStart = Time.unscaledTime;
				if (m_hasTarget && m_target != null) { MoveTo(m_target); }
			}
		} else if (m_isFadingIn) {
			var time = CurveUtils.ApplyCurve(m_fadeCurveType, Mathf.Clamp01((Time.unscaledTime - m_fadeStart) / m_fadeInDuration));
			var color = new Color(m_color.r, m_color.g, m_color.b, m_color.a * time);
			for (var x = 0; x < m_images.Length; x++) { m_images[x].color = color; }
			if (time >= 1f) { m_isFadingIn = false; }
		}
	}

	private void FindTarget() {

		string tag;
		if (m_targetTagName.Value == UITagNames.Custom) {
			tag = m_customTag;
		} else {
			// Built-in tags are sent as the enum member's name; only Custom uses the free-text
			// tag.
			tag = m_targetTagName.Value.ToString();
		}

		m_hasTarget = false;
		m_isFadingIn = true;
		m_fadeStart = Time.unscaledTime;
		UpdateFade();
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.FindUITag, tag, this);
	}

	private void MoveTo(RectTransform target) {
		m_rect.pivot = new Vector2(0.5f, 0.5f);
		var worldCorners = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
		m_target.GetWorldCorners(worldCorners);

		// World corners are divided by the screen size to become normalised anchors, which holds
		// when world units are screen pixels. Corners (100,200) and (300,400) on a 1000x800 screen
		// give anchors (0.1,0.25) to (0.3,0.5), and offsets of 20 widen that by 20 pixels per
		// side.
		m_rect.anchorMin = new Vector2(worldCorners[0].x / Screen.width, worldCorners[0].y / Screen.height);
		m_rect.anchorMax = new Vector2(worldCorners[2].x / Screen.width, worldCorners[2].y / Screen.height);

		m_rect.offsetMin = -m_padding;
		m_rect.offsetMax = m_padding;
	}

	/// <summary>
	/// Returns true to keep the current target. Between two screens it keeps the current one only
	/// when current is open and new is closed; otherwise it keeps it if the new one sits on a
	/// closed screen or the current one on an open screen.
	/// </summary>
	private bool ResolveTagConflict(RectTransform target) {
		if (target == null) { return true; }

		var currentTarget = m_target.GetComponentInParent<ZalnoviaScreenBase>();
		var newTarget = target.GetComponentInParent<ZalnoviaScreenBase>();

		if (currentTarget != null && newTarget != null) {
			if (currentTarget.IsOpen == true && newTarget.IsOpen == false) { return true; }
		} else {
			if (newTarget != null && newTarget.IsOpen == false) { return true; }
			if (currentTarget != null && currentTarget.IsOpen == true) { return true; }
		}

		return false;
	}
	
	private IEnumerator SetupNextFrame() {
		var count = 0;
		// Waits at most 100 frames for screens, then until end of frame, so layout has settled
		// before the target is measured.
		while (GestureController.WaitingForScreens && count < 100) { ++count; yield return null; }
		yield return new WaitForEndOfFrame();

		Setup();
	}
}
