using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DebugPanelTests : SceneTest
{
	/// <summary>The registered sections, in the order the panel draws them.</summary>
	internal static IList Sections()
	{
		return (IList)typeof(DebugPanel).GetField("s_sections", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
	}

	/// <summary>The titles of the registered sections, in the order the panel draws them.</summary>
	internal static string[] Titles()
	{
		return Sections().Cast<object>().Select(s => (string)s.GetType().GetField("m_title").GetValue(s)).ToArray();
	}

	[Fact]
	public void PanelDrawsItsSectionsInOrderFromOnGUI()
	{
		List<string> drawn = new List<string>();
		bool initialized = false;
		DebugPanel.RegisterSection("Late", 95, () => drawn.Add("Late"));
		DebugPanel.RegisterSection("Early", 80, () => drawn.Add("Early"));
		DebugMemoryInfo memory = Make<DebugMemoryInfo>();
		Frames(1);
		DebugPanel.RegisterSection("Beside", 90, () => drawn.Add("Beside"));
		Assert.Empty(drawn);

		Make<DebugPanel>();
		GC.Collect();
		Frames(1);
		EventRouter.Global.Subscribe(BootCodes.BOOT_DebugPanelInitialized, () => initialized = true).Dispose();
		DebugPanel.UnregisterSection("Early");
		DebugPanel.UnregisterSection("Late");
		DebugPanel.UnregisterSection("Beside");

		Assert.True(initialized);
		Assert.Equal(new[] { "Early", "Beside", "Late" }, drawn);
		// The memory section was drawn between them: it took the collection count.
		Assert.Equal((long)GC.CollectionCount(0), typeof(DebugMemoryInfo).GetField("m_gcCount", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(memory));
		Assert.Contains("Memory Info", Titles());
	}
}
