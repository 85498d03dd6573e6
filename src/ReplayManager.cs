using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the runs raced against as ghosts, by kind and stage: the player's personal best, a
/// friend's run fetched from the server, a stage ghost and the multiplayer opponent's. The
/// personal best and friends' runs are saved to disk and read back on first use; a stage ghost's
/// run ships with the stage data (StageInfo.Ghost.m_ghostReplay) in the same form.
/// </summary>
public class ReplayManager : MonoBehaviour
{
	public enum ReplayType
	{
		PersonalBest,
		Zalnovia,
		Social,
		Multiplayer
	}

	private const string k_replayFolder = "Replays/";

	private readonly Dictionary<ReplayType, Dictionary<int, ReplayDescription>> m_replays = new Dictionary<ReplayType, Dictionary<int, ReplayDescription>>();

	/// <summary>
	/// The run of a kind kept for a stage, read from disk the first time; null if there is none.
	/// </summary>
	public ReplayDescription GetReplay(ReplayType replayType, int stageId)
	{
		Dictionary<int, ReplayDescription> replays = GetReplays(replayType);
		ReplayDescription replay;
		if (!replays.TryGetValue(stageId, out replay))
		{
			replay = Load(replayType, stageId);
			replays[stageId] = replay;
		}
		return replay;
	}

	/// <summary>
	/// The run of the friend just ahead of the player on a stage.
	/// </summary>
	public ReplayDescription GetSocialReplay(int stageId)
	{
		return GetReplay(ReplayType.Social, stageId);
	}

	/// <summary>
	/// The ghost to race on a stage: the friend just ahead when their run came with its recording,
	/// otherwise the personal best.
	/// </summary>
	public ReplayDescription GetGhostReplay(int stageId)
	{
		ReplayDescription social = GetSocialReplay(stageId);
		if (social != null && social.ghostData != null)
		{
			return social;
		}
		return GetReplay(ReplayType.PersonalBest, stageId);
	}

	/// <summary>
	/// Keeps a run as the stage's run of its kind; personal bests and friends' runs are saved.
	/// </summary>
	public void SetReplay(ReplayDescription replay, int stageId)
	{
		GetReplays(replay.replayType)[stageId] = replay;
		if (IsSaved(replay.replayType) && replay.ghostData != null)
		{
			replay.Serialise(true, GetFileName(replay.replayType, stageId));
		}
	}

	/// <summary>
	/// Asks the server for another player's run on a stage (slot and region locate it) and keeps
	/// it as the stage's run of the given kind. onComplete hears whether a run came back.
	/// </summary>
	public void UpdateExternalReplay(string zalnoviaId, int stageId, int slot, string region, ReplayType replayType, Action<bool> onComplete)
	{
		Dictionary<string, object> payload = new Dictionary<string, object>
		{
			{ "zalnoviaId", zalnoviaId },
			{ "stageId", stageId },
			{ "slot", slot },
			{ "region", region }
		};

		bool requested = Game.NetworkRequest("api/social/ghost/" + stageId, payload,
			response =>
			{
				ResponseHelper helper = new ResponseHelper(response);
				ReplayDescription replay = new ReplayDescription();
				bool parsed = replay.ParseFromResponse(helper, replayType);
				if (parsed)
				{
					string ghostData = helper.GetString("ghostData", string.Empty);
					if (!string.IsNullOrEmpty(ghostData))
					{
						replay.SetGhostData(Convert.FromBase64String(ghostData));
					}
					SetReplay(replay, stageId);
				}
				if (onComplete != null)
				{
					onComplete(parsed);
				}
			},
			(status, message) =>
			{
				if (onComplete != null)
				{
					onComplete(false);
				}
			},
			true);

		if (!requested && onComplete != null)
		{
			onComplete(false);
		}
	}

	private Dictionary<int, ReplayDescription> GetReplays(ReplayType replayType)
	{
		Dictionary<int, ReplayDescription> replays;
		if (!m_replays.TryGetValue(replayType, out replays))
		{
			replays = new Dictionary<int, ReplayDescription>();
			m_replays[replayType] = replays;
		}
		return replays;
	}

	private static bool IsSaved(ReplayType replayType)
	{
		return replayType == ReplayType.PersonalBest || replayType == ReplayType.Social;
	}

	private ReplayDescription Load(ReplayType replayType, int stageId)
	{
		string fileName = GetFileName(replayType, stageId);
		if (!IsSaved(replayType) || !File.Exists(fileName))
		{
			return null;
		}
		ReplayDescription replay = new ReplayDescription();
		return replay.Serialise(false, fileName) ? replay : null;
	}

	/// <summary>
	/// The run of a stage's ghost as it ships with the stage (a Zalnovia run carrying the ghost's
	/// index as avatar), under the ghost's name; null if the stage has no such ghost or recording.
	/// </summary>
	public ReplayDescription GetStageGhostReplay(StageInfo stage, int ghostIndex)
	{
		if (ghostIndex >= stage.m_ghosts.Length || stage.m_ghosts[ghostIndex].m_ghostReplay == null)
		{
			return null;
		}
		using (MemoryStream stream = new MemoryStream(stage.m_ghosts[ghostIndex].m_ghostReplay.bytes))
		{
			ReplayDescription replay = new ReplayDescription();
			bool read = replay.Deserialise(stream);
			replay.displayName = ZalnoviaCore.Localise(Game.GhostNames[ghostIndex], null);
			return read ? replay : null;
		}
	}

	private static string GetFileName(ReplayType replayType, int stageId)
	{
		string folder = Game.DataPath + k_replayFolder;
		if (!Directory.Exists(folder))
		{
			Directory.CreateDirectory(folder);
		}
		return folder + replayType + "_" + stageId;
	}
}
