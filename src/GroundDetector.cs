/*
 * Collects, for one physics body, what it touched during the latest physics step (ground contact,
 * water, hill layers, death triggers and the surface type under a wheel) and exposes it through
 * properties. FixedUpdate saves the previous step's values and clears the current ones. Unity then
 * runs the physics step and calls the collision and trigger callbacks, which set them again, so
 * code reading the properties between steps sees only the latest step. The class also drives
 * wheel-slip particles for each surface. Transforms and particle arrays are registered by surface
 * name, and SetWheelSlipParticleProperties turns on only the set that matches the current surface.
 */
using UnityEngine;

public class GroundDetector : MonoBehaviour
{
    private Rigidbody2D m_rigidbody;

    /// <summary>
    /// Set by any collision callback during the current step and cleared at the start of the next
    /// FixedUpdate; m_wasGrounded keeps the value from the step before.
    /// </summary>
    private bool m_isGrounded;
    private bool m_wasGrounded;

    private bool m_isInWater;
    private bool m_wasInWater;
    /// <summary>
    /// Packs the water collider's bounds into one vector: x is its left edge, y its right edge and
    /// z its top. It is zero while not in water.
    /// </summary>
    private Vector3 m_waterBounds;

    private bool m_touchingHill;
    /// <summary>
    /// The touching flag is cleared every step, while the touched flag latches until OnEnable or
    /// the HasTouchedRavineDeathTrigger setter clears it.
    /// </summary>
    private bool m_touchingRavineDeathTrigger;
    private bool m_touchedRavineDeathTrigger;
    private bool m_touchingExplosionDeathTrigger;

    /// <summary>
    /// Captured only on the first ravine contact after the latch was cleared, so later contacts
    /// don't move it.
    /// </summary>
    private Vector2 m_ravineDeathTriggeredPosition = Vector2.zero;

    /// <summary>
    /// Gates the surface lookup, the slip calculation and the gizmo drawing; it is set from outside
    /// through IsWheel.
    /// </summary>
    private bool m_isWheel;

    /// <summary>
    /// Sliding velocity of the wheel against the touched body at the contact point, with the part
    /// along the ground normal removed.
    /// </summary>
    private Vector2 m_slip = Vector2.zero;
    private Vector2 m_contact = Vector2.zero;
    private Vector2 m_groundNormal = Vector2.zero;

    private Vector2 m_relativeVelocity = Vector2.zero;
    private Vector2 m_tangentWheelVelocity = Vector2.zero;
    /// <summary>
    /// Velocity saved in FixedUpdate before the physics step resolves contacts, so
    /// WheelVelocityNormalDot uses the velocity from before the impact.
    /// </summary>
    private Vector2 m_rigidbodyVelocityPrev;

    private float m_wheelVelocityNormalDot = 0.0f;

    /// <summary>
    /// These defaults are replaced in Awake by a name lookup. NameToLayer returns -1 for an unknown
    /// name, which no collider layer can equal, so an unknown name means no hill is ever detected.
    /// </summary>
    private int m_hillPlayerLayer = 24;
    private int m_hillPropsLayer = 25;

    private Transform m_wheelSlipInstanceTarmac;
    private Transform m_wheelSlipInstanceSand;
    private Transform m_wheelSlipInstanceIce;
    private Transform m_wheelSlipInstanceMud;
    private Transform m_wheelSlipInstanceSnow;

    private ParticleSystem[] m_wheelSlipParticlesTarmac;
    private ParticleSystem[] m_wheelSlipParticlesSand;
    private ParticleSystem[] m_wheelSlipParticlesIce;
    private ParticleSystem[] m_wheelSlipParticlesMud;
    private ParticleSystem[] m_wheelSlipParticlesSnow;

    private LevelSection.SurfaceType m_currentSurfaceType;
    private LevelSection.SurfaceType m_previousSurfaceType;

    /// <summary>
    /// Default meaning "far from any edge": 1000 * 0.1 clamps to an edge multiplier of 1, so the
    /// mud and snow effects run at full strength.
    /// </summary>
    private float m_distanceToEdge = 1000.0f;

