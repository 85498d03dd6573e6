// Stand-in for the singleton base of the maker's SDK services (ZalnoviaSingleton<T> in the callers' eyes): one live service object, found or made on first use.
using UnityEngine;

/// <summary>
/// A service object of the maker's SDK. One lives in the scene; <see cref="Get"/> finds it, or makes it
/// when there is none, so that it and ZalnoviaSingleton&lt;T&gt; of the game point at the same object.
/// </summary>
public abstract class ZalnoviaService<T> : MonoBehaviour where T : ZalnoviaService<T>
{
	private static T s_instance;

	public static T Get
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<T>();
			}
			if (s_instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<T>();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// The live service object, or null when there is none; unlike <see cref="Get"/> it makes none.
	/// </summary>
	protected static T Live
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = FindObjectOfType<T>();
			}
			return s_instance;
		}
	}
}
