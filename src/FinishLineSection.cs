/*
 * Breaks a finish sign into debris when it is hit hard enough or pushed far enough from its rest
 * pose, and rebuilds it on each enable. Awake records the master's and each debris piece's local
 * pose, adds a CollisionDetector to the master, and preloads the break and success particle
 * effects from Resources. OnEnable calls ResetFinishLine to restore everything. FixedUpdate
 * watches the detector and the master's drift, calling BreakSign once per reset, and
 * PlaySuccessEffect plays the success particles at most once per reset.
 */
using UnityEngine;
using System.Collections.Generic;

public class FinishLineSection : MonoBehaviour {
	public Transform m_master;
	public Transform m_debrisGroup;
	public string m_breakEffect = string.Empty;
	public float m_breakForce = 1.0f;
	public float m_breakDistance = 0.1f;

    [System.Serializable]
    public class SuccessEffectLocator {
        public Transform m_transform;
        public string m_effectName;

        private ParticleSystem m_particleInstance;
        public ParticleSystem ParticleInstance { get { return m_particleInstance; } set { m_particleInstance = value; } }
    }

    public List<SuccessEffectLocator> m_successEffectLocators = new List<SuccessEffectLocator>();

	private Rigidbody2D m_rigidbody;
	private CollisionDetector m_collisionDetector;

	private Rigidbody2D[] m_debrisRigidbodies;

	private Transform[] m_debrisTransforms;
	private Vector3[] m_debrisPositions;
	private Quaternion[] m_debrisRotations;

	private Vector3 m_masterStartPosition;
	private Quaternion m_masterStartRotation;

	private ParticleSystem m_breakEffectInstance;

	private bool m_broken;
    private bool m_successEffectPlayed;

    private void Awake() {
		// Without a master nothing can break or reset, so the component disables itself, which
		// also stops FixedUpdate.
		if ( !m_master ) {
			this.enabled = false;
			return;
		}

		m_masterStartPosition = m_master.localPosition;
		m_masterStartRotation = m_master.localRotation;

		m_rigidbody = m_master.GetComponent<Rigidbody2D>();
		m_collisionDetector = m_master.gameObject.AddComponent<CollisionDetector>();
		m_collisionDetector.UpdateImpactPosition = true;

		if ( m_debrisGroup ) {
			// The debris arrays run in parallel, indexed by child order, and each piece stays
			// hidden until a break.
			m_debrisRigidbodies = new Rigidbody2D[m_debrisGroup.childCount];

			m_debrisTransforms = new Transform[m_debrisGroup.childCount];
			m_debrisPositions = new Vector3[m_debrisGroup.childCount];
			m_debrisRotations = new Quaternion[m_debrisGroup.childCount];

			for ( int i = 0; i < m_debrisGroup.childCount; ++i ) {
				m_debrisTransforms[i] = m_debrisGroup.GetChild( i );
				m_debrisRigidbodies[i] = m_debrisTransforms[i].GetComponent<Rigidbody2D>();

				m_debrisPositions[i] = m_debrisTransforms[i].localPosition;
				m_debrisRotations[i] = m_debrisTransforms[i].localRotation;

				m_debrisTransforms[i].gameObject.SetActive( false );
			}
		}

		// If no GameObject prefab loads from m_breakEffect, m_breakEffectInstance stays null and
		// BreakSign and ResetFinishLine skip it.
		GameObject effectPrefab = Resources.Load( m_breakEffect, typeof( GameObject ) ) as GameObject;
		if ( effectPrefab ) {
			GameObject effectInstance = Instantiate( effectPrefab, m_master.position, Quaternion.identity, this.transform );
			effectInstance.tag = "LevelAsset";
			effectInstance.hideFlags = HideFlags.HideInHierarchy;

			m_breakEffectInstance = effectInstance.GetComponent<ParticleSystem>();
			// Stopped and cleared at once so the effect stays idle until a break.
			m_breakEffectInstance.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );
		}

