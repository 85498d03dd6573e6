// Stand-in for UnityEngine.SceneManagement (Unity engine): engine scenes are not written; loading a scene unloads the objects not kept and adds none.
using System;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				// Unloads at once and adds no objects; Unity finishes a LoadScene in the next
				// frame and builds the scene's objects.
				Engine.UnloadScene();
			}
			sceneLoaded?.Invoke(new Scene(), mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return new SceneLoad(sceneName, mode);
		}

		sealed class SceneLoad : AsyncOperation
		{
			readonly string m_sceneName;
			readonly LoadSceneMode m_mode;

			internal SceneLoad(string sceneName, LoadSceneMode mode)
			{
				m_sceneName = sceneName;
				m_mode = mode;
			}

			protected override void Complete()
			{
				LoadScene(m_sceneName, m_mode);
			}
		}
	}
}
