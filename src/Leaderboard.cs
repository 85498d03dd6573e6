/*
 * Keeps one stage's ranked list of entries for the player, ghosts and social friends, and saves it
 * to a binary file per stage. Entries arrive through AddEntry, Load, UpdatePlayerEntry, or a
 * friends list that GetSocialLeaderboard fetches from the server and ParseServerResponse merges.
 * m_playerIndex points to the player's slot and must be refreshed whenever the order changes,
 * which SortEntries does while it assigns 1-based ranks. When the player climbs, the entries
 * passed are flagged as overtaken, and IssueAllRewards later pays out and clears those flags.
 */
using System;
using System.IO;
using System.Collections.Generic;

public class Leaderboard
{
    /// <summary>
    /// This is the file format version. Load rejects files with a higher number, and version 1
    /// files carry no prestige level.
    /// </summary>
    private const int k_version = 2;
    private const int k_minutesBetweenLeaderboardGets = 10;

    private StageInfo m_stage;

    private List<LeaderboardEntry> m_entries = new List<LeaderboardEntry>();
    private List<LeaderboardEntry> m_ghostEntries = new List<LeaderboardEntry>();
    /// <summary>
    /// A value of -1 means the list holds no player entry.
    /// </summary>
    private int m_playerIndex = -1;
    private int m_numFriends;
    /// <summary>
    /// True when no friend ranks ahead of the player.
    /// </summary>
    private bool m_playerBeatsAllFriends = true;
    /// <summary>
    /// MinValue makes the first GetSocialLeaderboard call always fetch.
    /// </summary>
    private DateTime m_lastLeaderboardGetTime = DateTime.MinValue;

    public Leaderboard(StageInfo stage)
    {
        m_stage = stage;
    }

    public void Clear()
    {
        m_entries.Clear();
        m_ghostEntries.Clear();
        m_playerIndex = -1;
    }

    public void AddEntry(LeaderboardEntry entry)
    {
        if (entry.m_isPlayer)
        {
            // The count before Add is the new entry's index. It goes stale after any reordering
            // unless SortEntries runs.
            m_playerIndex = m_entries.Count;
        }
        m_entries.Add(entry);
        if (entry.IsZalnoviaGhost)
        {
            m_ghostEntries.Add(entry);
        }
    }

    public LeaderboardEntry GetEntry(int i)
    {
        return m_entries[i];
    }

    public LeaderboardEntry FindEntry(Truck truck, int prestigeLevel)
    {
        return m_entries.Find(
            x => (x.m_item == truck && x.m_prestigeLevel == prestigeLevel));
    }

    // Return value should denote which has precedence over the other
    public static int CompareResults(LeaderboardEntry entry1, LeaderboardEntry entry2)
    {
        const int Entry1 = -1;
        const int Same = 0;

        if (entry1 == null)
        {
            return (entry2 != null) ? Entry1 : Same;
        }
        if (entry2 == null)
        {
            return Entry1;
        }

        // A negative result places entry1 first. If either run finished, or the distances tie, the
        // faster time wins, then the lower prestige, then the lower UnlockID. Unfinished runs hold
        // a time of 99999, so a finished run beats an unfinished one: 40.5 s against an unfinished
        // 300 m compares 40.5 with 99999, and entry1 comes first.
        if (entry2.m_isFinished || entry1.m_isFinished || entry1.m_distance == entry2.m_distance)
        {
            if (entry1.m_timeInSeconds == entry2.m_timeInSeconds)
            {
                if (entry1.m_prestigeLevel == entry2.m_prestigeLevel)
                {
                    return entry1.m_item.UnlockID.CompareTo(entry2.m_item.UnlockID);
                }

                return entry1.m_prestigeLevel.CompareTo(entry2.m_prestigeLevel);
            }

            return entry1.m_timeInSeconds.CompareTo(entry2.m_timeInSeconds);
        }

        // Both runs are unfinished at different distances, so the longer one ranks first: 300
        // comes before 250.
        return entry2.m_distance.CompareTo(entry1.m_distance);
    }

    public void SortEntries()
    {
        m_entries.Sort(CompareResults);

        // reset stale player rank
        // update friend beat status
        m_playerIndex = -1;
        m_playerBeatsAllFriends = true;
        for (int i = 0; i < m_entries.Count; ++i)
        {
            m_entries[i].m_rank = i + 1;
            // m_playerIndex stays -1 until the loop reaches the player, so a friend seen earlier
            // ranks ahead of the player. With no player entry at all, any friend clears the flag.
            if (m_playerIndex == -1 && m_entries[i].IsFriend)
            {
                m_playerBeatsAllFriends = false;
            }
            if (m_entries[i].m_isPlayer)
            {
                m_playerIndex = i;
            }
        }
    }