        if ( m_successEffectLocators.Count > 0 ) {
            for ( int i = 0; i < m_successEffectLocators.Count; ++i ) {
                GameObject prefab = Resources.Load( m_successEffectLocators[i].m_effectName, typeof( GameObject ) ) as GameObject;
                if ( prefab ) {
                    Transform parent = m_successEffectLocators[i].m_transform;
                    // Each success effect sits under its locator and stays hidden until
                    // PlaySuccessEffect shows it.
                    GameObject instance = Instantiate( prefab, parent.position, parent.rotation, parent );
                    instance.tag = "LevelAsset";

                    m_successEffectLocators[i].ParticleInstance = instance.GetComponent<ParticleSystem>();
                    instance.SetActive( false );
                }
            }
        }
    }

    private void OnEnable() {
		ResetFinishLine();
	}

	private void FixedUpdate() {
		if ( !m_broken ) {
			// Compares squares to avoid a square root: with m_breakForce 2, any ImpactForceSquared
			// above 4 breaks the sign.
			if ( m_collisionDetector.ImpactForceSquared > ( m_breakForce * m_breakForce ) ) {
                BreakSign( m_collisionDetector.ImpactRelativeVelocity.normalized, m_collisionDetector.ImpactRelativeVelocity.sqrMagnitude, m_collisionDetector.ImpactPosition );
			} else {
				Vector3 diff = m_master.localPosition - m_masterStartPosition;
				if ( diff.sqrMagnitude > ( m_breakDistance * m_breakDistance ) ) {
					// A drift break uses the displacement as its direction and a squared force of
					// 1, so debris starts near speed 1 and the impact point sits one unit left of
					// the master.
					BreakSign( ( m_master.localPosition - m_masterStartPosition ).normalized, 1.0f, m_master.position + Vector3.left );
				}
			}
		}
	}

	private void BreakSign( Vector2 impactNormal, float impactForceSquared, Vector3 impactPosition) {
		m_master.gameObject.SetActive( false );

		if ( m_breakEffectInstance ) {
			m_breakEffectInstance.Play( true );
		}

		if ( m_debrisRigidbodies != null ) {
			// Turns the squared value back into a speed, so 16 gives 4.
			float impactForce = impactForceSquared > 0.0f ? Mathf.Sqrt( impactForceSquared ) : 0.0f;

			for ( int i = 0; i < m_debrisRigidbodies.Length; ++i ) {
				// Pieces with no rigidbody, no transform or a static body are skipped and stay
				// hidden.
				if ( m_debrisRigidbodies[i] == null || m_debrisTransforms[i] == null || m_debrisRigidbodies[i].bodyType == RigidbodyType2D.Static ) {
					continue;
				}

				m_debrisTransforms[i].gameObject.SetActive( true );

				// Only the depth gap counts. The ratio falls from 1 at zero distance to 0 at 5
				// units, so a distance of 2.5 gives 0.5.
				float distance = Mathf.Abs( impactPosition.z - m_debrisTransforms[i].position.z );
				float ratio = Mathf.Clamp01( 1.0f - distance * 0.2f ); // 0.2 is an arbitrary impact distance threshold

				// Averages the hit direction with straight up so pieces fly upward. A normal of
				// (1,0) gives (0.5,0.5), which normalises to about (0.71,0.71).
				Vector2 direction = ( ( impactNormal + Vector2.up ) * 0.5f ).normalized;
				// Near pieces get the full speed and far ones half, then a random 90 to 120
				// percent. With impactForce 4 and ratio 0.5 this gives 3, then a value from 2.7 to
				// 3.6.
				float force = Mathf.Lerp( impactForce * 0.5f, impactForce, ratio );
				force = Mathf.Lerp( force * 0.9f, force * 1.2f, Random.value );

				Vector2 impulse = direction * force;

				// Velocity is set directly, so a piece's mass does not change its launch speed.
				m_debrisRigidbodies[i].velocity = impulse;
				m_debrisRigidbodies[i].angularVelocity = Random.Range( -180.0f, 180.0f );
			}
		}

		// Stops FixedUpdate from breaking the sign again until ResetFinishLine clears the flag.
		m_broken = true;
	}

	private void ResetFinishLine() {
		// Clears motion so the restored master does not keep its momentum.
		if ( m_rigidbody ) {
			m_rigidbody.velocity = Vector2.zero;
			m_rigidbody.angularVelocity = 0.0f;
		}

		m_master.localPosition = m_masterStartPosition;
		m_master.localRotation = m_masterStartRotation;
		m_master.gameObject.SetActive( true );

		if ( m_debrisRigidbodies != null ) {
			for ( int i = 0; i < m_debrisRigidbodies.Length; ++i ) {
				// Pieces with a rigidbody are hidden and put back in their recorded pose.
				if ( m_debrisRigidbodies[i] != null ) {
					m_debrisRigidbodies[i].gameObject.SetActive( false );

					m_debrisTransforms[i].localPosition = m_debrisPositions[i];
					m_debrisTransforms[i].localRotation = m_debrisRotations[i];
				}
			}
		}

		if ( m_breakEffectInstance ) {
			m_breakEffectInstance.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );
		}

		m_broken = false;

        if ( m_successEffectLocators.Count > 0 ) {
            for ( int i = 0; i < m_successEffectLocators.Count; ++i ) {
                if ( m_successEffectLocators[i].ParticleInstance == null ) {
                    continue;
                }
                m_successEffectLocators[i].ParticleInstance.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );
                m_successEffectLocators[i].ParticleInstance.gameObject.SetActive( false );
            }
        }

        // Lets PlaySuccessEffect fire again after this reset.
        m_successEffectPlayed = false;
    }

    public void PlaySuccessEffect() {
        // Repeated calls do nothing until the next reset.
        if ( m_successEffectPlayed ) {
            return;
        }

        if ( m_successEffectLocators.Count > 0 ) {
            for ( int i = 0; i < m_successEffectLocators.Count; ++i ) {
                if ( m_successEffectLocators[i].ParticleInstance == null ) {
                    continue;
                }
                m_successEffectLocators[i].ParticleInstance.gameObject.SetActive( true );
                m_successEffectLocators[i].ParticleInstance.Play( true );
            }
        }

        m_successEffectPlayed = true;
    }
}
