using UnityEngine;

/// <summary>
/// An empty marker; only its presence and transform give the place where a hub goes.
/// </summary>
public class HubSpawnPoint : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