    public void UpdatePlayerEntry(LeaderboardEntry playerEntry, bool shouldFlagOvertaken)
    {
        // This is the old index, or the last index when the player is new, which means ranked
        // below everyone.
        int oldRank = m_playerIndex;

        if (m_playerIndex != -1)
        {
            m_entries[m_playerIndex] = playerEntry;
        }
        else
        {
            m_entries.Add(playerEntry);
            oldRank = m_entries.Count - 1;
        }
        
        SortEntries();

        // The entries from just below the new slot down to the old slot are exactly the ones
        // passed. Example: the player moves from index 4 to 1, so the entries that were at 1 to 3
        // now sit at 2 to 4 and are flagged.
        if (shouldFlagOvertaken && m_playerIndex < m_entries.Count - 1)
        {
            for (int i = m_playerIndex + 1; i <= oldRank; ++i)
            {
                m_entries[i].m_wasOvertaken = true;
            }
        }
    }

    public void ParseServerResponse(List<object> leaderboardEntries)
    {
        // Remove all social contacts ("true" returns true in removal predicate)
        m_entries.RemoveAll(entry => (entry.IsFriend));

        // Friends are replaced as a whole, while the player and ghost entries stay.
        m_playerIndex = -1;

        // Store the number of friends - the player may not have all of them in game!
        m_numFriends = leaderboardEntries.Count;
        // Player.NumFriends keeps the largest count that any call has seen.
        Game.Player.NumFriends = Math.Max(Game.Player.NumFriends, m_numFriends);

        for (int i = 0; i < m_numFriends; i++)
        {
            var entry = new ResponseHelper((IDictionary<string, object>)leaderboardEntries[i]);

            string socialID = entry.GetString("socialId", string.Empty);
            string socialType = entry.GetString("socialType", string.Empty);
            string socialName = entry.GetString("socialDisplayName", string.Empty);
            string zalnoviaID = entry.GetString("zalnoviaId", string.Empty);
            string region = entry.GetString("region", string.Empty);
            string selectedTruck = entry.GetString("vehicle", string.Empty);

            int distance = entry.GetInt("distance", 0);
            int stageSlot = entry.GetInt("slot", 0);
            int truckPrestige = entry.GetInt("prestige", 0);

            // setting 99999 for unfinished stages to sort properly
            float rawTime = 99999f;
            // Time arrives in hundredths of a second, so 4550 becomes 45.5. With no time the run
            // counts as unfinished.
            if (entry.ContainsKey("time"))
            {
                rawTime = (entry.GetInt("time", 0) / 100f);
            }

            bool isFinished = (rawTime != 99999f);

            // Server entries get ghost index -1 and isPlayer false, so IsFriend holds for each of
            // them.
            m_entries.Add(new LeaderboardEntry(socialName, rawTime, distance, false, -1, isFinished, socialID, Game.TruckLibrary.GetTruck(selectedTruck), truckPrestige, stageSlot, zalnoviaID, region));
        }

        SortEntries();

        // find first-ranked friend still ahead of the player and get their replay from the server
        var nextFriend =
            m_entries.FindLast(entry => (entry.IsFriend && entry.m_rank <= m_playerIndex));

        // Ranks are 1-based, so rank <= m_playerIndex holds only for entries at indices above the
        // player. FindLast picks the lowest of these, which is the friend directly ahead. With no
        // player entry nothing matches, and the flag below turns true.
        if (nextFriend != null)
        {
            // don't re-fetch data that matches current cache
            var friendReplay = Game.ReplayManager.GetSocialReplay(m_stage.m_id);
            // The replay is fetched only when none is cached or the cached one differs from this
            // friend's distance or time.
            if (friendReplay == null
            || nextFriend.m_distance != friendReplay.distanceCovered
            || nextFriend.m_timeInSeconds != friendReplay.timeTaken)
            {
                Game.ReplayManager.UpdateExternalReplay(nextFriend.m_zalnoviaId, m_stage.m_id, nextFriend.m_serverSlot, nextFriend.m_region, ReplayManager.ReplayType.Social,
                    (success) =>
                {
                    if (success)
                    {
                        var replay = Game.ReplayManager.GetSocialReplay(m_stage.m_id);

                        // On success, the cached replay is labelled with the friend's name and an
                        // avatar id prefixed with FB:.
                        replay.displayName = nextFriend.m_name;
                        replay.avatarInfo = "FB:" + nextFriend.m_socialId;
                    }
                });
            }
        }

        // This overrides the flag that SortEntries set, using the nextFriend result instead.
        m_playerBeatsAllFriends = (nextFriend == null);
        // The time is stamped only after a response has been parsed, so a failed request does not
        // delay the next attempt.
        m_lastLeaderboardGetTime = Game.ServerTime;
    }

