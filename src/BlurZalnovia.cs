using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Main blur control file. Makes use of both a seperate pass system and on image render system for various speed:accuracy options.
/// Can also spawn bokeh controllers etc to pretend theyre out of focus like a little genius
/// </summary>
public class BlurZalnovia : PostEffectsBaseZalnovia
{
	public BlurZalnovia.BlurType m_blurType = BlurZalnovia.BlurType.StandardGauss;	// Type of gaussian blur to use
	private Shader m_blurShader;												// Blur shader
	protected Material m_blurMaterial;											// Blur material
	public bool m_render = true;												// Whether or not the blur should render
	
	[Range(0, 2)]
	public int m_downsample = 1;												// Size of downsample to be applied

	[Range(0.0f, 50.0f)]
	public float m_blurSize = 3.0f;												// Strength of blur

	[Range(1, 4)]
	public int m_blurIterations = 2;											// Numbers of times to apply blur

	public bool m_intermediateDownsample = true;								// Whether or not to use an intermediate downsample during the blur process (greatly improves performance)
	public float m_focusFadeOutDistance = 5.0f;									// Distance past the focus point to fade blur over

	public bool m_renderSeparatePass = true;									// Whether to render all blurred objects in one encapsulating blur vs seperate on image blurs
	public bool m_noBlending = true;											// Whether or not to blend the blur with the main scene (render it opaque)

	public bool m_useBokeh = true;												// Whether or not to use bokeh blur for out of focus points
	public float m_bokehStartSize = 0;											// Bokeh size at the beginning of the blur radius
	public float m_bokehEndSize = 50;											// Bokeh size at the end of the blur radius
	public float m_bokehEndDistanceOffset = 50.0f;								// Distance afterthe end of the blur radius to get to full bokeh size
	public float m_bokehZOffset = 20.0f;										// How far off of an object to render the bokeh

	[HideInInspector]
	public Transform m_focusTransform;											// Reference transform custom focus point (optional)
	public float m_focusDistance;												// Distance to set focus point if specific transform = null

	public LayerMask m_blurAlwaysMask;											// Objects that will always be blurred
	public LayerMask m_blurSometimesMask;										// Objects that can be blurred (although may not be, so usually far away objects)
	public bool m_blurEverything;												// Whether or not to blur the whole scene before re-adding focused on parts
	public Material m_bokehMaterial = null;										// Bokeh shape to use

	private List<BokehController> m_allBokehControllers = null;					// List of bokeh controllers colleced each frame
	private Transform m_transform;												// Transform of camera
	private Camera m_thisCam;													// Camera blur is attached to (reference)
	private RenderTexture m_rtBlur;												// Render texture initially rendered to
	private RenderTexture m_rtBlurred;											// Render texture that holds the final blurred pass to be rendered back to back buffer
	private Camera m_separateCamera;											// Camera for seperate pass blur objects
	private BlurZalnoviaSeparatePass m_separatePassScript;							// Seperate pass blur class
	private BlurZalnoviaOnRenderImage m_onRenderImageScript;						// On Image Blur class
	private int m_rtWidth = 960;													// Ideal render texture width
	private int m_rtHeight = 640;                                                // Ideal render texture height
	private LayerMask m_defaultCullingMaskState;								// Culling mask of camera before making any changes

	private void Awake()
	{
		// Cache
		m_transform = this.transform;
		// The separate-pass camera, the focus math and the bokeh projection all need a Camera on
		// this object.
		m_thisCam = this.GetComponent<Camera>();

		// If the script isn't attached to a camera, throw an error
		if(!m_thisCam)
		{
			Debug.Log("The BlurZalnovia script must be attached to a camera. Disabling because no camera was detected.");
			this.enabled = false;
			return;
		}

		// Store default culling mask
		m_defaultCullingMaskState = m_thisCam.cullingMask;

		// Blur on by default
		Shader.DisableKeyword("NOT_USING_BLUR");
		// The global keywords pair with OnDisable, which flips them back. Only one of the two is
		// enabled at a time, so shaders pick a single variant.
		Shader.EnableKeyword("USING_BLUR");

		// Apply different blur setting based on graphics quality
		#region GRAPHICS_SPECIFIC_BLUR
		switch (QualitySettings.GetQualityLevel())
		{
			// The lowest quality tier halves the ideal render texture to 480x320. Higher tiers
			// keep 960x640, and unlisted levels keep the inspector values.
			case 0:
				m_blurIterations = 1;
				m_intermediateDownsample = true;
				m_rtWidth = (int)(m_rtWidth * 0.5f);
				m_rtHeight = (int)(m_rtHeight * 0.5f);
				break;
			case 1:
				m_blurIterations = 2;
				m_intermediateDownsample = true;
				break;
			case 2:
				m_blurIterations = 2;
				m_intermediateDownsample = true;
				break;
		}
		#endregion

		// Initialise bokeh list
		m_allBokehControllers = new List<BokehController>();
	}

