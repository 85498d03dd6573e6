using UnityEngine;
using System;

/// <summary>
/// Debug panel section for picking an A/B group; the choice only takes effect after it is saved and
/// the app restarts.
/// </summary>
public class DebugABTests : MonoBehaviour
{
    //m_abGroup is the currently selected A/B property.
    //We cache it here instead of saving it in ZalnoviaScreenManager.cs until the player presses "Save & Quit"
    ScreenResource.ABGroup m_abGroup;
    string[] m_enumNames;
    bool m_firstRender = true;

    // Use this for initialization
    private void Start()
    {
        // Button index i is cast back to the enum, so this assumes the enum values run 0..n-1 in
        // declaration order.
        m_enumNames = Enum.GetNames(typeof(ScreenResource.ABGroup));

        //Registering this render function into panel system so it shows up as a button click option
        DebugPanel.RegisterSection("A/B Testing", 90, RenderDebugPanel);
    }

    private void OnDestroy()
    {
        // Check before unregistering, since the panel may already be destroyed during shutdown.
        if (ZalnoviaSingleton<DebugPanel>.Exists)      // Sometimes Unity gets upset
        {
            DebugPanel.UnregisterSection("A/B Testing");
        }
    }

    public void RenderDebugPanel()
    {
        // Copy the live group on first draw rather than in Start, so the manager is read only when
        // the panel is first shown.
        if (m_firstRender)
        {
            m_firstRender = false;
            m_abGroup = ZalnoviaScreenManager.ABTestingGroup;
        }

        //Main Rendering layout
        GUILayout.BeginVertical();

        GUILayout.Label("Zalnovia UI A/B Testing");
        GUILayout.Space(2);

        GUILayout.BeginHorizontal();
        GUILayout.Space(20);
        GUILayout.BeginVertical();
        // An arrow shows the pending group only while it differs from the active one.
        GUILayout.Label("Current A/B Group: " + ZalnoviaScreenManager.ABTestingGroup + (m_abGroup == ZalnoviaScreenManager.ABTestingGroup ? "" : "<b> → " + m_abGroup + "</b>"));
        GUILayoutOption[] buttonOptions = new GUILayoutOption[] { GUILayout.Width(75) };
        for (int i = 0; i < m_enumNames.Length; i++)
        {
            // Disable the button of the group already picked so it cannot be pressed again.
            if (i == (int)m_abGroup)
            {
                GUI.enabled = false;
            }
            else
            {
                GUI.enabled = true;
            }

            if (GUILayout.Button(m_enumNames[i], buttonOptions))
            {
                m_abGroup = (ScreenResource.ABGroup)i;
            }
        }

        // Save & Quit and Cancel are disabled when nothing has changed, and enabled otherwise even
        // when the last group button was drawn disabled; GUI.enabled is reset below.
        GUI.enabled = m_abGroup != ZalnoviaScreenManager.ABTestingGroup;

        GUILayout.Space(10);
        buttonOptions = new GUILayoutOption[] { GUILayout.Width(125) };
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Save & Quit", buttonOptions))
        {
            // The group is stored under "UIABTestGroup" and Save flushes it to disk before
            // quitting.
            PlayerPrefs.SetInt("UIABTestGroup", (int)m_abGroup);
            PlayerPrefs.Save();

            // don't actually quit application in editor
            if (!Application.isEditor)
                Application.Quit();
        }

        if (GUILayout.Button("Cancel", buttonOptions))
        {
            // Cancel drops the pending choice by copying the active group back.
            m_abGroup = ZalnoviaScreenManager.ABTestingGroup;
        }

        GUILayout.EndHorizontal();
        // Restore GUI.enabled so later panel sections are not drawn disabled.
        GUI.enabled = true;
        GUILayout.Space(25);
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();
    }
}
