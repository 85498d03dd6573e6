/*
 * Holds the game's stage sets as a component and flattens their stages into one ordered list that
 * drives stage lookup, navigation, unlocks and progress totals. Init must run before the lookups.
 * It swaps the first stage of the first set for the player's first-level cohort variant, then
 * copies every set's stages into the flat list in set order, numbers them from one and indexes
 * them by id. Most lookups fall back to the first flat stage rather than returning null, so
 * callers such as SetStateFromServer compare ids to spot a miss. Reset and the debug panel re-run
 * the cohort swap, and server responses feed each stage's leaderboard.
 */
using Zalnovia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SetLibrary : MonoBehaviour
{
    private const int k_multiplayerVehicleUnlockIndex = 1;

    /// <summary>
    /// One group of stages with its display art, cost and star requirement, plus flags named for
    /// obstacles and dynamic objects, all true by default. Its stage list is what the library
    /// flattens in Init.
    /// </summary>
    [System.Serializable]
    public class Set
    {
        public string m_name;
        public Level.EnvironmentType m_environmentType;
        public Sprite m_setLogo;
        public Sprite m_setSprite;
        /// <summary>
        /// The inspector limits the cost to between 0 and 1,000,000.
        /// </summary>
        [Range(0, 1000000)] public int m_cost;
        public int m_starRequirement;
        public Color m_colour = Color.white;
        public Color m_hilightColour = Color.white;

        // Obstacles
        public bool m_waterPool = true;
        public bool m_ravine = true;
        public bool m_ropeBridge = true;
        public bool m_crumbleBridge = true;
        public bool m_platform = true;
        public bool m_drawbridge = true;
        public bool m_carCrushing = true;
        public bool m_flipFlaps = true;
        public bool m_switchback = true;
        public bool m_booster = true;
        public bool m_loopStandard = true;
        public bool m_loopDouble = true;
        public bool m_loopSplit = true;
        public bool m_seeSaw = true;
        public bool m_powerPulley = true;
        public bool m_boulderBash = true;
        public bool m_seeSawSmash = true;
        public bool m_wreckingBall = true;
        public bool m_doorDrop = true;
        public bool m_catapult = true;
        public bool m_checkpoint = true;

        // Dynamic.
        public bool m_trailer = true;
        public bool m_trailerB = true;
        public bool m_ball = true;
        public bool m_explosiveIncendiary = true;
        public bool m_explosiveShockwave = true;
        public bool m_log = true;
        public bool m_logB = true;
        public bool m_fan = true;
        public bool m_tyre = true;
        public bool m_kicker = true;
        public bool m_boulder = true;

        /// <summary>
        /// Stages of this set in play order. Init copies them into the library's flat list in this
        /// order, and the cohort swap rewrites the first set's first two entries.
        /// </summary>
        public List<StageInfo> m_stages = new List<StageInfo>();

        /// <summary>
        /// Returns the stage before the given one within this set. Both the set's first stage and a
        /// stage not in the set yield the first stage, but only the second case logs an error. With
        /// stages A, B, C, passing C gives B and passing A gives A.
        /// </summary>
        public StageInfo GetPreviousStage(StageInfo stage)
        {
            for (int index = 0; index < m_stages.Count; ++index)
            {
                if (m_stages[index] == stage && index > 0)
                {
                    return m_stages[index - 1];
                }
            }
            if (stage != m_stages[0])
            {
                Debug.LogError("No Previous Stage: returning first stage instead");
            }
            return m_stages[0];
        }

        public List<StageInfo> Stages
        {
            get { return m_stages; }
        }

        public string LocalisedName
        {
            // The stored name is used as a key for ZalnoviaCore.Localise.
            get { return ZalnoviaCore.Localise(m_name); }
        }
    }

    public const string k_setNumberTextKey = "SET_NUMBER";
    public const string k_levelNumberTextKey = "LEVEL_NUMBER";

    public int m_selectedSet;
    public int m_numberActiveSets;

    /// <summary>
    /// Sets in play order. Index 0 must exist and hold at least two stages, because the cohort swap
    /// and Reset read its first and second stages.
    /// </summary>
    public List<Set> m_sets = new List<Set>(8);

    /// <summary>
    /// Every set's stages in set order, rebuilt by Init. Navigation, lookups and totals all run
    /// over this list rather than over the sets.
    /// </summary>
    private List<StageInfo> m_stages = new List<StageInfo>();

    /// <summary>
    /// Alternate first stages for cohorts 1 and 2. Cohort 0 uses the stage that was originally in
    /// the first set's first slot, which is cached in m_level1.
    /// </summary>
    public StageInfo m_level1B;
    public StageInfo m_level1C;
    /// <summary>
    /// Cached once from the first set's first slot before any swap, so switching back to cohort 0
    /// can restore it after B or C has overwritten that slot.
    /// </summary>
    private StageInfo m_level1;

    /// <summary>
    /// Maps each stage id to the first stage seen with it. Init uses it to log repeated stages and
    /// clashing ids.
    /// </summary>
    private Dictionary<int, StageInfo> m_stageDict = new Dictionary<int, StageInfo>();

    public List<Set> Sets
    {
        get { return m_sets; }
    }

    public List<StageInfo> Stages
    {
        get { return m_stages; }
    }

    /// <summary>
    /// Builds a new list on each read, keeping only the stages that report themselves available in
    /// the current Game.State.
    /// </summary>
    public List<StageInfo> AvailableStages
    {
        get
        {
            var gameState = Game.State;
            return Stages.FindAll(x => x.IsAvailableInGameState(gameState));
        }
    }

    /// <summary>
    /// Sums Runs over every stage in the flat list, so the total covers all sets.
    /// </summary>
    public int TotalNumRuns
    {
        get
        {
            int nRunsTotal = 0;
            for (int i = 0; i < m_stages.Count; ++i)
            {
                StageInfo stage = m_stages[i];
                nRunsTotal += stage.Runs;
            }
            return nRunsTotal;
        }
    }

    public int TotalCompletedStages
    {
        get
        {
            int nLevelsCompleted = 0;
            for (int i = 0; i < m_stages.Count; ++i)
            {
                StageInfo stage = m_stages[i];
                if (stage.IsCompleted)
                {
                    ++nLevelsCompleted;
                }
            }
            return nLevelsCompleted;
        }
    }

    /// <summary>
    /// Rebuilds the flat list and id index from scratch, so it can be called again after the cohort
    /// changes. The cohort swap runs first so that flattening picks up the chosen first stage.
    /// </summary>
    public void Init()
    {
        Debug.Log("SetLibrary.Init()");
        m_stages.Clear();
        m_stageDict.Clear();
        // Level indices start at 1 and continue across sets. With three stages in the first set
        // and two in the second, the second set's stages get 4 and 5.
        int levelIndex = 1;

        SetUpFirstLevelABTest();

        for (int i = 0; i < m_sets.Count; ++i)
        {
            var set = m_sets[i];
            m_stages.AddRange(set.m_stages);
            foreach (StageInfo stage in set.m_stages)
            {
                stage.Init(levelIndex);
                ++levelIndex;
                // On a duplicate id the index keeps the first stage, but the later stage is still
                // numbered and kept in the flat list. The log tells a repeated stage (same name)
                // apart from a real id clash.
                if (m_stageDict.ContainsKey(stage.m_id))
                {
                    if (stage.m_name == m_stageDict[stage.m_id].m_name)
                    {
                        // Just the same object repeated maybe
                        ZalnoviaCore.LogError(stage.m_name + " is included more than once in SetLibrary");
                    }
                    else
                    {
                        // Assigned same id
                        ZalnoviaCore.LogError(stage.m_name + " and " + m_stageDict[stage.m_id].m_name + " have the same id: " + stage.m_id);
                    }
                }
                else
                {
                    // Add to our dictionary
                    m_stageDict.Add(stage.m_id, stage);
                }
            }
        }
    }

    /// <summary>
    /// Returns progress to a fresh state. It must follow Init, because it writes into the flat list
    /// instead of rebuilding it.
    /// </summary>
    public void Reset()
    {
        // Since we'll be running Init before we get here and the dict holds data while the stages list doesn't,
        // we need to recreate it here otherwise the debug and adtest menu will still reference stages assigned
        // in init.

        // Right now we're actually only using this to reset the A/B test for the first level but it could be extended easily
        // to any other A/B tests too since we just reapply the data, just in case someone adds it in the dev tools

        SetUpFirstLevelABTest();

        // While we're here we should also reset the initial stage which the game uses for loading up so that if you uninstall
        // the game or clear the save data the user doesn't go to the old first level.
        m_stages[0] = m_sets[0].m_stages[0];

        // And fully reset all stages
        for (int i = 0; i < m_stages.Count; ++i)
        {
            // The loop runs over the flat list, so the first slot written just above is reset too.
            m_stages[i].Reset();
        }
    }

    /// <summary>
    /// Searches the flat list by name. An unknown name returns the first flat stage instead of
    /// null, so a caller can only tell a miss by checking the returned name.
    /// </summary>
    public StageInfo FindStageByName(string stageName)
    {
        foreach (var stage in m_stages)
        {
            if (stage.m_name == stageName)
            {
                return stage;
            }
        }

        return m_stages[0];
    }

    /// <summary>
    /// Uses the same fallback as FindStageByName: an unknown id yields the first flat stage rather
    /// than null.
    /// </summary>
    public StageInfo FindStageById(int id)
    {
        foreach(var stage in m_stages)
        {
            if (stage.m_id == id)
            {
                return stage;
            }
        }

        return m_stages[0];
    }

    /// <summary>
    /// Flat-list version of Set.GetPreviousStage, so it crosses set boundaries. The first stage of
    /// the second set returns the last stage of the first set.
    /// </summary>
    public StageInfo GetPreviousStage(StageInfo stage)
    {
        for (int index = 0; index < m_stages.Count; ++index)
        {
            if ((m_stages[index] == stage) && (index > 0))
            {
                return m_stages[index - 1];
            }
        }
        if(stage != m_stages[0])
        {
            Debug.LogError("No Previous Stage: returning first stage instead");
        }
        return m_stages[0];
    }

    /// <summary>
    /// Returns the stage after the given one in the flat list. The last stage never matches in the
    /// loop, so the fallback compares its LevelIndex with the total stage count. With 20 stages, a
    /// LevelIndex of 20 returns the last stage, while a stage that fails both checks returns the
    /// first.
    /// </summary>
    public StageInfo GetNextStage(StageInfo stage)
    {
        for (int index = 0; index < m_stages.Count; ++index)
        {
            if ((m_stages[index] == stage) && (index != m_stages.Count - 1))
            {
                return m_stages[index + 1];
            }
        }
        if(stage.LevelIndex == Game.SetLibrary.Stages.Count)
        {
            // this is the last stage. This can happen in tutorial set if the player hasn't completed all the levels, so still return the last level.
            Debug.LogWarning("No Next Stage: returning last stage instead");
            return m_stages[Game.SetLibrary.Stages.Count - 1];
        }
        else
        {
            Debug.LogError("No Next Stage: returning first stage instead");
            return m_stages[0];
        }
    }

    /// <summary>
    /// Walks the sets to find the one at the given position. Any index outside the list, negative
    /// included, gives null instead of an exception.
    /// </summary>
    public Set GetSetByIndex(int index)
    {
        for (int i = 0; i < m_sets.Count; i++)
        {
            Set set = m_sets[i];
            if (i == index)
            {
                return set;
            }
        }
        return null;
    }

    /// <summary>
    /// FindStageByName falls back to the first stage, so an unknown track name resolves to the set
    /// that contains the first stage. Null comes back only if no set holds the resolved stage.
    /// </summary>
    public Set GetSetByTrackName(string track)
    {
        var level = FindStageByName(track);
        for (int index = 0; index < m_sets.Count; ++index)
        {
            Set set = m_sets[index];
            if (set.Stages.Contains(level))
            {
                return set;
            }
        }
        return null;
    }

    /// <summary>
    /// Follows the same pattern as GetSetByTrackName but is keyed by id, with the same first-stage
    /// fallback for unknown ids.
    /// </summary>
    public Set GetSetByStageId(int stageId)
    {
        var level = FindStageById(stageId);
        for (int index = 0; index < m_sets.Count; ++index)
        {
            Set set = m_sets[index];
            if (set.Stages.Contains(level))
            {
                return set;
            }
        }
        return null;
    }

    /// <summary>
    /// A set counts as unlocked for multiplayer when any of its unlocked stages carries
    /// m_unlockSetInMultiplayer, and the loop stops at the first such stage. An index past the end
    /// gives false.
    /// </summary>
    public bool IsSetUnlockedInMultiplayer(int index)
    {
        if (index >= m_sets.Count)
        {
            return false;
        }
        Set set = m_sets[index];
        bool unlockInMultiplayer = false;
        var setStages = set.Stages;
        for (int i = 0; i < setStages.Count; ++i)
        {
            StageInfo stage = setStages[i];
            bool unlocked = stage.IsUnlocked;
            if (unlocked)
            {
                unlockInMultiplayer = stage.m_unlockSetInMultiplayer;
                if (unlockInMultiplayer)
                {
                    break;
                }
            }
        }
        return unlockInMultiplayer;
    }

    /// <summary>
    /// Changes the lock state of only the first stage flagged m_unlockSetInMultiplayer, so
    /// unlocking makes IsSetUnlockedInMultiplayer return true for that set. A set with no flagged
    /// stage is left unchanged.
    /// </summary>
    public void UnlockSetInMultiplayer(int index, bool unlock)
    {
        if (index >= m_sets.Count)
        {
            return;
        }
        Set set = m_sets[index];
        var setStages = set.Stages;
        for (int i = 0; i < setStages.Count; ++i)
        {
            StageInfo stage = setStages[i];
            if (stage.m_unlockSetInMultiplayer)
            {
                stage.IsUnlocked = unlock;
                break;
            }
        }
    }

    /// <summary>
    /// Clears the player's entry in every stage leaderboard across all sets.
    /// </summary>
    public void ClearPlayerLeaderboardEntries()
    {
        for (int index = 0; index < m_stages.Count; ++index)
        {
            StageInfo stage = m_stages[index];
            stage.ClearPlayerLeaderboardEntry();
        }
    }


    /// <summary>
    /// Expects a leaderboards dictionary keyed by stage ids written as strings. Keys that do not
    /// parse as integers are logged and skipped.
    /// </summary>
    public void SetStateFromServer(IDictionary<string, System.Object> response)
    {
        ResponseHelper responseHelper = new ResponseHelper(response);
        var leaderboards = responseHelper.GetDictionary("leaderboards");

        foreach (var lb in leaderboards)
        {
            int id;
            if (int.TryParse(lb.Key, out id))
            {
                var stage = Game.SetLibrary.FindStageById(id);
                // FindStageById returns the first stage for an unknown id, so this id comparison
                // is what detects a miss. For example, key 999 with no such stage yields the first
                // stage, fails the check and is logged.
                if (stage != null && stage.m_id == id)
                {
                    stage.Leaderboard.ParseServerResponse(lb.Value as List<object>);
                }
                else
                {
                    ZalnoviaCore.LogError("SetLibrary.SetStateFromServer: Could not find stage for id " + lb.Key);
                }
            }
            else
            {
                ZalnoviaCore.LogError("SetLibrary.SetStateFromServer: Invalid level id " + lb.Key);
            }
        }
    }

    public void ApplyLatestABTestData()
    {

    }

    /// <summary>
    /// Returns the first stage in flat order that is still locked but reports CanUnlock, or null
    /// when no stage is pending.
    /// </summary>
    public StageInfo GetPendingStageUnlock()
    {
        for(int i = 0; i < m_stages.Count; ++i)
        {
            StageInfo stage = m_stages[i];
            if(stage.IsUnlocked == false && stage.CanUnlock == true)
            {
                return stage;
            }
        }
        return null;
    }

    /// <summary>
    /// Sets the lock state of every flat-list stage. Passing false relocks them all, which is how
    /// the debug panel's Reset Locks works.
    /// </summary>
    public void UnlockAll(bool isUnlocked = true)
    {
        foreach(var stage in Stages)
        {
            stage.IsUnlocked = isUnlocked;
        }
    }

    /// <summary>
    /// Draws the IMGUI debug panel: bulk lock buttons, a first-level cohort picker and a
    /// collapsible block for each stage.
    /// </summary>
    public void RenderDebug()
    {
        GUILayout.BeginHorizontal();
        {
            if (GUILayout.Button("Unlock all"))
            {
                UnlockAll();
            }

            if (GUILayout.Button("Reset Locks"))
            {
                UnlockAll(false);
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        {
            GUILayout.Label("First Level Cohort: ");
            int currentIndex = ZalnoviaSaveManager<Save>.Current.m_firstLevelCohort;
            string[] options = new string[] { "A", "B", "C" };
            // The toolbar returns the picked index, which is written straight into the current
            // save, so the comparison below sees the new cohort. Index 0 is A, 1 is B and 2 is C.
            ZalnoviaSaveManager<Save>.Current.m_firstLevelCohort = GUILayout.Toolbar(currentIndex, options);

            // if it's different we want to reset the game to make sure the changes apply
            if(ZalnoviaSaveManager<Save>.Current.m_firstLevelCohort != currentIndex)
            {
                // Re-running Init swaps in the new cohort's first stage and rebuilds the flat list
                // and its numbering.
                Init();

                // The player will be wanting to check that the changes took so make sure their unlocks still apply.
                StageInfo stage = Game.Level != null ? Game.Level.StageInfo : null;
                // Falls back to the first stage when no level is loaded, the loaded stage is
                // locked, or it is the old first-level variant that Init has just removed from the
                // list.
                if (stage == null || !stage.IsUnlocked || !Game.SetLibrary.Stages.Contains(stage))
                    stage = Game.SetLibrary.Stages[0];

                // And then let them review the change, make sure any world info still looks right etc
                Game.LoginManager.SyncServer();
                EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RefreshContent, OverlayNames.TopBar, null);
                EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.LevelSelect, stage);
            }
        
        }
        GUILayout.EndHorizontal();

        foreach(StageInfo stage in Game.SetLibrary.Stages)
        {
            string displayLabel = stage.LocalisedName + ": ";

            // A collapsed stage draws only its title button and skips the rest. ExpandDebug keeps
            // each stage's open state between frames.
            if (stage.ExpandDebug == false)
            {
                if (GUILayout.Button(displayLabel, DebugPanel.OpenButtonStyle, GUILayout.ExpandWidth(false)))
                {
                    stage.ExpandDebug = true;
                }
                continue;
            }

            GUILayout.BeginVertical(DebugPanel.CloseButtonStyle, GUILayout.ExpandWidth(true));
            {
                if (GUILayout.Button(displayLabel, DebugPanel.TitleStyle))
                {
                    stage.ExpandDebug = false;
                }

                GUILayout.BeginHorizontal();
                {
                    bool isUnlocked = stage.IsUnlocked;
                    string lockLabel = isUnlocked ? "Unlocked: " : "Locked: ";
                    GUILayout.Label(lockLabel, GUILayout.Width(120f));
                    bool setUnlocked = GUILayout.Toggle(isUnlocked, string.Empty);
                    if (setUnlocked != isUnlocked)
                    {
                        stage.IsUnlocked = setUnlocked;
                    }
                }
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                {
                    bool isCompleted = stage.IsCompleted;
                    string completeLabel = isCompleted ? "Completed: " : "Not Completed: ";
                    GUILayout.Label(completeLabel, GUILayout.Width(120f));
                    bool setCompletedState = GUILayout.Toggle(isCompleted, string.Empty);
                    if (setCompletedState != isCompleted)
                    {
                        stage.DebugSetCompleted(setCompletedState);
                    }
                }
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                {
                    // The label names the action the button takes, so a stage that is available
                    // offers to become unavailable.
                    string spawnModeLabel = stage.IsAvailableInCurrentGameState ? "Set Not Available in " : "Set Available in ";
                    var currentGameState = Game.State;
                    // XOR flips only the current state's bits in the stage's mask, so pressing the
                    // button twice restores the original value.
                    if (GUILayout.Button(spawnModeLabel + currentGameState.ToString()))
                    {
                        // Toggle the game state in which this level runs
                        stage.m_availableGameStates ^= Game.State;

                        // Refresh as stages might now be shown/hidden
                        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RefreshContent, ScreenNames.LevelSelect, this);
                    }
                }
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                {
                    System.TimeSpan timeToGet = stage.Leaderboard.TimeToNextGet;
                    // The wait is shown only while it is positive, and the update button is drawn
                    // whatever the wait.
                    if (timeToGet.TotalSeconds > 0)
                    {
                        GUILayout.Label("Time to next leaderboard get: " + timeToGet.ToString());
                    }
                    if (GUILayout.Button("Update Leaderboard"))
                    {
                        stage.Leaderboard.GetSocialLeaderboard(true);
                    }
                }
                GUILayout.EndHorizontal();
            }

            GUILayout.EndVertical();
        }
    }

    /// <summary>
    /// Chooses the first stage from the saved cohort: 0 keeps the original, 1 uses m_level1B and
    /// any other value uses m_level1C. The choice goes into the first set's first slot, and the
    /// second stage's first unlock criterion is pointed at it, so the second stage stays gated on
    /// whichever first stage the player gets.
    /// </summary>
    void SetUpFirstLevelABTest()
    {
        int cohort = ZalnoviaSaveManager<Save>.Current.m_firstLevelCohort;

        // Cache our original riley cup prefab if it hasn't been already.
        if (m_level1 == null)
        {
            m_level1 = m_sets[0].m_stages[0];
        }

        StageInfo prefab = cohort == 0 ? m_level1 : (cohort == 1 ? m_level1B : m_level1C);
        m_sets[0].m_stages[0] = prefab;
        m_sets[0].m_stages[1].m_unlockCriteria[0].Stage = prefab;
    }
}