	/// <summary>
	/// Runs when disabling the blur script.
	/// </summary>
	private void OnDisable()
	{
		// Destroy all temporary/runtime components
		if (m_blurMaterial)
    	{
			Destroy(m_blurMaterial);
		}

		if (m_rtBlur)
		{
			Destroy(m_rtBlur);
		}

		if (m_rtBlurred)
		{
			Destroy(m_rtBlurred);
		}

		if (m_separateCamera)
		{
			// DestroyImmediate removes the camera in the same frame, so it cannot render one more
			// frame into textures that were just destroyed.
			DestroyImmediate(m_separateCamera.gameObject);
		}

		if (m_onRenderImageScript)
		{
			Destroy(m_onRenderImageScript);
		}

		// Go back to single camera behaviour
		if (m_thisCam)
		{
			m_thisCam.cullingMask = m_defaultCullingMaskState;
			m_thisCam.clearFlags = CameraClearFlags.Skybox;
		}
		
		// Reduce active shader variants
		Shader.DisableKeyword("USING_BLUR");
		Shader.EnableKeyword("NOT_USING_BLUR");
	}

	/// <summary>
	/// At the end of the frame, update rendering logic.
	/// </summary>
	private void LateUpdate()
	{
		// Update bokeh logic so they stay in the right place etc
		UpdateBokehEffect();

		// Set focus distance. Use custom transform if attached
		float focusDistance = m_focusDistance;
		float focusFadeDistance = m_focusFadeOutDistance;
		if(m_focusTransform)
		{
			// Focus depth is the transform's distance along the camera's forward axis, and it is
			// clamped to 0 when the target is behind the camera.
			focusDistance = Mathf.Max(m_transform.InverseTransformPoint(m_focusTransform.position).z, 0.0f);
		}
		focusFadeDistance += focusDistance;

		// Set shader var focus distance positioning
		Shader.SetGlobalFloat("_BlurStart", Mathf.Max(focusDistance, m_thisCam.nearClipPlane));
		Shader.SetGlobalFloat("_BlurEnd", Mathf.Min(focusFadeDistance, m_thisCam.farClipPlane));

		if (m_renderSeparatePass)
		{
			// If we don't have a separate camera, create one.
			if(!m_separateCamera)
			{
				GameObject secondCamera = new GameObject("BlurSeparatePassCamera", typeof(Camera));
				// DontSave keeps the helper camera out of saved scenes; its lifetime is managed
				// only by this script.
				secondCamera.hideFlags = HideFlags.DontSave;
				m_separateCamera = secondCamera.GetComponent<Camera>();
				m_separatePassScript = secondCamera.AddComponent<BlurZalnoviaSeparatePass>();
			}
			
			// Create render textures to render to each frame and apply the blur to
			if(!m_rtBlur)
			{
				// Both textures are created once and never resized, so changing the downsample or
				// quality afterwards needs them destroyed first.
				m_rtBlur = new RenderTexture(m_rtWidth, m_rtHeight, 16, RenderTextureFormat.ARGB32);
				m_rtBlur.hideFlags = HideFlags.DontSave;
				m_rtBlur.filterMode = FilterMode.Bilinear;
			}

			if(!m_rtBlurred)
			{
				// The blurred target is shrunk by downsample+1 bits, so 960 with downsample 1
				// becomes 960>>2 = 240.
				m_rtBlurred = new RenderTexture(m_rtWidth >> (m_downsample + 1), m_rtHeight >> (m_downsample + 1), 16, RenderTextureFormat.ARGB32);
				m_rtBlurred.hideFlags = HideFlags.DontSave;
				m_rtBlurred.filterMode = FilterMode.Bilinear;
			}

			// Cache rect value before copying camera settings
			Rect cachedRect = m_separateCamera.rect;

			// Copy camera settings
			m_separateCamera.CopyFrom(m_thisCam);

			// Reapply cached rect value
			m_separateCamera.rect = cachedRect;

			// New camera renders first, so it clears to the skybox
			m_separateCamera.clearFlags = CameraClearFlags.Skybox;

			// Use the blur always mask on this camera if we aren't blurring everything
			if (m_blurEverything)
			{
				m_separateCamera.cullingMask = m_defaultCullingMaskState;
			}
			else
			{
				m_separateCamera.cullingMask = m_blurAlwaysMask | m_blurSometimesMask;
			}

			// Add it's depth behind the main camera so it renders first
			m_separateCamera.depth = m_thisCam.depth - 0.5f;
			
			// Set variables on seperate pass blur class
			SetValues(m_separatePassScript);

			// Don't render scene objects that have gone behind first
			if (m_blurEverything)
			{
				m_thisCam.cullingMask = 0;
			}
			else
			{
				// This equals the default mask with the always-blur bits removed; sometimes-blur
				// layers stay on the main camera.
				m_thisCam.cullingMask = ~(~(int)m_defaultCullingMaskState | m_blurAlwaysMask);
			}

			// If there is no blur blending then clear the depth only
			if (m_noBlending)
			{
				// Clearing depth only keeps the blurred image that OnPreCull blits in as the
				// background.
				m_thisCam.clearFlags = CameraClearFlags.Depth;
			}
			// Clear to a solid colour so the blur can render onto a clean render buffer
			else
			{
				m_thisCam.clearFlags = CameraClearFlags.SolidColor;
			}

			// Set shader var
			Shader.SetGlobalTexture("_FinalBlur", m_rtBlurred);
			
			// Set camera info
			m_separateCamera.targetTexture = m_rtBlur;
			m_separateCamera.aspect = m_thisCam.aspect;
			m_thisCam.enabled = true;

			// Render only if enabled
			if (!m_render)
			{
				m_separateCamera.enabled = false;
			}
			else
			{
				m_separateCamera.enabled = true;
			}
		}
		else
		{
			// Destroy separate camera if it exists
			if (m_separateCamera)
			{
				// Only the camera object goes; the render textures are kept, and the stale
				// references are later recreated if the separate pass comes back.
				Destroy(m_separateCamera.gameObject);
			}

			// Go back to single camera behaviour
			m_thisCam.cullingMask = m_defaultCullingMaskState;
			m_thisCam.clearFlags = CameraClearFlags.Skybox;

			// Render only if enabled
			if (!m_render)
			{
				// With m_render false and no separate pass, the main camera itself is disabled, so
				// nothing from this camera renders.
				m_thisCam.enabled = false;
			}
			else
			{
				m_thisCam.enabled = true;
			}
		}

		// If we're not using a blender, destroy the render behind script in favour of blitting straight onto a render buffer
		if (m_renderSeparatePass && m_noBlending)
		{
			// When the blurred image is blitted straight to the screen, the on-render-image
			// component is not needed.
			if (m_onRenderImageScript)
			{
				Destroy(m_onRenderImageScript);
			}
		}
		// Otherwise add on if we don't already have it
		else if (!m_onRenderImageScript)
		{
			m_onRenderImageScript = gameObject.AddComponent<BlurZalnoviaOnRenderImage>();
		}

		// Set on image blur script values in separate pass performing a fallback on on image pass
		if (m_onRenderImageScript)
		{
			SetValues(m_onRenderImageScript);
		}

	}	
	
