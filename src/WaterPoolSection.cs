/*
 * Shows splash particles where tagged bodies cross a water surface at this object's height. Start
 * creates a fixed pool of child effects; each physics step, FixedUpdate clears the tracked lists
 * and the trigger callbacks that follow refill them with one surface point and velocity per
 * crossing body. Update then places, aims and scales one effect per tracked entry and stops the
 * rest. The surface height goes to each effect's material at creation and whenever SetWaterHeight
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterPoolSection : MonoBehaviour
{
    private Transform m_transform;

    //Splash
    private const string m_waterSplashEffect = "WaterPoolSplash";
    /// <summary>
    /// Pool size; at most this many bodies splash at once, and tracked entries past it get no
    /// effect.
    /// </summary>
    private const int m_effectCount = 8;
    private const float m_velocityThreshold = 1.0f;
    private const float m_fudgeAlongZ = -0.5f;

    private const float m_speedMin = 0f;
    private const float m_speedMax = 3f;
    private const float m_sizeMin = 1f;
    private const float m_sizeMax = 4f;
    private const float m_emissionMin = 1f;
    private const float m_emissionMax = 35f;

    private List<Transform> m_waterSplashTransforms = new List<Transform>();
    private List<ParticleSystem> m_waterSplashEffects = new List<ParticleSystem>();
    private List<ParticleSystemRenderer> m_waterSplashEffectRenderers = new List<ParticleSystemRenderer>();
    private List<Vector3> m_trackedPositions = new List<Vector3>();
    private List<Vector2> m_trackedVelocities = new List<Vector2>();

    void Start()
    {
        m_transform = transform;

        GameObject resource = ResourceManager.LoadResource<GameObject>(m_waterSplashEffect);

        if (resource)
        {
            for (int i = 0; i < m_effectCount; ++i)
            {
                // Each effect is parented to this object; reading .material below gives each
                // renderer its own material instance.
                GameObject go = Instantiate<GameObject>(resource, transform.position, transform.rotation, transform);

                m_waterSplashTransforms.Add(go.transform);

                ParticleSystemRenderer r = go.GetComponent<ParticleSystemRenderer>();

                m_waterSplashEffectRenderers.Add(r);

                r.material.SetFloat("_WaterHeight", m_transform.position.y);

                ParticleSystem ps = go.GetComponent<ParticleSystem>();

                m_waterSplashEffects.Add(ps);
            }
        }
    }

    void OnEnable()
    {
        // On the first enable this runs before Start, so the renderer list is still empty and
        // Start sets the height itself; later enables refresh it.
        SetWaterHeight();
    }

    void FixedUpdate()
    {
        // Unity runs FixedUpdate before the physics step and its trigger callbacks, so these lists
        // hold only the latest step's contacts, which Update then reads.
        m_trackedPositions.Clear();
        m_trackedVelocities.Clear();
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // Forwarding lets a body count from its first contact step.
        OnTriggerStay2D(collider);
    }

    void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.CompareTag("TruckCollider"))
        {
            //Splash and foam effects
            if (collider.bounds.max.y > m_transform.position.y)
            {
                // Only bodies spanning the surface, top above and bottom below, are tracked.
                if (collider.bounds.min.y < m_transform.position.y)
                {
                    Vector3 position = collider.transform.position;

                    m_trackedPositions.Add(new Vector3(position.x, m_transform.position.y, position.z + m_fudgeAlongZ));

                    m_trackedVelocities.Add(collider.attachedRigidbody.velocity);
                }
            }
        }
    }

    void Update()
    {
        UpdateSplashParticles(m_waterSplashTransforms, m_waterSplashEffects, m_trackedPositions, m_trackedVelocities);
    }

    void UpdateSplashParticles(List<Transform> particleTransforms, List<ParticleSystem> particleSystems, List<Vector3> trackedPositions, List<Vector2> trackedVelocities)
    {
        if (particleTransforms.Count > 0)
        {
            for (int i = 0; i < particleTransforms.Count; ++i)
            {
                // Effects past the number of tracked bodies are stopped.
                if (i > trackedPositions.Count - 1)
                {
                    particleSystems[i].Stop(true);

                    //No more splashes

                    continue;
                }

                particleTransforms[i].position = trackedPositions[i];

                Vector3 forward = particleTransforms[i].position + (Vector3)trackedVelocities[i];

                // Taking the absolute y of the velocity makes a falling truck aim the splash upward
                // as well. For example, a velocity of (2, -3) from the surface point aims up at +3.
                forward.y = particleTransforms[i].position.y + Mathf.Abs(trackedVelocities[i].y);

                particleTransforms[i].LookAt(forward);

                // Example: speed 4 gives start speed 3 (clamped), size 2, emission 20, and plays;
                // speed 0.5 gives speed 0.5, size 1, emission 2.5, and stops, being under the
                // threshold of 1.
                float speed = trackedVelocities[i].magnitude;
                ParticleSystem.MainModule ma = particleSystems[i].main;
                ma.startSpeedMultiplier = Mathf.Clamp(speed, m_speedMin, m_speedMax);
                ma.startSizeMultiplier = Mathf.Clamp(speed * 0.5f, m_sizeMin, m_sizeMax);

                ParticleSystem.EmissionModule em = particleSystems[i].emission;
                em.rateOverTimeMultiplier = Mathf.Clamp(speed * 5f, m_emissionMin, m_emissionMax);

                if (speed > m_velocityThreshold)
                {
                    // Play is skipped while the effect is already playing.
                    if (!particleSystems[i].isPlaying)
                    {
                        particleSystems[i].Play(true);
                    }
                }
                else
                {
                    particleSystems[i].Stop(true);
                }
            }
        }
    }

    public void SetWaterHeight()
    {
        for (int i = 0; i < m_waterSplashEffectRenderers.Count; ++i)
        {
            m_waterSplashEffectRenderers[i].material.SetFloat("_WaterHeight", m_transform.position.y);
        }
    }
}
