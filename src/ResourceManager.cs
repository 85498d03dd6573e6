using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads resources by path, trying the fallback path and then the default path when the path has none. A miss is
/// logged unless quiet is set.
/// </summary>
public static class ResourceManager
{
	public static T LoadResource<T>(string path, bool quiet = false, string fallbackPath = null, string defaultPath = null) where T : UnityEngine.Object
	{
		T resource = Resources.Load<T>(path);
		if (resource == null && fallbackPath != null)
		{
			resource = Resources.Load<T>(fallbackPath);
		}
		if (resource == null && defaultPath != null)
		{
			resource = Resources.Load<T>(defaultPath);
		}
		if (resource == null && !quiet)
		{
			ZalnoviaCore.LogError("ResourceManager: no " + typeof(T).Name + " at '" + path + "'");
		}
		return resource;
	}

	/// <summary>
	/// Loads the resource over the frames it takes and hands it (null on a miss) to the callback.
	/// </summary>
	public static IEnumerator LoadResourceAsync<T>(string path, bool quiet, Action<T> callback) where T : UnityEngine.Object
	{
		ResourceRequest request = Resources.LoadAsync<T>(path);
		yield return request;
		T resource = request.asset as T;
		if (resource == null && !quiet)
		{
			ZalnoviaCore.LogError("ResourceManager: no " + typeof(T).Name + " at '" + path + "'");
		}
		callback(resource);
	}
}