	/// <summary>
	/// Runs right before the next frame is rendered.
	/// </summary>
	private void OnPreCull()
	{
		// Blit final blurred texture to the screen if we're using the separate pass
		if (m_renderSeparatePass)
		{
			if (m_noBlending)
			{
				// Blitting to null writes to the screen before the main camera renders, which is
				// what the depth-only clear relies on.
				Graphics.Blit(m_rtBlurred, null);
			}
		}
	}

	/// <summary>
	/// Sets shadow values on separate pass blur (for bigger descriptions of these values, look at the BlurZalnoviaSeperatePass script)
	/// </summary>
	/// <param name="separatePassScript">Separate pass script to use.</param>
	private void SetValues(BlurZalnoviaSeparatePass separatePassScript)
	{
		// Values
		separatePassScript.m_downsample = m_downsample;
		// Blurring the whole scene doubles the blur size.
		separatePassScript.m_blurSize = (!m_blurEverything) ? m_blurSize : m_blurSize * 2;
		separatePassScript.m_blurIterations = m_blurIterations;
		separatePassScript.m_blurType = (m_blurType == BlurType.StandardGauss) ? BlurZalnoviaSeparatePass.BlurType.StandardGauss : BlurZalnoviaSeparatePass.BlurType.SgxGauss;

		// Reference RTs
		separatePassScript.m_renderTexture = m_rtBlur;
		separatePassScript.m_blurredTexture = m_rtBlurred;

		// Performance
		separatePassScript.m_intermediateDownsample = m_intermediateDownsample;
	}
	
