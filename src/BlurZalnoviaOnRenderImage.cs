using UnityEngine;

/// <summary>
/// The blur as an image effect on the main camera: alone it blurs the whole frame; next to a separate pass it lays
/// that pass's blurred image behind what the main camera drew.
/// </summary>
public class BlurZalnoviaOnRenderImage : PostEffectsBaseZalnovia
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
	public bool m_renderSeparatePass;
	/// <summary>The size the frame is scaled to before it is blurred.</summary>
	public int m_rtWidth = 960;
	public int m_rtHeight = 640;
	public bool m_intermediateDownsample = true;

	private Material m_material;

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		m_material = CheckShaderAndCreateMaterial(Shader.Find(k_blurShaderName), m_material);
		if (m_material == null)
		{
			Graphics.Blit(source, destination);
			return;
		}

		if (m_renderSeparatePass)
		{
			Graphics.Blit(source, destination, m_material, k_compositePass);
			return;
		}

		RenderTexture scaled = RenderTexture.GetTemporary(m_rtWidth, m_rtHeight, 0, source.format);
		scaled.filterMode = FilterMode.Bilinear;
		Graphics.Blit(source, scaled);
		Blur(scaled, destination, m_material, m_downsample, m_blurSize, m_blurIterations, m_intermediateDownsample, m_blurType == BlurType.SgxGauss);
		RenderTexture.ReleaseTemporary(scaled);
	}

	void OnDisable()
	{
		if (m_material)
		{
			DestroyImmediate(m_material);
		}
	}
}
