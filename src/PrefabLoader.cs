using UnityEngine;

/// <summary>
/// Loads a prefab under a holder child when the object starts, so its art is only loaded with the
/// object that shows it. Its owner shows and hides the holder once it is loaded.
/// </summary>
public class PrefabLoader : MonoBehaviour
{
	[SerializeField] private string m_prefabName = string.Empty;

	private GameObject m_prefabHolder;
	private bool m_loaded;

	public bool Loaded
	{
		get { return m_loaded; }
	}

	/// <summary>
	/// The loaded copy of the prefab; null until Loaded.
	/// </summary>
	public GameObject PrefabHolder
	{
		get { return m_prefabHolder; }
	}

	private void Start()
	{
		Load();
	}

	public void Load()
	{
		if (m_loaded)
		{
			return;
		}
		GameObject prefab = ResourceManager.LoadResource<GameObject>(m_prefabName);
		if (prefab == null)
		{
			return;
		}
		m_prefabHolder = Instantiate(prefab, transform, false);
		m_loaded = true;
	}
}