	/// <summary>
	/// Sets shadow values on on image pass blur (for bigger descriptions of these values, look at the BlurZalnoviaOnRenderImage script)
	/// </summary>
	/// <param name="onRenderImageScript">On render image script to use.</param>
	private void SetValues(BlurZalnoviaOnRenderImage onRenderImageScript)
	{
		onRenderImageScript.m_downsample = m_downsample;
		onRenderImageScript.m_blurSize = (!m_blurEverything) ? m_blurSize : m_blurSize * 2;
		onRenderImageScript.m_blurIterations = m_blurIterations;
		onRenderImageScript.m_blurType = (m_blurType == BlurType.StandardGauss) ? BlurZalnoviaOnRenderImage.BlurType.StandardGauss : BlurZalnoviaOnRenderImage.BlurType.SgxGauss;
		onRenderImageScript.m_renderSeparatePass = m_renderSeparatePass;
		onRenderImageScript.m_rtWidth = m_rtWidth;
		onRenderImageScript.m_rtHeight = m_rtHeight;
		onRenderImageScript.m_intermediateDownsample = m_intermediateDownsample;
	}

	/// <summary>
	/// Adds a bokeh controller to be used conceptually to stay out of focus (such as a tycho environment)
	/// </summary>
	/// <param name="bokehController">Bokeh controller.</param>
	public void AddBokehController(BokehController bokehController)
	{
		m_allBokehControllers.Add(bokehController);
	}
	
