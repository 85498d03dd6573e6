/*
 * Switches a present between an idle look and an exploded look. Explode hides the model, clears
 * the idle particles and plays the burst, and ResetPresent reverses all three.
 */
using UnityEngine;

public class HighwayPresent : MonoBehaviour {
	public GameObject m_present;
	public ParticleSystem m_particlesIdle;
	public ParticleSystem m_particlesExplode;

	public void Explode() {
		m_present.SetActive(false);
		m_particlesIdle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		m_particlesExplode.Play();
	}

	public void ResetPresent() {
		m_present.SetActive(true);
		m_particlesIdle.Play();
		m_particlesExplode.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
	}
}
