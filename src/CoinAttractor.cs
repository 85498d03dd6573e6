using UnityEngine;

/// <summary>
/// Steers reward coin particles from the spawner towards a fixed point on screen, then kills them
/// once they pass it.
/// </summary>
public class CoinAttractor : MonoBehaviour 
{

	//-------------FIELDS--------------------

	[SerializeField]
	private ParticleSystem m_coinSpawner;
	
	/// <summary>
	/// The amount to move towards the center of the camera, as a part of the width
	/// </summary>
	public float m_xOffsetMultiplier;

	/// <summary>
	/// The amount to move towards the center of the camera, as a part of the height
	/// </summary>
	public float m_yOffsetMultiplier;
	
	private Camera mainCamera;
	
	/// <summary>
	/// Only the first 10 live particles are read and moved each frame; any beyond that are left to
	/// the particle system.
	/// </summary>
	private ParticleSystem.Particle[] m_particles = new ParticleSystem.Particle[10];
	
	//Used to calculate the change in position for each camera frame, as we need to move the particles by the change
	private Vector3 m_cameraLastFrame = Vector3.zero;
	
	/// <summary>
	/// Distance per second a particle moves towards the target, in the spawner's local units.
	/// </summary>
	private float m_speed = 10f;
	
	
	//--------------METHODS------------------
	
	private void Start()
	{
		mainCamera = Camera.main;
		
		if (m_coinSpawner == null)
		{
			// Falls back to a particle system on the same object when none is assigned in the
			// inspector.
			m_coinSpawner = (ParticleSystem)GetComponent(typeof(ParticleSystem));
		}
		
		// Seeds the previous camera position so the first frame adds no offset.
		m_cameraLastFrame = mainCamera.transform.position;
	}
	
	private void Update()
	{
		//If the coin spawner has stopped do nothing
		if(!m_coinSpawner.isPlaying)
		{
			return;
		}
		
		//The positions of the particles are in world space.
		int numberParticles = m_coinSpawner.GetParticles(m_particles);

		//Convert from world position to local position of the particle spawner
		Vector3 cameraPosition = mainCamera.ScreenToWorldPoint
		(
			new Vector3
			(
				mainCamera.pixelWidth * m_xOffsetMultiplier, 
				mainCamera.pixelHeight * m_yOffsetMultiplier, 
				10.0f
			)
		);
			
		Vector3 localMoveTo = m_coinSpawner.transform.InverseTransformPoint(cameraPosition);
		
		for(int i = 0; i < numberParticles; i++)
		{
			//We want the particles to stay in the same spot on the screen regardless of the movement of the camera,
			//Hence we move the particle by the change in camera position from last frame.
			m_particles[i].position += mainCamera.transform.position - m_cameraLastFrame;
			
			//Move towards the center of the screen (not really the center, but roughly the center for the ui elements we want to hit)
			Vector3 moveTo = Vector3.MoveTowards(m_particles[i].position, localMoveTo, Time.deltaTime * m_speed);
			
			m_particles[i].position = moveTo;
		}
		
		
		//Record this value so we can track the change in position next frame
		m_cameraLastFrame = mainCamera.transform.position;
		
		//Once we get close to the position get rid of the coin.
		//We've already done the animation by this point and can start the fade out
		for(int i = 0; i < numberParticles; i++)
		{
			//Get world position so we can convert to screen space
			Vector3 particlesPos = m_coinSpawner.transform.TransformPoint(m_particles[i].position);
			
			Vector3 cameraPos = mainCamera.WorldToScreenPoint(particlesPos);
			
			// A particle dies once it reaches or passes the target on either axis. That assumes
			// the target sits to the upper right of where coins spawn.
			if(cameraPos.x >= (mainCamera.pixelWidth * m_xOffsetMultiplier) || cameraPos.y >= (mainCamera.pixelHeight * m_yOffsetMultiplier))
			{
				m_particles[i].remainingLifetime = 0f;
			}
		}
		
		//Apply changes to the particle system
		m_coinSpawner.SetParticles(m_particles, numberParticles);
	}
	
}
