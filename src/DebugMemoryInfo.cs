using System.Diagnostics;
using System.Runtime;
using UnityEngine;

public class DebugMemoryInfo : MonoBehaviour
{
    /// <summary>
    /// Restarted whenever the gen-0 collection count changes, so it times the interval between
    /// collections.
    /// </summary>
    Stopwatch m_gcCountStopwatch = new Stopwatch();   // start me on app load and measure how long since the last GarbageCollect

    float m_gcMilliseconds = 0;
    int m_millisecondsSinceLastGC = 0;
    long m_gcCount = 0;

    void Start()
    {
        DebugPanel.RegisterSection("Memory Info", 90, RenderDebugPanel);

        m_gcCountStopwatch.Start();
    }

    private void OnDestroy()
    {
        if (ZalnoviaSingleton<DebugPanel>.Exists)      // Sometimes Unity gets upset
        {
            DebugPanel.UnregisterSection("Memory Info");
        }
    }

    public void RenderDebugPanel()
    {
        // main layout
        GUILayout.BeginVertical();

        // pull total mono physical used memory and display it.  ignore virtual.
        string sMemInfo;
        // Casting to int wraps above 2 GB; GetTotalMemory(false) returns without forcing a
        // collection.
        int nBytes = (int)System.GC.GetTotalMemory(false);
        if (nBytes < 1024)  // 1 KB
            sMemInfo = string.Format("Used Memory: {0:D4}B", nBytes);
        else
        {
            // Example: 5,242,880 bytes becomes 5120 KB, shown as 5.00MB.
            nBytes /= 1024;
            if (nBytes < 1024)  // 1 MB
                sMemInfo = string.Format("Used Memory: {0:D4}KB", nBytes);
            else
            {
                sMemInfo = string.Format("Used Memory: {0:F2}MB", nBytes / 1024f);
            }
        }

        GUILayout.Label(sMemInfo);

        // keep track of the garbage collect amount so we can get a measurement
        if (System.GC.CollectionCount(0) != m_gcCount)
        {
            m_gcCount = System.GC.CollectionCount(0);
            // Holds the length of the last full interval, not the time since the latest
            // collection.
            m_millisecondsSinceLastGC = (int)m_gcCountStopwatch.ElapsedMilliseconds;
            m_gcCountStopwatch.Stop();
            m_gcCountStopwatch.Reset();
            m_gcCountStopwatch.Start();
        }

        // Stays 0 until the first collection is seen during a draw.
        GUILayout.Label(string.Format("Seconds since last Garbage Collection: {0:F2}", m_millisecondsSinceLastGC / 1000f));


        // Measure base level 
        GUILayout.BeginHorizontal();

        // call function to measure base level garbage collection cost
        if (GUILayout.Button("Measure"))
        {
            MeasureBaseLevelGC();
        }

        // display the compute results
        GUILayout.Label(string.Format("Base level garbage collect: {0:0.00}ms", m_gcMilliseconds));

        GUILayout.EndHorizontal();

        // log out boot time
        GUILayout.Label("Boot Time: " + m_bootTime);

        GUILayout.EndVertical();
    }

    // Collect once up front, then time repeated collections to estimate the base level cost
    public void MeasureBaseLevelGC()
    {
        Stopwatch gcStopwatch = new Stopwatch();

        // Collect all garbage
        System.GC.Collect();
        // The stopwatch starts after the first Collect, so clearing existing garbage is left out
        // of the timing.
        gcStopwatch.Start();

        // Collect 100 times, 
        for (int nCnt = 0; nCnt < 100; nCnt++)
        {
            System.GC.Collect();
        }

        // record time elapsed so we have a rough guess at the overhead of the garbage collector
        gcStopwatch.Stop();

        // Average of the 100 timed collections; whole milliseconds give 0.01 ms resolution, e.g.
        // 57 ms becomes 0.57.
        m_gcMilliseconds = gcStopwatch.ElapsedMilliseconds / 100.0f;

    }

    /// <summary>
    /// Static value shown as boot time: the seconds since launch, which Game writes when the boot
    /// ends.
    /// </summary>
    public static float m_bootTime;
}
