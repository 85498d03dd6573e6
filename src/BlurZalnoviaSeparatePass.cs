using UnityEngine;

/// <summary>
/// Sits on BlurZalnovia's helper camera, which draws the layers to blur into m_renderTexture; after each render it
/// blurs that image into m_blurredTexture, which the main camera shows behind the sharp layers.
/// </summary>
public class BlurZalnoviaSeparatePass : PostEffectsBaseZalnovia
{
	public enum BlurType
	{
		StandardGauss,
		SgxGauss
	}

	public int m_downsample = 1;
	public float m_blurSize = 3.0f;
	public int m_blurIterations = 2;
	public BlurType m_blurType = BlurType.StandardGauss;
	public RenderTexture m_renderTexture;
	public RenderTexture m_blurredTexture;
	public bool m_intermediateDownsample = true;

	private Material m_material;

	void OnPostRender()
	{
		if (m_renderTexture == null || m_blurredTexture == null)
		{
			return;
		}

		m_material = CheckShaderAndCreateMaterial(Shader.Find(k_blurShaderName), m_material);
		if (m_material == null)
		{
			return;
		}

		Blur(m_renderTexture, m_blurredTexture, m_material, m_downsample, m_blurSize, m_blurIterations, m_intermediateDownsample, m_blurType == BlurType.SgxGauss);
	}

	void OnDisable()
	{
		if (m_material)
		{
			DestroyImmediate(m_material);
		}
	}
}
