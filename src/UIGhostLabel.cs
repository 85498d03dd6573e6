/*
 * Positions a name, score and avatar label over the opponent truck on screen. Awake freezes the
 * tag animation at its first frame and caches the enclosing canvas rect. SetupData fills the name,
 * score and avatar from the level's opponent replay, or from multiplayer data while in a
 * challenge. Update then projects the opponent's art shell into viewport space every frame and
 * converts it to an anchored position scaled by the canvas size. It also unfreezes the animation
 * once race time reaches two seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGhostLabel : MonoBehaviour
{
	[SerializeField]
	private float m_heightOffset;

	[SerializeField]
	private RawImage m_image;

	[SerializeField]
	private Text m_name;

	[SerializeField]
	private Text m_score;

	private RectTransform m_canvasRect;

	private RectTransform m_rectTransform;

	private Camera m_camera;

	private Animator m_animator;

	public void Awake()
	{
		m_rectTransform = (RectTransform)base.transform;
		m_animator = GetComponent<Animator>();
		// Speed zero holds "GhostTagHud" on frame 0 until Update raises the speed.
		m_animator.speed = 0f;
		m_animator.Play("GhostTagHud", 0, 0f);
		m_canvasRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
	}

	public void SetupData()
	{
		ReplayDescription ghostReplay = Game.Level.OpponentReplayDesc;
		if (ghostReplay != null)
		{
			Player player = Game.Player;
			Level level = Game.Level;
			Truck opponentTruck = level.OpponentTruck;
			MultiplayerManager multiplayerManager = Game.MultiplayerManager;
			bool isInChallenge = multiplayerManager.IsInChallenge;
			if (!isInChallenge)
			{
				m_name.text = ((!(ghostReplay.displayName == "PB")) ? ghostReplay.displayName : ZalnoviaCore.Localise("PB"));
				// A ghost that reached the level distance shows its time as minutes:seconds. For
				// example, timeTaken 125.5 gives "2:05.50". Otherwise the label shows the distance
				// covered plus the player's distance suffix.
				m_score.text = ((!(ghostReplay.distanceCovered < level.StageInfo.m_levelDistance)) ? $"{(int)ghostReplay.timeTaken / 60}:{ghostReplay.timeTaken % 60f:00.00}" : (ghostReplay.distanceCovered.ToString() + player.GetDistanceCharacterString));
			}
			else
			{
				m_name.text = multiplayerManager.OpponentAliasName;
				m_score.text = string.Empty;
			}
			// The default avatar is set first so each later branch only has to override it.
			m_image.texture = Game.DefaultAvatar;
			if (ghostReplay.displayName == "PB")
			{
				m_image.texture = Game.DefaultAvatar;
			}
			else if (ghostReplay.replayType == ReplayManager.ReplayType.Zalnovia)
			{
				// avatarInfo holds an index into Game.GhostAvatars for this replay type. Indices
				// past the array keep the default and log a warning.
				int avatarIndex = int.Parse(ghostReplay.avatarInfo);
				if (avatarIndex < Game.GhostAvatars.Length)
				{
					m_image.texture = (Texture)Game.GhostAvatars[avatarIndex].texture;
				}
				else
				{
					Debug.LogWarning((object)"There are too many ghosts for the amount of zalnovia ghost avatars we have! Check you don't have too many ghosts for this level.");
				}
			}
			else if (!player.IsChild && ghostReplay.avatarInfo.StartsWith("FB:"))
			{
				// The prefix "FB:" is three characters, so Substring(3) passes only the
				// identifier. The callback can arrive later; a null texture falls back to the
				// default avatar.
				Game.LoginManager.FetchFacebookProfilePicture(ghostReplay.avatarInfo.Substring(3), delegate(Texture2D tex)
				{
					m_image.texture = ((!(tex != null)) ? Game.DefaultAvatar : tex);
				});
			}
			// This runs before any asynchronous profile fetch returns, so the opponent avatar
			// sprite fills in meanwhile. An out-of-range opponent index keeps the default.
			if (m_image.texture == Game.DefaultAvatar)
			{
				Sprite[] avatarSprites = Game.AvatarSprites;
				int opponentAvatar = multiplayerManager.OpponentAvatar;
				m_image.texture = ((opponentAvatar < 0 || opponentAvatar >= avatarSprites.Length) ? Game.DefaultAvatar : avatarSprites[opponentAvatar].texture);
			}
			m_camera = Camera.main;
			if (m_animator)
			{
				m_animator.enabled = true;
			}
		}
		// Calling Update directly positions the label in the same frame, before its first
		// scheduled Update.
		Update();
	}

	private void Update()
	{
		m_camera = Camera.main;
		Level level = Game.Level;
		if (level && m_camera)
		{
			TruckController opponentTruckController = level.OpponentTruckController;
			if (opponentTruckController != null)
			{
				// The height offset is added in viewport units, which run from 0 to 1 across the
				// screen.
				Vector2 viewportPosition = (Vector2)m_camera.WorldToViewportPoint(opponentTruckController.m_artShell.transform.position) + m_heightOffset * Vector2.up;
				// Subtracting 0.5 re-centres viewport space on the screen middle before scaling.
				// For example, viewport (0.75, 0.5) on an 800x600 canvas gives (200, 0).
				Vector2 anchoredPosition = Vector2.Scale(viewportPosition - 0.5f * Vector2.one, m_canvasRect.sizeDelta);
				m_rectTransform.anchoredPosition = anchoredPosition;
			}
			if (m_animator != null)
			{
				// The tag stays frozen while RaceTime is under two seconds, then plays at normal
				// speed.
				m_animator.speed = ((!(level.RaceTime < 2f)) ? 1 : 0);
			}
		}
	}
}
