/*
 * Holds one ghost replay's metadata and its recorded ghost bytes, filled from a server response,
 * from raw ghost data or from a binary file. ParseFromResponse sets distance, time, name, avatar
 * tag and type but never touches the ghost bytes. SetGhostData stores the bytes and overwrites
 * distance and time with values extracted from them. Serialise writes the fields in a fixed order
 * behind a version header, and Deserialise reads them back in the same order. Writing needs the
 * ghost bytes to be set, because their Length is written.
 */
using System.IO;

public class ReplayDescription
{
    /// <summary>
    /// Version written by Serialise and the highest one Deserialise accepts; 10002 files carry a
    /// track version int after the replay type, and 10001 files do not.
    /// </summary>
    private const   int             k_version = 10002;

    private string                  m_displayName = string.Empty;
    /// <summary>
    /// Stays "NONE" when the response has no display name, or has one but none of the identity
    /// keys.
    /// </summary>
    private string                  m_avatarInfo = "NONE";
    private int                     m_distanceCovered;
    private float                   m_timeTaken;
    private ReplayManager.ReplayType  m_replayType;
    private int                     m_trackVersion;
    /// <summary>
    /// Null until the constructor, SetGhostData or Deserialise assigns it.
    /// </summary>
    private byte[]                  m_ghostData;

    public ReplayDescription()
    {
    }

    public ReplayDescription(int distanceCovered, float timeTaken, string displayName, ReplayManager.ReplayType replayType, int trackVersion, byte[] ghostData)
    {
        m_distanceCovered   = distanceCovered;
        m_timeTaken         = timeTaken;
        m_displayName       = displayName;
        m_replayType        = replayType;
        m_trackVersion      = trackVersion;
        m_ghostData         = ghostData;
    }

    public int distanceCovered
    {
        get { return m_distanceCovered; }
    }

    public float timeTaken
    {
        get { return m_timeTaken; }
    }

    public string displayName
    {
        get { return m_displayName; }
        set { m_displayName = value; }
    }

    public string avatarInfo
    {
        get { return m_avatarInfo; }
        set { m_avatarInfo = value;  }
    }

    public ReplayManager.ReplayType replayType
    {
        get { return m_replayType; }
        set { m_replayType = value; }
    }

    public int trackVersion
    {
        get { return m_trackVersion; }
    }

    public byte[] ghostData
    {
        get { return m_ghostData; }
    }

    /// <summary>
    /// Not serialised and not set by any method in this class.
    /// </summary>
    public bool wasBeaten
    {
        get; set;
    }

    public bool ParseFromResponse(ResponseHelper response, ReplayManager.ReplayType replayType)
    {
        // && binds tighter than ||, so this rejects a missing distance, a missing time, or both
        // ghostData and downloadUrl missing; a response with distance, time and only downloadUrl
        // passes.
        if (!response.ContainsKey("distanceCovered") ||
            !response.ContainsKey("timeTaken")      ||
            (!response.ContainsKey("ghostData")) 
                && !response.ContainsKey("downloadUrl"))
        {
            // Returns before any field is written, so a rejected response leaves the object
            // unchanged.
            return false;
        }

        m_distanceCovered   = response.GetInt("distanceCovered", 0);
        m_timeTaken         = response.GetFloat("timeTaken", 0.0f);

        if (response.ContainsKey("displayName"))
        {
            m_displayName = Game.Player.GetFriendAlias(response.GetString("displayName", string.Empty));

            // Track the linked user ID if there is one, so we can look up Facebook/other identities when the ghost is used.
            if (response.ContainsKey("fbid"))
            {
                // Keys are tried in order fbid, gyid, gpid, avatarId, and only the first match is
                // used; with both gyid and avatarId present the result is "GY:" plus the gyid.
                m_avatarInfo = "FB:" + response.GetString("fbid", string.Empty);
            }
            else if (response.ContainsKey("gyid"))
            {
                m_avatarInfo = "GY:" + response.GetString("gyid", string.Empty);
            }
            else if (response.ContainsKey("gpid"))
            {
                m_avatarInfo = "GP:" + response.GetString("gpid", string.Empty);
            }
            else if (response.ContainsKey("avatarId"))
            {
                m_avatarInfo = "AV:" + response.GetString("avatarId", string.Empty);
            }
        }
        else
        {
            // The avatar tag is not reset here and keeps its earlier value.
            m_displayName = ZalnoviaCore.Localise("MP_ANONYMOUS", null);
        }

        m_replayType = replayType;

        return true;
    }

    public void SetGhostData(byte[] data)
    {
        // Pull the distance covered and time taken out of the ghost data
        m_ghostData = data;

        RaceRecorder.RaceData ghostData = RaceRecorder.ExtractData(data, false);
        // Distance and time from the ghost bytes replace any values parsed from a response.
        m_distanceCovered = ghostData.m_distance;
        m_timeTaken = ghostData.m_time;
    }

    /// <summary>
    /// With write true the file is created or overwritten and true is returned; otherwise the
    /// existing file is opened and Deserialise's result is returned; IO exceptions are not caught.
    /// </summary>
    public bool Serialise(bool write, string fileName)
    {
        if (write)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create)))
            {
                // Incremental.  Just write and go
                writer.Write(k_version);
                // The field order here must match the reads in Deserialise exactly.
                writer.Write(m_distanceCovered);
                writer.Write(m_timeTaken);
                writer.Write(m_displayName);
                writer.Write(m_avatarInfo);
                // The replay type, where Deserialise reads it.
                writer.Write((int)m_replayType);
                writer.Write(m_trackVersion);
                // The length prefix tells Deserialise how many bytes ReadBytes should take.
                writer.Write(m_ghostData.Length);
                writer.Write(m_ghostData);
            }

            return true;
        }
        else
        {
            using (var file = File.Open(fileName, FileMode.Open))
            {
                return Deserialise(file);
            }
        }
    }

    public bool Deserialise(Stream stream)
    {
        // The reader is not disposed, so the stream stays open and the caller's using block closes
        // it.
        BinaryReader reader = new BinaryReader(stream);

        try
        {
            int version = reader.ReadInt32();
            // Accepts only 10001 and 10002; a file starting with 10000 or 10003 returns false.
            if (version < 10001 || version > k_version)
            {
                return false;
            }

            m_distanceCovered   = reader.ReadInt32();
            m_timeTaken         = reader.ReadSingle();
            m_displayName       = reader.ReadString();
            m_avatarInfo        = reader.ReadString();
            m_replayType        = (ReplayManager.ReplayType)reader.ReadInt32();
            // Version 10001 files have no track version field, so 0 is used and the next int read
            // is the length.
            m_trackVersion      = ((version <= 10001) ? 0 : reader.ReadInt32());
            int lengthBytes     = reader.ReadInt32();
            // ReadBytes returns a shorter array instead of throwing when the stream ends early.
            m_ghostData         = reader.ReadBytes(lengthBytes);
        }
        catch (EndOfStreamException)
        {
            UnityEngine.Debug.LogError("Unexpected end of stream encountered reading replay file");
            // Fields read before the end of the stream stay overwritten, so the object can be left
            // partly updated.
            return false;
        }

        return true;
    }
}
