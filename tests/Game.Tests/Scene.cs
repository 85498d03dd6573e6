using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on an empty scene: the objects that an earlier test left are destroyed and the prefs cleared.</summary>
public abstract class SceneTest : IDisposable
{
	protected readonly List<string> m_log = new List<string>();

	protected SceneTest()
	{
		Clear();
		Application.logMessageReceived += OnLog;
	}

	public virtual void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		Clear();
	}

	void OnLog(string condition, string stackTrace, LogType type)
	{
		m_log.Add(type + ": " + condition);
	}

	static void Clear()
	{
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
		{
			UnityEngine.Object.DestroyImmediate(go);
		}
		PlayerPrefs.DeleteAll();
		Time.timeScale = 1f;
		GUI.s_press = null;
		// The debug panel's sections are static, as a process's are: the sections of the objects destroyed go with them.
		DebugPanelTests.Sections().Clear();
	}

	protected static void Frames(int count = 1, float deltaTime = 1f / 60f)
	{
		for (int i = 0; i < count; ++i)
		{
			Engine.Step(deltaTime);
		}
	}

	protected static bool FramesUntil(Func<bool> condition, int maxFrames = 600)
	{
		for (int i = 0; i < maxFrames && !condition(); ++i)
		{
			Engine.Step(1f / 60f);
		}
		return condition();
	}

	protected static T Make<T>(string name = null) where T : Component
	{
		return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
	}
}
