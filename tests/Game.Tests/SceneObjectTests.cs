using UnityEngine;
using Xunit;

/// <summary>Scene-wide helpers: the fallback audio listener, the lighting cubemaps, the highway present.</summary>
public class SceneObjectTests : SceneTest
{
	[Fact]
	public void EmergencyListenerStandsInUntilACameraHasOne()
	{
		Boot.Start();
		EmergencyAudioListener emergency = Object.FindObjectOfType<EmergencyAudioListener>();
		Assert.NotNull(emergency.GetComponent<AudioListener>());

		Camera.main.gameObject.AddComponent<AudioListener>();
		Frames(1);
		Assert.Null(emergency.GetComponent<AudioListener>());
	}

	[Fact]
	public void SceneLightingSetsTheShaderCubemapsEachFrameUnlessPaused()
	{
		Cubemap shell = Resources.Load<Cubemap>("Cubemaps/ShellReflection");
		Cubemap other = Resources.Load<Cubemap>("Cubemaps/Other");
		GameObject go = new GameObject("Lighting");
		go.SetActive(false);
		SceneLighting lighting = go.AddComponent<SceneLighting>();
		lighting.m_shellReflectionCubemap = shell;
		lighting.m_skybox = new Material(Shader.Find("Skybox/Cubemap"));
		go.SetActive(true);
		Assert.Same(shell, Shader.GetGlobalTexture("_ShellReflectionCubemap"));
		Assert.Same(lighting.m_skybox, RenderSettings.skybox);

		Shader.SetGlobalTexture("_ShellReflectionCubemap", other);
		Frames(1);
		Assert.Same(shell, Shader.GetGlobalTexture("_ShellReflectionCubemap"));

		Time.timeScale = 0f;
		Shader.SetGlobalTexture("_ShellReflectionCubemap", other);
		Frames(1);
		Assert.Same(other, Shader.GetGlobalTexture("_ShellReflectionCubemap"));
	}

	[Fact]
	public void HighwayPresentExplodesAndResets()
	{
		HighwayPresent present = Make<HighwayPresent>();
		present.m_present = new GameObject("Box");
		present.m_particlesIdle = Make<ParticleSystem>("Sparkle");
		present.m_particlesExplode = Make<ParticleSystem>("Burst");
		present.m_particlesIdle.Play();
		present.m_particlesIdle.Emit(5);

		present.Explode();
		Assert.False(present.m_present.activeSelf);
		Assert.False(present.m_particlesIdle.isPlaying);
		Assert.Equal(0, present.m_particlesIdle.particleCount);
		Assert.True(present.m_particlesExplode.isPlaying);

		present.ResetPresent();
		Assert.True(present.m_present.activeSelf);
		Assert.True(present.m_particlesIdle.isPlaying);
		Assert.False(present.m_particlesExplode.isPlaying);
	}
}