    /// <summary>
    /// Caps the slip magnitude used for the mud and snow start speed, so the speed multiplier never
    /// exceeds 8 * 0.5 = 4.
    /// </summary>
    private const float k_mudSplatMaxSpeed = 8.0f;

    void Awake()
    {
        m_rigidbody = GetComponent<Rigidbody2D>();

        m_hillPlayerLayer = LayerMask.NameToLayer("Hill Player");
        m_hillPropsLayer = LayerMask.NameToLayer("Hill Props");
    }

    /// <summary>
    /// Clears the latched ravine data and the previous grounded flag, so a pooled or re-enabled
    /// object doesn't carry an old death or landing into its next use.
    /// </summary>
    void OnEnable()
    {
        m_touchedRavineDeathTrigger = false;
        m_ravineDeathTriggeredPosition = Vector2.zero;
        m_wasGrounded = false;
    }

    void FixedUpdate()
    {
        // Copy the current value into the previous one before clearing it; in the other order
        // WasGrounded would always be false.
        m_wasGrounded = m_isGrounded;

        m_isGrounded = false;

        m_wasInWater = m_isInWater;

        m_isInWater = false;
        m_waterBounds = Vector3.zero;

        m_touchingHill = false;
        m_touchingRavineDeathTrigger = false;
        m_touchingExplosionDeathTrigger = false;

        // Chained assignment that zeros all four vectors in one statement.
        m_relativeVelocity = m_tangentWheelVelocity = m_slip = m_groundNormal = Vector2.zero;

        m_wheelVelocityNormalDot = 0;

        // With no contact this step, Contact falls back to the body's own position instead of
        // keeping an old point.
        m_contact = m_rigidbody.position;

        // The surface falls back to Tarmac every step, and only a wheel touching a hill overrides
        // it. JustLandedIn* compares against the surface saved here.
        m_previousSurfaceType = m_currentSurfaceType;
        m_currentSurfaceType = LevelSection.SurfaceType.Tarmac;
        m_distanceToEdge = 1000.0f;

        m_rigidbodyVelocityPrev = m_rigidbody.velocity;
    }