	/// <summary>
	/// Updates the bokeh effect.
	/// </summary>
	private void UpdateBokehEffect()
	{
		// With bokeh off, each controller's object is deactivated every frame rather than once.
		for (int i = 0; i < m_allBokehControllers.Count; i++)
		{
			// If we aren't using bokeh then disable all our bokeh mesh objects
			if (!m_useBokeh)
			{
				m_allBokehControllers[i].BokehObject.SetActive(false);
			}
			else
			{
				// Get screenspace position with overhead in regards to be able to see an object
				Vector3 screenPos = m_thisCam.WorldToScreenPoint(m_allBokehControllers[i].BokehTransform.position);
				// Half the controller's end size is allowed past the screen edges, so partly
				// visible bokeh are not switched off. The controller's own size is used even when
				// it does not override the global values.
				float overhang = m_allBokehControllers[i].m_endSize * 0.5f;

				// If we can't see the object because it's off screen, behind the camera, behind a wall etc then disable the bokeh's
				if (screenPos.x < -overhang || screenPos.x > m_thisCam.pixelWidth + overhang ||
					screenPos.y < -overhang || screenPos.y > m_thisCam.pixelHeight + overhang || screenPos.z < 0)
				{
					m_allBokehControllers[i].BokehObject.SetActive(false);
				}
				// If we should see the object
				else
				{
					// Get distance from object to the camera
					float bokehDistance = Vector3.Distance(m_allBokehControllers[i].BokehTransform.position, m_thisCam.transform.position);

					// Use the distance from the focus plus the present focus and bokeh end distance offsets to calculate blur amount
					float blurAmount = (bokehDistance - m_focusDistance) / (m_focusDistance + m_focusFadeOutDistance + m_bokehEndDistanceOffset);
					blurAmount = Mathf.Clamp01(blurAmount);

					// Update bokeh size based on blur amount, overriding if it's set to do so
					float bokehSize = 0;
					if (!m_allBokehControllers[i].m_overrideGlobalValues)
					{
						bokehSize = m_bokehStartSize + blurAmount * (m_bokehEndSize - m_bokehStartSize);
					}
					else
					{
						bokehSize = m_allBokehControllers[i].m_startSize + blurAmount * (m_allBokehControllers[i].m_endSize - m_allBokehControllers[i].m_startSize);
					}

					// Multiply it's size in relativity to the it's resolution as it shouldn't stay the same
					bokehSize *= m_thisCam.pixelHeight / 640.0f;

					// Also make it relative for smaller field of view
					bokehSize /= m_thisCam.fieldOfView / 40.0f;

					// Halve our size as it's measuring from the middle of the bokeh
					bokehSize *= 0.5f;

					// Clear down bokeh mesh
					m_allBokehControllers[i].BokehMesh.Clear();

					// Create it closer to the camera (before created and displayed)
					screenPos.z -= m_bokehZOffset;
					// Pulling the quad toward the camera is clamped just past the near plane so it
					// is never clipped.
					screenPos.z = Mathf.Max(screenPos.z, m_thisCam.nearClipPlane * 1.1f);

					// Store vertex positions based off this
					m_allBokehControllers[i].Verts[0] = m_thisCam.ScreenToWorldPoint(screenPos + new Vector3(-bokehSize, bokehSize, 0.0f));
					m_allBokehControllers[i].Verts[1] = m_thisCam.ScreenToWorldPoint(screenPos + new Vector3(bokehSize, bokehSize, 0.0f));
					m_allBokehControllers[i].Verts[2] = m_thisCam.ScreenToWorldPoint(screenPos + new Vector3(-bokehSize, -bokehSize, 0.0f));
					m_allBokehControllers[i].Verts[3] = m_thisCam.ScreenToWorldPoint(screenPos + new Vector3(bokehSize, -bokehSize, 0.0f));

					// Set UVs
					m_allBokehControllers[i].UVs[0] = new Vector2(0, 1);
					m_allBokehControllers[i].UVs[1] = new Vector2(1, 1);
					m_allBokehControllers[i].UVs[2] = new Vector2(0, 0);
					m_allBokehControllers[i].UVs[3] = new Vector2(1, 0);

					// Set colours
					m_allBokehControllers[i].Colors[0] = m_allBokehControllers[i].BokehColor;
					m_allBokehControllers[i].Colors[1] = m_allBokehControllers[i].BokehColor;
					m_allBokehControllers[i].Colors[2] = m_allBokehControllers[i].BokehColor;
					m_allBokehControllers[i].Colors[3] = m_allBokehControllers[i].BokehColor;

					// Set triangles
					m_allBokehControllers[i].Triangles[0] = 0;
					m_allBokehControllers[i].Triangles[1] = 1;
					m_allBokehControllers[i].Triangles[2] = 2;
					m_allBokehControllers[i].Triangles[3] = 2;
					m_allBokehControllers[i].Triangles[4] = 1;
					m_allBokehControllers[i].Triangles[5] = 3;

					// Pass vars to mesh
					m_allBokehControllers[i].BokehMesh.vertices = m_allBokehControllers[i].Verts;
					m_allBokehControllers[i].BokehMesh.uv = m_allBokehControllers[i].UVs;
					m_allBokehControllers[i].BokehMesh.colors32 = m_allBokehControllers[i].Colors;
					m_allBokehControllers[i].BokehMesh.triangles = m_allBokehControllers[i].Triangles;

					// Enable this bokeh object
					m_allBokehControllers[i].BokehObject.SetActive(true);
				}
			}
		}
	}

	public enum BlurType
	{
		StandardGauss,
		SgxGauss
	}
}
