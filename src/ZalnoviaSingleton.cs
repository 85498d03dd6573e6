using UnityEngine;

/// <summary>
/// One instance of T for the whole application. Get finds the instance in the scene, or creates it on first use
/// unless LazyCreate is false. An instance made by Create survives scene loads.
/// </summary>
public class ZalnoviaSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T s_instance;

	/// <summary>
	/// When false, Get answers null instead of creating the instance.
	/// </summary>
	public static bool LazyCreate { get; set; } = true;

	public static T Get
	{
		get
		{
			T instance = Find();
			if (instance == null && LazyCreate)
			{
				instance = Create();
			}
			return instance;
		}
	}

	/// <summary>
	/// True while an instance lives; false once it is destroyed.
	/// </summary>
	public static bool Exists
	{
		get { return Find() != null; }
	}

	/// <summary>
	/// Creates the instance on its own object, kept across scene loads; an instance that already lives is kept.
	/// </summary>
	public static T Create()
	{
		T instance = Find();
		if (instance == null)
		{
			GameObject go = new GameObject(typeof(T).Name);
			DontDestroyOnLoad(go);
			instance = go.AddComponent<T>();
			s_instance = instance;
		}
		return instance;
	}

	static T Find()
	{
		if (s_instance == null)
		{
			s_instance = FindObjectOfType<T>();
		}
		return s_instance;
	}
}