    /// <summary>
    /// Forwards to the stay handler, so the first frame of contact records the same data as every
    /// later frame.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        OnCollisionStay2D(collision);
    }

    void OnCollisionStay2D(Collision2D collision)
    {
        // When several colliders touch in one step, each call overwrites these fields, so the
        // values come from whichever callback runs last.
        m_isGrounded = true;

        m_relativeVelocity = collision.relativeVelocity;
        // Only the first contact point of the collision is used.
        ContactPoint2D contact = collision.contacts[0];

        int layer = collision.collider.gameObject.layer;
        m_touchingHill = (layer == m_hillPlayerLayer) || (layer == m_hillPropsLayer);

        // The surface lookup needs a wheel on a hill layer and an existing level; otherwise the
        // Tarmac default from FixedUpdate stays. The lookup also writes the distance to the
        // surface edge used by the mud and snow effects.
        if (m_isWheel && m_touchingHill && ZalnoviaSingleton<Game>.Exists && Game.Level != null)
        {
            m_currentSurfaceType = Game.Level.GetSurfaceTypeFromPosition(contact.point.x, out m_distanceToEdge);
        }

        if (m_isWheel)
        {
            UpdateSlip(collision);
        }

        // Removes the normal component, v - (n·v)n, to keep only motion along the surface. For
        // example, v = (3, -4) and n = (0, 1) give a dot of -4 and a result of (3, 0).
        m_tangentWheelVelocity = m_rigidbody.velocity;
        m_tangentWheelVelocity -= Vector2.Dot(contact.normal, m_tangentWheelVelocity) * contact.normal;

        // Uses the velocity from before the step, because by now the solver has already changed
        // the body's velocity for this contact.
        m_wheelVelocityNormalDot = Vector2.Dot(contact.normal, m_rigidbodyVelocityPrev);
    }

    /// <summary>
    /// Forwards to the stay handler, so the step in which the trigger is entered counts as
    /// touching.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collider)
    {
        OnTriggerStay2D(collider);
    }

    void OnTriggerStay2D(Collider2D collider)
    {
        // The tags are checked in order, and a collider only ever matches the first branch that
        // fits.
        if (collider.CompareTag("RavineDeathTrigger"))
        {
            // Only the first touch records a position; later stay calls keep it until the latch is
            // cleared.
            if (m_touchedRavineDeathTrigger == false)
            {
                // Falls back to the transform's x and y when no Rigidbody2D is cached.
                m_ravineDeathTriggeredPosition = (m_rigidbody) ? m_rigidbody.position : new Vector2(transform.position.x, transform.position.y);
            }

            m_touchingRavineDeathTrigger = m_touchedRavineDeathTrigger = true;
        }
        else if (collider.CompareTag("ExplosionDeathTrigger"))
        {
            m_touchingExplosionDeathTrigger = true;
        }
        else if (collider.CompareTag("Water"))
        {
            m_isInWater = true;

            // Packs the bounds as min x, max x and max y; see m_waterBounds.
            m_waterBounds.x = collider.bounds.min.x;
            m_waterBounds.y = collider.bounds.max.x;
            m_waterBounds.z = collider.bounds.max.y;
        }
    }

    /// <summary>
    /// Computes m_slip, the velocity of the wheel relative to the touched body at the contact
    /// point, along the ground only. A ground without a rigidbody counts as still. For example, a
    /// wheel point moving at (5, 1) on flat ground with normal (0, 1) gives a slip of (5, 0).
    /// </summary>
    private void UpdateSlip(Collision2D collision)
    {
        if (!m_rigidbody)
        {
            return;
        }

        m_contact = collision.contacts[0].point;

        Vector2 velocityA = m_rigidbody.GetPointVelocity(m_contact);

        Vector2 velocityB = Vector2.zero;

        if (collision.rigidbody)
        {
            velocityB = collision.rigidbody.GetPointVelocity(m_contact);
        }

        m_groundNormal = collision.contacts[0].normal;

        // Both velocities are projected onto the surface before subtracting, so bouncing or
        // pressing into the ground adds no slip.
        velocityA -= Vector2.Dot(m_groundNormal, velocityA) * m_groundNormal;
        velocityB -= Vector2.Dot(m_groundNormal, velocityB) * m_groundNormal;

        m_slip = velocityA - velocityB;
    }

    /// <summary>
    /// Moves every registered slip instance to the same local position; surfaces with no instance
    /// are skipped.
    /// </summary>
    public void SetWheelSlipPositions(Vector3 position)
    {
        if (m_wheelSlipInstanceTarmac)
        {
            m_wheelSlipInstanceTarmac.localPosition = position;
        }

        if (m_wheelSlipInstanceSand)
        {
            m_wheelSlipInstanceSand.localPosition = position;
        }

        if (m_wheelSlipInstanceIce)
        {
            m_wheelSlipInstanceIce.localPosition = position;
        }

        if (m_wheelSlipInstanceMud)
        {
            m_wheelSlipInstanceMud.localPosition = position;
        }

        if (m_wheelSlipInstanceSnow)
        {
            m_wheelSlipInstanceSnow.localPosition = position;
        }
    }

    /// <summary>
    /// Turns every registered slip instance to face a world-space point.
    /// </summary>
    public void SetWheelSlipLookAts(Vector3 lookAt)
    {
        if (m_wheelSlipInstanceTarmac)
        {
            m_wheelSlipInstanceTarmac.LookAt(lookAt);
        }

        if (m_wheelSlipInstanceSand)
        {
            m_wheelSlipInstanceSand.LookAt(lookAt);
        }

        if (m_wheelSlipInstanceIce)
        {
            m_wheelSlipInstanceIce.LookAt(lookAt);
        }

        if (m_wheelSlipInstanceMud)
        {
            m_wheelSlipInstanceMud.LookAt(lookAt);
        }

        if (m_wheelSlipInstanceSnow)
        {
            m_wheelSlipInstanceSnow.LookAt(lookAt);
        }
    }

    /// <summary>
    /// Every call first stops all five surface sets, so at most one set keeps emitting. When emit
    /// is false nothing more happens. Otherwise the set is chosen by m_currentSurfaceType; a
    /// surface with no case in the switch leaves particles null, so nothing emits.
    /// </summary>
    public void SetWheelSlipParticleProperties(float slipMagnitude, float sizeValue, float sizeMultiplier, bool emit, bool emitBurst = false)
    {
        DisableParticlesEmission(m_wheelSlipParticlesTarmac);
        DisableParticlesEmission(m_wheelSlipParticlesSand);
        DisableParticlesEmission(m_wheelSlipParticlesIce);
        DisableParticlesEmission(m_wheelSlipParticlesMud);
        DisableParticlesEmission(m_wheelSlipParticlesSnow);

        if (!emit)
        {
            return;
        }

        ParticleSystem[] particles = null;

        switch (m_currentSurfaceType)
        {
            case LevelSection.SurfaceType.Tarmac:
                particles = m_wheelSlipParticlesTarmac;
                break;
            case LevelSection.SurfaceType.Sand:
                particles = m_wheelSlipParticlesSand;
                break;
            case LevelSection.SurfaceType.Ice:
                particles = m_wheelSlipParticlesIce;
                break;
            case LevelSection.SurfaceType.Mud:
                particles = m_wheelSlipParticlesMud;
                break;
            case LevelSection.SurfaceType.Snow:
                particles = m_wheelSlipParticlesSnow;
                break;
        }

        if (particles != null)
        {
            for (int i = 0; i < particles.Length; ++i)
            {
                // Reactivates objects that DisableParticlesEmission switched off once their
                // particles died out.
                if (!particles[i].gameObject.activeSelf)
                {
                    particles[i].gameObject.SetActive(true);
                }

                var main = particles[i].main;

                // Restores looping, which the disable pass just turned off.
                main.loop = true;

                if (m_currentSurfaceType == LevelSection.SurfaceType.Mud || m_currentSurfaceType == LevelSection.SurfaceType.Snow)
                {
                    // Randomly burst some mud backwards according wheel velocity.
                    float edgeMultiplier = Mathf.Clamp01(m_distanceToEdge * 0.1f);

                    // Systems set to a random range between two constants get a new range from
                    // span/2 to span. For example, a slip of 6 with an edge multiplier of 0.5
                    // gives a span of 3 and speeds from 1.5 to 3.
                    if (main.startSpeed.mode == ParticleSystemCurveMode.TwoConstants)
                    {
                        float span = slipMagnitude * edgeMultiplier;
                        var startSpeed = new ParticleSystem.MinMaxCurve(span * 0.5f, span);
                        main.startSpeed = startSpeed;

                        // Mathf.Lerp clamps t to 0..1, so the size span stays between 1 and 1.5.
                        // For example, a sizeValue of 0.8 times 0.5 gives t = 0.4, a span of 1.2
                        // and sizes from 0.6 to 1.2.
                        float sizeSpan = Mathf.Lerp(1.0f, 1.5f, sizeValue * edgeMultiplier);
                        var startSize = new ParticleSystem.MinMaxCurve(sizeSpan * 0.5f, sizeSpan);
                        main.startSize = startSize;
                    }
                    else
                    {
                        // For example, a slip of 12 is capped at 8, and with a multiplier of 1 the
                        // speed multiplier is 8 * 0.5 = 4.
                        main.startSpeedMultiplier = edgeMultiplier * Mathf.Min(slipMagnitude, k_mudSplatMaxSpeed) * 0.5f;
                        main.startSizeMultiplier = edgeMultiplier * sizeMultiplier * 1.8f;

                        // The burst only applies in this branch and adds 3 particles right away,
                        // on top of the regular emission.
                        if (emitBurst)
                        {
                            particles[i].Emit(3);
                        }
                    }
                }
                else
                {
                    // On other surfaces the speed is half the slip, and the size runs from 1.6 to
                    // 2.8; a sizeValue of 0.5 gives 2.2.
                    main.startSpeedMultiplier = slipMagnitude * 0.5f;
                    main.startSizeMultiplier = Mathf.Lerp(1.6f, 2.8f, sizeValue);
                }

                var emission = particles[i].emission;

                // emit is always true here, because false returned earlier.
                emission.enabled = emit;
            }
        }
    }

    /// <summary>
    /// Stops emission and looping but keeps the object active while particles are still alive, so
    /// they finish their lifetime. The object is deactivated on a later call once IsAlive reports
    /// none left.
    /// </summary>
    private void DisableParticlesEmission(ParticleSystem[] particles)
    {
        if (particles != null)
        {
            for (int i = 0; i < particles.Length; ++i)
            {
                var emission = particles[i].emission;

                emission.enabled = false;

                var main = particles[i].main;

                main.loop = false;

                if (particles[i].gameObject.activeSelf && !particles[i].IsAlive())
                {
                    particles[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Maps a surface name to its slip transform; a name that matches no case is ignored.
    /// </summary>
    public void SetWheelSlipInstance(string surfaceType, Transform instance)
    {
        switch (surfaceType)
        {
            case "Tarmac":
                m_wheelSlipInstanceTarmac = instance;
                break;
            case "Sand":
                m_wheelSlipInstanceSand = instance;
                break;
            case "Ice":
                m_wheelSlipInstanceIce = instance;
                break;
            case "Mud":
                m_wheelSlipInstanceMud = instance;
                break;
            case "Snow":
                m_wheelSlipInstanceSnow = instance;
                break;
        }
    }

    /// <summary>
    /// Stores the array for the named surface; a name that matches no case is not stored.
    /// </summary>
    public void SetWheelSlipParticles(string surfaceType, ParticleSystem[] particles)
    {
        switch (surfaceType)
        {
            case "Tarmac":
                m_wheelSlipParticlesTarmac = particles;
                break;
            case "Sand":
                m_wheelSlipParticlesSand = particles;
                break;
            case "Ice":
                m_wheelSlipParticlesIce = particles;
                break;
            case "Mud":
                m_wheelSlipParticlesMud = particles;
                break;
            case "Snow":
                m_wheelSlipParticlesSnow = particles;
                break;
        }

        // In trailer capture mode the emission rate is doubled and the size multiplied by 1.5.
        // These multiply the values already on the systems, so registering the same array again
        // compounds them.
        if (ZalnoviaSingleton<Game>.Exists && Game.TrailerCaptureMode)
        {
            for (int i = 0; i < particles.Length; ++i)
            {
                var emission = particles[i].emission;

                emission.rateOverTimeMultiplier *= 2.0f;

                var main = particles[i].main;

                main.startSizeMultiplier *= 1.5f;
            }
        }
    }

    /// <summary>
    /// Returns the cached body, or fetches and caches it when it isn't set yet, for example when
    /// read before Awake has run.
    /// </summary>
    public Rigidbody2D Rbody
    {
        get
        {
            if (m_rigidbody)
            {
                return m_rigidbody;
            }
            else
            {
                return m_rigidbody = GetComponent<Rigidbody2D>();
            }
        }
    }

    public bool IsGrounded { get { return m_isGrounded; } set { m_isGrounded = value; } }
    public bool WasGrounded { get { return m_wasGrounded; } set { m_wasGrounded = value; } }

    public bool IsInWater { get { return m_isInWater; } set { m_isInWater = value; } }
    /// <summary>
    /// True only in the step where water contact starts after a step without it.
    /// </summary>
    public bool JustLandedInWater { get { return m_isInWater && !m_wasInWater; } }
    /// <summary>
    /// Compares against the previous step's surface. Because any step off a hill falls back to
    /// Tarmac, briefly leaving mud and coming back counts as a new landing.
    /// </summary>
    public bool JustLandedInMud { get { return m_currentSurfaceType == LevelSection.SurfaceType.Mud && m_previousSurfaceType != LevelSection.SurfaceType.Mud; } }
    public bool JustLandedInSand { get { return m_currentSurfaceType == LevelSection.SurfaceType.Sand && m_previousSurfaceType != LevelSection.SurfaceType.Sand; } }
    public bool JustLandedInSnow { get { return m_currentSurfaceType == LevelSection.SurfaceType.Snow && m_previousSurfaceType != LevelSection.SurfaceType.Snow; } }
    public Vector3 WaterBounds { get { return m_waterBounds; } }

    public bool IsTouchingHill { get { return m_touchingHill; } set { m_touchingHill = value; } }
    public bool IsTouchingRavineDeathTrigger { get { return m_touchingRavineDeathTrigger; } set { m_touchingRavineDeathTrigger = value; } }
    public bool HasTouchedRavineDeathTrigger { get { return m_touchedRavineDeathTrigger; } set { m_touchedRavineDeathTrigger = value; } }
    public Vector2 RavineDeathTriggeredPosition { get { return m_ravineDeathTriggeredPosition; } set { m_ravineDeathTriggeredPosition = value; } }
    public bool IsTouchingExplosionDeathTrigger { get { return m_touchingExplosionDeathTrigger; } set { m_touchingExplosionDeathTrigger = value; } }
    public bool IsWheel { get { return m_isWheel; } set { m_isWheel = value; } }

    /// <summary>
    /// Takes z from the transform so the 2D contact point lines up with the object in 3D space.
    /// </summary>
    public Vector3 Contact { get { return new Vector3(m_contact.x, m_contact.y, transform.position.z); } }
    public Vector3 Slip { get { return new Vector3(m_slip.x, m_slip.y, 0.0f); } }
    public Vector3 GroundNormal { get { return new Vector3(m_groundNormal.x, m_groundNormal.y, 0.0f); } }
    public Vector2 RelativeVelocity { get { return m_relativeVelocity; } }
    public Vector3 TangentWheelVelocity { get { return new Vector3(m_tangentWheelVelocity.x, m_tangentWheelVelocity.y, 0.0f); } }
    public float WheelVelocityNormalDot { get { return m_wheelVelocityNormalDot; } set { m_wheelVelocityNormalDot = value; } }

    public Transform WheelSlipInstanceTarmac { get { return m_wheelSlipInstanceTarmac; } set { m_wheelSlipInstanceTarmac = value; } }
    public Transform WheelSlipInstanceSand { get { return m_wheelSlipInstanceSand; } set { m_wheelSlipInstanceSand = value; } }
    public Transform WheelSlipInstanceIce { get { return m_wheelSlipInstanceIce; } set { m_wheelSlipInstanceIce = value; } }
    public Transform WheelSlipInstanceMud { get { return m_wheelSlipInstanceMud; } set { m_wheelSlipInstanceMud = value; } }
    public Transform WheelSlipInstanceSnow { get { return m_wheelSlipInstanceSnow; } set { m_wheelSlipInstanceSnow = value; } }

    public ParticleSystem[] WheelSlipParticlesTarmac { get { return m_wheelSlipParticlesTarmac; } set { m_wheelSlipParticlesTarmac = value; } }
    public ParticleSystem[] WheelSlipParticlesSand { get { return m_wheelSlipParticlesSand; } set { m_wheelSlipParticlesSand = value; } }
    public ParticleSystem[] WheelSlipParticlesIce { get { return m_wheelSlipParticlesIce; } set { m_wheelSlipParticlesIce = value; } }
    public ParticleSystem[] WheelSlipParticlesMud { get { return m_wheelSlipParticlesMud; } set { m_wheelSlipParticlesMud = value; } }
    public ParticleSystem[] WheelSlipParticlesSnow { get { return m_wheelSlipParticlesSnow; } set { m_wheelSlipParticlesSnow = value; } }

    public LevelSection.SurfaceType CurrentSurfaceType { get { return m_currentSurfaceType; } set { m_currentSurfaceType = value; } }

    /// <summary>
    /// Draws the slip scaled by 0.1 and the ground normal from the last contact point; for
    /// non-wheels nothing is drawn.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (!m_isWheel)
        {
            return;
        }

        Gizmos.color = Color.red;
        Vector3 basePoint = new Vector3(m_contact.x, m_contact.y, transform.position.z);
        Gizmos.DrawLine(basePoint, basePoint + new Vector3(m_slip.x * 0.1f, m_slip.y * 0.1f, 0.0f));
        Gizmos.DrawLine(basePoint, basePoint + new Vector3(m_groundNormal.x, m_groundNormal.y, 0.0f));
    }
}
