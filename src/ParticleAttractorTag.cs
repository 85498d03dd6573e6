/*
 * Adds this component to a shared list on Game while it is enabled and removes it when disabled,
 * and reports a world point that particles can be drawn toward. For an overlay canvas element, its
 * pixel position is mapped through the main camera to a world point at a fixed depth.
 */
using UnityEngine;

public class ParticleAttractorTag : MonoBehaviour
{
	public string m_tagName;
	public bool m_overlayCanvasElement;
	public float m_overlayCanvasOffsetZ = 10f;
	
	Transform m_transform;
	RectTransform m_rectTransform;
	Camera m_mainCamera;
	CanvasRenderer m_canvasRenderer;
	
	void OnEnable()
	{
		m_transform = this.transform;
		
		AddToAttractorTagList();
	}
	
	void OnDisable()
	{
		RemoveFromAttractorTagList();
	}
	
	void AddToAttractorTagList()
	{
		// The Contains check keeps duplicate entries out of the list.
		if ( Game.Exists && !Game.ParticleAttractorTags.Contains( this ) )
			Game.ParticleAttractorTags.Add( this );
	}
	
	void RemoveFromAttractorTagList()
	{
		if ( Game.Exists && Game.ParticleAttractorTags.Contains( this ) )
			Game.ParticleAttractorTags.Remove( this );
	}
	
	public Vector3 GetTargetPosition()
	{
		if ( m_overlayCanvasElement && GetMainCamera() ) {
			// With a null camera the overlay position is used directly as screen pixels.
			var screenPos = RectTransformUtility.WorldToScreenPoint( null, m_transform.position );
			return m_mainCamera.ScreenToWorldPoint( new Vector3( screenPos.x, screenPos.y, m_overlayCanvasOffsetZ ) );
		}
		
		return m_transform.position;
	}
	
	bool GetMainCamera()
	{
		// Camera.main is looked up again only while the cached camera is null or destroyed.
		if ( !m_mainCamera )
			m_mainCamera = Camera.main;
		
		return m_mainCamera ? true : false;
	}
}
