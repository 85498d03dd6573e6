/*
 * Copies each assigned cubemap into a global shader texture and can also replace the scene-wide
 * skybox material, so every shader that reads those globals sees the same maps. SetCubemaps runs
 * once on enable and then in every LateUpdate while the time scale is not zero; because of
 * ExecuteInEditMode this also happens in the editor. A slot left empty is skipped, and the global
 * keeps whatever texture was set before.
 */
using UnityEngine;

// Simple hack script that sets a whole load of cubemaps on the Shader class that contains lighting/reflection data,
// so the same cubemaps that were used for lighting can also be used for reflections in shaders.

[ExecuteInEditMode]
public class SceneLighting : MonoBehaviour
{
    /// <summary>
    /// Each global name is the field name with "m_" replaced by "_" and the first letter
    /// capitalised; renaming a field or a shader global means updating the matching string in
    /// SetCubemaps.
    /// </summary>
    public Cubemap m_shellReflectionCubemap;
    public Cubemap m_shellLightingCubemap;
    public Cubemap m_hillReflectionCubemap;
    public Cubemap m_hillLightingCubemap;
    public Cubemap m_wheelReflectionCubemap;
    public Cubemap m_wheelLightingCubemap;
    public Cubemap m_undercarriageReflectionCubemap;
    public Cubemap m_undercarriageLightingCubemap;
    public Cubemap m_characterReflectionCubemap;
    public Cubemap m_characterLightingCubemap;
    public Cubemap m_fuelReflectionCubemap;
    public Cubemap m_fuelLightingCubemap;
    public Cubemap m_mascotReflectionCubemap;
    public Cubemap m_mascotLightingCubemap;
    /// <summary>
    /// Background, water and water pools have only a reflection slot, and the specular map is a
    /// single slot.
    /// </summary>
    public Cubemap m_backgroundReflectionCubemap;
    public Cubemap m_waterReflectionCubemap;
    public Cubemap m_waterPoolsReflectionCubemap;
    public Cubemap m_specularCubemap;

    /// <summary>
    /// Assigned to RenderSettings.skybox, so it replaces the skybox for the whole scene.
    /// </summary>
    public Material m_skybox;

    void OnEnable()
    {
        // Sets the globals right away, before the first LateUpdate and in edit mode.
        SetCubemaps();
    }

    void LateUpdate()
    {
        // Only an exact zero time scale stops the refresh; slow motion still reapplies the
        // globals, and any other script that changes them is overridden on the next unpaused
        // LateUpdate.
        if (Time.timeScale != 0.0f) // We're not paused
        {
            SetCubemaps();
        }
    }

	/// <summary>
	/// Unity's object truthiness treats unassigned and destroyed references as false, so each such
	/// slot is skipped.
	/// </summary>
	void SetCubemaps()
	{
		// Skybox
		if (m_skybox)
		{
			// Clearing this field later does not restore the previous skybox.
			RenderSettings.skybox = m_skybox;
		}

		// Cubemaps
		if (m_shellReflectionCubemap)
		{
			Shader.SetGlobalTexture("_ShellReflectionCubemap", m_shellReflectionCubemap);
		}

		if (m_shellLightingCubemap)
		{
			Shader.SetGlobalTexture("_ShellLightingCubemap", m_shellLightingCubemap);
		}

		if (m_hillReflectionCubemap)
		{
			Shader.SetGlobalTexture("_HillReflectionCubemap", m_hillReflectionCubemap);
		}

		if (m_hillLightingCubemap)
		{
			Shader.SetGlobalTexture("_HillLightingCubemap", m_hillLightingCubemap);
		}

		if (m_wheelReflectionCubemap)
		{
			Shader.SetGlobalTexture("_WheelReflectionCubemap", m_wheelReflectionCubemap);
		}

		if (m_wheelLightingCubemap)
		{
			Shader.SetGlobalTexture("_WheelLightingCubemap", m_wheelLightingCubemap);
		}

		if (m_undercarriageReflectionCubemap)
		{
			Shader.SetGlobalTexture("_UndercarriageReflectionCubemap", m_undercarriageReflectionCubemap);
		}

		if (m_undercarriageLightingCubemap)
		{
			Shader.SetGlobalTexture("_UndercarriageLightingCubemap", m_undercarriageLightingCubemap);
		}

		if (m_characterReflectionCubemap)
		{
			Shader.SetGlobalTexture("_CharacterReflectionCubemap", m_characterReflectionCubemap);
		}

		if (m_characterLightingCubemap)
		{
			Shader.SetGlobalTexture("_CharacterLightingCubemap", m_characterLightingCubemap);
		}

		if (m_fuelReflectionCubemap)
		{
			Shader.SetGlobalTexture("_FuelReflectionCubemap", m_fuelReflectionCubemap);
		}

		if (m_fuelLightingCubemap)
		{
			Shader.SetGlobalTexture("_FuelLightingCubemap", m_fuelLightingCubemap);
		}

		if (m_mascotReflectionCubemap)
		{
			Shader.SetGlobalTexture("_MascotReflectionCubemap", m_mascotReflectionCubemap);
		}

		if (m_mascotLightingCubemap)
		{
			Shader.SetGlobalTexture("_MascotLightingCubemap", m_mascotLightingCubemap);
		}

		if (m_backgroundReflectionCubemap)
		{
			Shader.SetGlobalTexture("_BackgroundReflectionCubemap", m_backgroundReflectionCubemap);
		}

		if (m_waterReflectionCubemap)
		{
			Shader.SetGlobalTexture("_WaterReflectionCubemap", m_waterReflectionCubemap);
		}

		if (m_waterPoolsReflectionCubemap)
		{
			Shader.SetGlobalTexture("_WaterPoolsReflectionCubemap", m_waterPoolsReflectionCubemap);
		}

		if (m_specularCubemap)
		{
			Shader.SetGlobalTexture("_SpecularCubemap", m_specularCubemap);
		}
	}

}
