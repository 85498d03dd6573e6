/*
 * Extends the race HUD for a two-player race. Each text refresh shows the opponent's course
 * distance, or the opponent's time once that distance reaches the level distance. Refreshing
 * content requests both players' Facebook profile pictures. The transitions switch the animated
 * object on and off.
 */
using UnityEngine;

public class UIPVPHudScreen : UIRaceScreen {

    [SerializeField] private ZalnoviaRawImage m_playerProfilePicture;
    [SerializeField] private ZalnoviaText m_opponentProgressText;
    [SerializeField] private ZalnoviaRawImage m_opponentProfilePicture;
    
    private ZalnoviaAnimatedUI m_animator;

    protected override void Awake() {
        base.Awake();
        // The component is taken from this same GameObject, so the transition handlers below
        // activate and deactivate the screen's own object.
        m_animator = gameObject.GetComponent<ZalnoviaAnimatedUI>();
    }

    protected override void UpdateText() {
        base.UpdateText();

        // update opponent player progress
        Level lvl = Game.Level;
        if(lvl != null) {
            Truck opponentTruck = lvl.OpponentTruck;
            // Both casts truncate toward zero. For example, 499.7 against a level of 500.0 gives
            // 499 < 500, so the distance still shows.
            int playerProgress = (int) opponentTruck.CourseDistance;
            int levelDistance = (int) lvl.GetLevelDistance();
            bool completedRace = playerProgress >= levelDistance;
            // Once the opponent has finished, the shown time is the opponent's finish time.
            float raceTime = Game.MultiplayerManager.OpponentTime;
            m_opponentProgressText.text = completedRace ? TimeAsString(raceTime) : playerProgress + Game.Player.GetDistanceCharacterString;
        }
        
    }

    public override void RefreshContent(object payload) {
        base.RefreshContent(payload);
        UpdateProfilePictures();
    }


    public override void OnWillTransitionIn() {
        base.OnWillTransitionIn();
        m_animator.gameObject.SetActive(true);
    }

    public override void OnHasTransitionedIn() {
        base.OnHasTransitionedIn();
    }

    public override void OnWillTransitionOut() {
        base.OnWillTransitionOut();
        m_animator.gameObject.SetActive(false);
    }

    private void UpdateProfilePictures() {
        MultiplayerManager mpManager = Game.MultiplayerManager;
        // player
        string playerFbId = string.Empty;
        playerFbId = ZalnoviaSocial.Get.PlayerUser.SocialId(ZalnoviaSocial.ESocialProvider.k_eFacebook);
        // A null texture from the fetch falls back to the default avatar.
        Game.LoginManager.FetchFacebookProfilePicture(playerFbId, delegate (Texture2D tex) {
            m_playerProfilePicture.texture = tex != null ? tex : Game.DefaultAvatar;
        });

        // opponent
        string opponentFbId = mpManager.OpponentFacebookID;
        Game.LoginManager.FetchFacebookProfilePicture(opponentFbId, delegate (Texture2D tex) {
            m_opponentProfilePicture.texture = tex != null ? tex : Game.DefaultAvatar;
        });
        
    }
    
    
}