    public void GetSocialLeaderboard(bool force = false)
    {
        var getEnoughTimeElapsed = ((Game.ServerTime - m_lastLeaderboardGetTime).TotalMinutes > k_minutesBetweenLeaderboardGets);

        if (getEnoughTimeElapsed || force)
        {
            // A fetch happens only for a logged-in player with a Facebook association; otherwise
            // the call does nothing.
            if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn && Game.LoginManager.IsAssociated(ZalnoviaSocial.ESocialProvider.k_eFacebook))
            {
                ZalnoviaSingleton<ZalnoviaBackend>.Get.Execute("api/social/leaderboard/" + m_stage.m_id,
                response =>
                {
                    var list = response["leaderboard"] as List<object>;
                    ParseServerResponse(list);
                },
                (error, response) =>
                {
                    // leave leaderboard as-is
                },
                k_minutesBetweenLeaderboardGets);
            }
        }
    }

    public void ClearPlayerEntry()
    {
        // Entries after the removed player move up one place, and the list is saved at once.
        if (m_playerIndex >=0 )
        {
            m_entries.RemoveAt(m_playerIndex);
            m_playerIndex = -1;

            Save();
        }
    }

    private string GetFileName()
    {
        string filepath = Game.DataPath + "Leaderboards/";

        if (!Directory.Exists(filepath))
        {
            Directory.CreateDirectory(filepath);
        }

        // The file name joins the stage name and id with no separator.
        return filepath + m_stage.m_name + m_stage.m_id;
    }

    public static void DeleteAllSaves()
    {
        string filepath = Game.DataPath + "Leaderboards/";

        if (Directory.Exists(filepath))
        {
            Directory.Delete(filepath, true);
        }
    }
    
    public void Save()
    {
        using (BinaryWriter writer = new BinaryWriter(File.Open(GetFileName(), FileMode.Create)))
        {
            writer.Write(k_version);
            // Serialise writes nothing for entries that lack a name or a truck, so this count
            // matches the entries that follow. Server slot, Zalnovia id and region are not saved,
            // so friends loaded from the file lack them.
            writer.Write(m_entries.FindAll(e => e.m_name != null && e.m_item != null).Count);
            for (int i = 0; i < m_entries.Count; i++)
            {
                m_entries[i].Serialise(writer);
            }
        }
    }

    public bool Load()
    {
        string filepath = GetFileName();

        if (!File.Exists(filepath))
        {
            return false;
        }

        using (BinaryReader reader = new BinaryReader(File.Open(filepath, FileMode.Open)))
        {
            int version = reader.ReadInt32();
            if (version > k_version)
            {
                return false;
            }

            int entryCount = reader.ReadInt32();
            // Clear resets both lists and the player index before reading. The file's order is
            // kept as it is, without sorting, and ranks come from the file.
            Clear();
            m_entries.Capacity = entryCount;

            m_numFriends = 0;
            
            for (int i = 0; i < entryCount; i++)
            {
                var entry = new LeaderboardEntry(reader, version);
                m_entries.Add(entry);
                // The ghost index decides the kind of entry first, then the player flag, and
                // everything else is a friend. The player beats all friends only if no friend was
                // read before it.
                if (entry.IsZalnoviaGhost)
                {
                    m_ghostEntries.Add(entry);
                }
                else if (entry.m_isPlayer)
                {
                    m_playerIndex = i;
                    m_playerBeatsAllFriends = (m_numFriends == 0);
                }
                else // friend
                {
                    m_numFriends++;
                }
            }
        }

        return true;
    }

    public void IssueAllRewards()
    {
        for (int i = 0; i < m_entries.Count; ++i)
        {
            // Each overtaken entry pays only once, because IssueReward clears its flag.
            m_entries[i].IssueReward();
        }
        Save();
    }

    public int NumEntries
    {
        get { return m_entries.Count; }
    }

    public int NumFriends
    {
        get { return m_numFriends; }
    }

    public bool PlayerBeatsAllFriends
    {
        get { return m_playerBeatsAllFriends; }
    }

    public int PlayerIndex
    {
        get { return m_playerIndex; }
    }

    // Entry may be null if empty
    public LeaderboardEntry PlayerEntry
    {
        get { return (m_playerIndex >= 0) ? m_entries[m_playerIndex] : null; }
    }

    public TimeSpan TimeToNextGet
    {
        // The result turns negative once the wait has passed.
        get { return m_lastLeaderboardGetTime + TimeSpan.FromMinutes(k_minutesBetweenLeaderboardGets) - Game.ServerTime; }
    }

    public class LeaderboardEntry
    {
        public int m_rank;
        public string m_name;
        public float m_timeInSeconds;
        public int m_distance;
        public bool m_isPlayer;
        public bool m_isFinished;
        public string m_socialId;
        public Truck m_item;
        public int m_prestigeLevel;
        public bool m_wasOvertaken;

        // reprezent actual server slot of the entry
        public int m_serverSlot;
        public string m_zalnoviaId;
        public string m_region;

        /// <summary>
        /// Ghost entries take a localised name from Game.GhostNames and keep their ghostIndex,
        /// which marks them as ghosts.
        /// </summary>
        public LeaderboardEntry(StageInfo.Ghost ghost, int ghostIndex)
            : this( ZalnoviaCore.Localise( Game.GhostNames[ghostIndex]
                  , null
                  )
                  , ghost.m_time
                  , ghost.m_distance
                  , false
                  , ghostIndex
                  , ghost.m_completedStage
                  , string.Empty
                  , Game.TruckLibrary.GetTruck(ghost.m_truckType)
                  , ghost.m_prestigeLevel )
        {
        }

        /// <summary>
        /// A value of -1 marks an entry that is not a ghost.
        /// </summary>
        public int m_zalnoviaGhostIndex = -1;


        public LeaderboardEntry(string name, float timeInSeconds, int distance, bool isPlayer, int zalnoviaGhostIndex, bool isFinished, string socialId, Truck item, int prestigeLevel, int serverSlot = 0, string zalnoviaId = null, string region = null)
        {
            m_name = name;
            m_timeInSeconds = isFinished ? timeInSeconds : 99999f; // setting 99999 for unfinished runs to sort properly
            m_distance = distance;
            m_isPlayer = isPlayer;
            m_zalnoviaGhostIndex = zalnoviaGhostIndex;
            m_isFinished = isFinished;
            m_socialId = socialId;
            m_item = item;
            m_prestigeLevel = prestigeLevel;
            m_serverSlot = serverSlot;
            m_zalnoviaId = zalnoviaId;
            m_region = region;
        }

        /// <summary>
        /// Fields are read in the order that Serialise writes them. Prestige is read only from
        /// version 2 on and stays 0 otherwise, and the overtaken flag starts false.
        /// </summary>
        public LeaderboardEntry(BinaryReader reader, int version)
        {
            try
            {
                m_rank = reader.ReadInt32();
                m_name = reader.ReadString();
                m_timeInSeconds = reader.ReadSingle();
                m_distance = reader.ReadInt32();
                m_isPlayer = reader.ReadBoolean();
                m_zalnoviaGhostIndex = reader.ReadInt32();
                m_isFinished = reader.ReadBoolean();
                m_socialId = reader.ReadString();
                m_item = Game.TruckLibrary.GetTruck(reader.ReadString());
                if (version >= 2)
                {
                    m_prestigeLevel = reader.ReadInt32();
                }
                m_wasOvertaken = false;
            }
            catch (Exception)
            {
                // Definitely do not quit - luckily, we don't modify the entries
            }
        }

        public void Serialise(BinaryWriter writer)
        {

            // Entries with no name or truck write nothing, and the count written before them
            // leaves them out.
            if (this.m_name == null || this.m_item == null)
            {   
                return;
            }

            writer.Write(m_rank); 
            writer.Write(m_name);
            writer.Write(m_timeInSeconds);
            writer.Write(m_distance);
            writer.Write(m_isPlayer);
            writer.Write(m_zalnoviaGhostIndex);
            writer.Write(m_isFinished);
            writer.Write(m_socialId);
            writer.Write(m_item.m_name);
            writer.Write(m_prestigeLevel);
        }

        public bool BeatsEntry(LeaderboardEntry entry)
        {
            // True only when CompareResults returns exactly -1 for this entry against the other
            // one.
            return CompareResults(this, entry) == -1;
        }

        public bool IsZalnoviaGhost
        {
            get { return (m_zalnoviaGhostIndex != -1); }
        }

        public bool IsFriend
        {
            get { return !IsZalnoviaGhost && !m_isPlayer; }
        }

        public void IssueReward()
        {
            if (m_wasOvertaken)
            {
                if (IsZalnoviaGhost)
                {
                    // A ghost reward is indexed by its ghost index in Game.OvertakeZalnoviaReward.
                    Game.Currency.ClaimOfflineCurrency(Game.OvertakeZalnoviaReward[m_zalnoviaGhostIndex]);

                }
                else // friend
                {
                    // Overtaking a friend pays Game.OvertakeFriendReward in the currency of the
                    // truck that is loaded right now.
                    Game.Currency.AddToBalance(new Currency.Amount( Game.Player.LoadedTruck.CurrencyName , Game.OvertakeFriendReward ));
                }
                m_wasOvertaken = false;
            }
        }
    }
}
