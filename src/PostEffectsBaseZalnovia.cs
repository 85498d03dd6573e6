using UnityEngine;

/// <summary>
/// Base of the blur image effects: makes the effect's material from its shader and runs the shared separable
/// Gaussian blur (a downsample, then horizontal and vertical passes per iteration).
/// </summary>
public class PostEffectsBaseZalnovia : MonoBehaviour
{
	/// <summary>The shader of the blur: pass 0 downsamples, 1 and 2 blur vertically and horizontally, 3 and 4 are the SGX variants, 5 lays the blurred image behind the scene.</summary>
	protected const string k_blurShaderName = "Hidden/BlurZalnovia";
	protected const int k_downsamplePass = 0;
	protected const int k_compositePass = 5;

	/// <summary>The material for the shader, made once and kept; null when the shader is missing.</summary>
	protected Material CheckShaderAndCreateMaterial(Shader shader, Material material)
	{
		if (shader == null)
		{
			Debug.Log("Missing shader in " + ToString());
			enabled = false;
			return null;
		}

		if (material != null && material.shader == shader)
		{
			return material;
		}

		material = new Material(shader);
		material.hideFlags = HideFlags.DontSave;
		return material;
	}

	/// <summary>
	/// Blurs source into destination: the image is shrunk by 2^downsample (through a half-size step first when
	/// intermediateDownsample), then each iteration blurs it vertically and horizontally with a spread growing by one
	/// each time. sgx picks the cheaper passes.
	/// </summary>
	protected void Blur(RenderTexture source, RenderTexture destination, Material material, int downsample, float blurSize, int iterations, bool intermediateDownsample, bool sgx)
	{
		float widthMod = 1.0f / (1 << downsample);
		int width = source.width >> downsample;
		int height = source.height >> downsample;
		int passOffset = sgx ? 2 : 0;

		material.SetVector(Shader.PropertyToID("_Parameter"), new Vector4(blurSize * widthMod, -blurSize * widthMod, 0.0f, 0.0f));

		RenderTexture current = source;
		if (intermediateDownsample && downsample > 1)
		{
			RenderTexture half = RenderTexture.GetTemporary(source.width >> 1, source.height >> 1, 0, source.format);
			half.filterMode = FilterMode.Bilinear;
			Graphics.Blit(source, half, material, k_downsamplePass);
			current = half;
		}

		RenderTexture small = RenderTexture.GetTemporary(width, height, 0, source.format);
		small.filterMode = FilterMode.Bilinear;
		Graphics.Blit(current, small, material, k_downsamplePass);
		if (current != source)
		{
			RenderTexture.ReleaseTemporary(current);
		}

		for (int i = 0; i < iterations; ++i)
		{
			float iterationOffset = i * 1.0f;
			material.SetVector(Shader.PropertyToID("_Parameter"), new Vector4(blurSize * widthMod + iterationOffset, -blurSize * widthMod - iterationOffset, 0.0f, 0.0f));

			RenderTexture vertical = RenderTexture.GetTemporary(width, height, 0, source.format);
			vertical.filterMode = FilterMode.Bilinear;
			Graphics.Blit(small, vertical, material, 1 + passOffset);
			RenderTexture.ReleaseTemporary(small);

			RenderTexture horizontal = RenderTexture.GetTemporary(width, height, 0, source.format);
			horizontal.filterMode = FilterMode.Bilinear;
			Graphics.Blit(vertical, horizontal, material, 2 + passOffset);
			RenderTexture.ReleaseTemporary(vertical);
			small = horizontal;
		}

		Graphics.Blit(small, destination);
		RenderTexture.ReleaseTemporary(small);
	}
}
