/*
 * Tracks the player's level and experience, saving both through ZalnoviaPlayerPrefs and announcing
 * changes on the global EventRouter. The XP setter turns surplus XP into level-ups, and the Level
 * setter ignores values below m_defaultLevel. Once the boot event fires, a debug panel section
 * lets testers reset, step the level, and add or remove XP through those same setters.
 * LoadFromPrefs fills the fields directly and raises no events.
 */
using UnityEngine;
using UniRx;
using System;

public class PlayerLevel : PlayerComponent
{
    private const string kPlayerLevelKeyFormat = "PlayerLevel";
    private const string kPlayerXPKeyFormat = "PlayerXP";
    [SerializeField]
    int m_defaultLevel = 5;
    [SerializeField]
    int m_defaultWinMatchXP = 200;
    [SerializeField]
    int m_defaultLoseMatchXP = 100;
    [SerializeField]
    int m_defaultDrawMatchXP = 150;
    [SerializeField]
    int m_defaultNextLevelXP = 1000;
    [SerializeField]
    int m_defaultXP;
    int m_level;
    int m_XP;

    void Awake()
    {
        // The section is registered only after the debug panel signals it is ready. AddTo(this)
        // ends the subscription along with this component.
        EventRouter.Global.Subscribe(OnDebugPanelInitialized, BootCodes.BOOT_DebugPanelInitialized).AddTo(this);
    }

    void OnDestroy()
    {
        // Unregistering is skipped when no debug panel exists, such as during shutdown.
        if (DebugPanel.Exists)
        {
            DebugPanel.UnregisterSection(kPlayerLevelKeyFormat);
        }
    }

    void OnDebugPanelInitialized()
    {
        DebugPanel.RegisterSection(kPlayerLevelKeyFormat, 90, RenderDebugPanel);
    }

    void RenderDebugPanel()
    {
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Reset"))
        {
            ClearFromPrefs();
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("-1", GUILayout.Width(100)))
        {
            var prevLevel = Level;
            // Lowering the level stops at the default level, the same floor the Level setter
            // enforces. XP is then zeroed, so the new level starts empty.
            if (prevLevel > m_defaultLevel)
            {
                Level = prevLevel - 1;
                XP = 0;
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.Label(string.Format("Level : {0}  (Next Level: {1}XP)", Level, m_defaultNextLevelXP));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("+1", GUILayout.Width(100)))
        {
            Level += 1;
            XP = 0;
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        // The XP step is the smaller of the win and lose awards. With the defaults of 200 and 100,
        // the buttons read -100 and +100.
        int val = Mathf.Min(m_defaultWinMatchXP, m_defaultLoseMatchXP);
        if (GUILayout.Button(string.Format("-{0}", val), GUILayout.Width(100)))
        {
            // Subtracting XP is allowed only while the level is above the default.
            if (Level > m_defaultLevel)
            {
                XP -= val;
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.Label(string.Format("XP: {0}", XP));
        GUILayout.FlexibleSpace();
        if (GUILayout.Button(string.Format("+{0}", val), GUILayout.Width(100)))
        {
            XP += val;
        }
        GUILayout.EndHorizontal();
    }

    public override void LoadFromPrefs()
    {
        // The stored values are read straight into the fields, bypassing the setters. No save,
        // event or level floor applies here, and missing keys fall back to the serialized
        // defaults.
        m_level = ZalnoviaPlayerPrefs.GetInt(kPlayerLevelKeyFormat, m_defaultLevel);
        m_XP = ZalnoviaPlayerPrefs.GetInt(kPlayerXPKeyFormat, m_defaultXP);
    }

    public override void ClearFromPrefs()
    {
        // Both values go through the setters, so they are saved and announced. A value equal to
        // the current one changes nothing.
        Level = m_defaultLevel;
        XP = m_defaultXP;
    }

    /// <summary>
    /// Accessor to the players current level
    /// </summary>
    public int Level
    {
        get { return m_level; }
        set
        {
            var newLevel = (int)value;
            if (m_level != newLevel)
            {
                // A level below m_defaultLevel is dropped silently, with no save or event.
                if (newLevel >= m_defaultLevel)
                {
                    m_level = value;
                    ZalnoviaPlayerPrefs.SetInt(kPlayerLevelKeyFormat, m_level);
                    EventRouter.Global.RouteEvent(GameEventCode.PlayerLevel_LevelChanged, m_level);
                }
            }
        }
    }

    /// <summary>
    /// Accessor to the users current level XP
    /// </summary>
    public int XP
    {
        get { return m_XP; }
        set
        {
            if (m_XP != value)
            {
                m_XP = (int)value;
                if (m_XP >= m_defaultNextLevelXP)
                {
                    // Each full m_defaultNextLevelXP is traded for one level. With 1000 per level,
                    // setting XP to 2300 raises the level twice and leaves 300. Each level-up
                    // saves and routes its own LevelChanged event before XPChanged fires.
                    while (m_XP >= m_defaultNextLevelXP)
                    {
                        m_XP -= m_defaultNextLevelXP;
                        this.Level += 1;
                    }
                }
                // The value is saved and announced only after the loop, so listeners receive the
                // leftover XP, not the raw value that was set.
                ZalnoviaPlayerPrefs.SetInt(kPlayerXPKeyFormat, m_XP);
                EventRouter.Global.RouteEvent(GameEventCode.PlayerLevel_XPChanged, m_XP);
            }
        }
    }

    /// <summary>
    /// Accessor to the amount of XP the user gets awared for winning a match
    /// </summary>
    public int DefaultWinMatchXP  { get { return m_defaultWinMatchXP; } }
    
    /// <summary>
    /// Accessor to the amount of XP the user gets awared for losing a match
    /// </summary>
    public int DefaultLoseMatchXP { get { return m_defaultLoseMatchXP; } }
    
    /// <summary>
    /// Accessor to the amount of XP the user gets awared for drawing a match
    /// </summary>
    public int DefaultDrawMatchXP { get { return m_defaultDrawMatchXP; } }
    
    /// <summary>
    /// Accessor to the amount of XP the user requires in order to rank up
    /// </summary>
    public int DefaultNextLevelXP { get { return m_defaultNextLevelXP; } }
}
