/*
 * Shows a cross-promotion campaign taken from the game's inbox in a media player and reports
 * impressions and clicks for it. Awake fetches the campaign, logs analytics and sets up the
 * optional button, and DisplayPromo then starts playback when the screen transitions in. A still
 * image counts as an impression at once. A video counts only after a timed wait, and the game's
 * music and effects volumes are muted while it plays. A click, a player error or ClosePopup
 * unhooks the player and, for video, puts the saved volumes back before closing.
 */
using System.Collections;
using Zalnovia;
using ElteRex;
using UnityEngine;
using UnityEngine.UI;

public class UICrossPromoPopup : ZalnoviaScreenBase
{

    [SerializeField] private ZalnoviaMediaPlayer m_mediaPlayer;
    [SerializeField] private ZalnoviaButton m_popupButton;
    [SerializeField] private GameObject m_buttonContainer;

    /// <summary>
    /// Campaign read once in Awake; every later step reads its creative type, texts and reporting
    /// calls.
    /// </summary>
    private CrossPromoCampaign m_crossPromotion;

    /// <summary>
    /// Set as soon as an impression request is made, without waiting for its success callback, so
    /// SendClick knows whether the impression still has to go with the click.
    /// </summary>
    private bool m_hasSentImpression;
    /// <summary>
    /// Pending timer for a video impression. It is cleared when a click or a player error cancels
    /// it.
    /// </summary>
    private Coroutine m_videoImpressionCorountine;
    /// <summary>
    /// Volumes saved before a video mutes audio. ClosePopup restores them, so DisplayPromo must run
    /// before ClosePopup does.
    /// </summary>
    private float m_musicVolume;
    private float m_sfxVolume;
    private bool m_wasPlayingBeforeLostFocus;

    #region Monobehaviour
    protected override void Awake()
    {
        base.Awake();

        m_crossPromotion = ZalnoviaSingleton<Game>.Get.InboxCrossPromotion.Campaign;

        ZalnoviaSingleton<AnalyticsCollector>.Get.CrossPromoUserInstigated(m_crossPromotion);

        PreparePromoPopup();
    }

    public override void OnWillTransitionIn()
    {
        DisplayPromo();
    }

    #endregion

    private void PreparePromoPopup()
    {
        // The button appears only if the campaign asks for one and also gives non-empty text for
        // it. Otherwise the whole container is hidden.
        bool showButton = m_crossPromotion.ShouldPopupHaveButton && !string.IsNullOrEmpty(m_crossPromotion.PopupButtonText);
        m_buttonContainer.SetActive(showButton);
        if (showButton)
        {
            ZalnoviaText buttonText = m_popupButton.GetComponentInChildren<ZalnoviaText>();
            buttonText.text = m_crossPromotion.PopupButtonText;
        }
    }
    
    private void DisplayPromo()
    {
        // Creative types other than still image and video send no impression here and leave the
        // audio unchanged, but they are still played below.
        if (m_crossPromotion.CreativeType == ZalnoviaPromo.PromotionAsset.StaticImage)
        {
            SendImpression();
        }
        else if (m_crossPromotion.CreativeType == ZalnoviaPromo.PromotionAsset.Video)
        {
            // For example, if the campaign sets 5 seconds, the impression is sent 5 s after the
            // popup shows, unless a click or an error stops the timer first.
            m_videoImpressionCorountine = StartCoroutine(WaitThenSendVideoImpression());
            
            //Mute audio
            m_musicVolume = Game.Settings.MusicVolume;
            m_sfxVolume = Game.Settings.SfxVolume;
            Game.Settings.MusicVolume = 0f;
            Game.Settings.SfxVolume = 0f;
        }
        
        // The handlers are hooked before Play, so an error or click raised as playback starts is
        // still caught.
        m_mediaPlayer.AddErrorEventHandler(() => { OnMediaPlayerError(); });
        m_mediaPlayer.OnPlaybackRegionClicked += OnPromotionClicked;
        m_mediaPlayer.Play(m_crossPromotion.RawPromotion);
    }
    
    public void OnPromotionClicked()
    {
        // Opens the campaign's target, reports the click and then closes, which also stops
        // playback.
        m_crossPromotion.OpenTargetUrl();
        SendClick();
        ClosePopup();
    }

    public void ClosePopup()
    {
        m_mediaPlayer.RemoveErrorEventHandler(() => { OnMediaPlayerError(); });
        m_mediaPlayer.OnPlaybackRegionClicked -= OnPromotionClicked;
        m_mediaPlayer.Stop();

        // Only a video muted the audio, so only a video restores it, using the values DisplayPromo
        // saved.
        if (m_crossPromotion.CreativeType == ZalnoviaPromo.PromotionAsset.Video)
        {
            //Unmute audio
            Game.Settings.MusicVolume = m_musicVolume;
            Game.Settings.SfxVolume = m_sfxVolume;
        }
        Close();
    }

    private void SendClick()
    {
        //If only a click then an impression and click should be sent to ensure it is considered a success
        if (m_hasSentImpression == false)
        {
            // Stopping the pending timer keeps the combined call below from being followed by a
            // second impression. For example, a video clicked 2 s into a 5 s wait sends one
            // ImpressionAndClick and nothing else.
            if (m_crossPromotion.CreativeType == ZalnoviaPromo.PromotionAsset.Video && m_videoImpressionCorountine != null)
            {
                StopCoroutine(m_videoImpressionCorountine);
                m_videoImpressionCorountine = null;
            }
            
            m_crossPromotion.ImpressionAndClick(success =>
            {
                Debug.Log("Impression and click sent for " + m_crossPromotion.Name + ". Success: " + success);
            });
            m_hasSentImpression = true;
        }
        else
        {
            m_crossPromotion.Clicked(success =>
            {
                Debug.Log("Click sent for " + m_crossPromotion.Name + ". Success: " + success);
            });
        }
        // The analytics clickthrough is logged on both paths, whether or not an impression had
        // already gone out.
        ZalnoviaSingleton<AnalyticsCollector>.Get.CrossPromoClickthrough(m_crossPromotion);
    }
    
    private void SendImpression()
    {
        m_crossPromotion.Impression(success =>
        {
            Debug.Log("Impression sent for " + m_crossPromotion.Name + ". Success: " + success);
        });
        m_hasSentImpression = true;
    }

    /// <summary>
    /// The wait is counted in Unity scaled time from when DisplayPromo starts it.
    /// </summary>
    private IEnumerator WaitThenSendVideoImpression()
    {
        yield return new WaitForSeconds(m_crossPromotion.VideoPlaybackTimeUntilImpression);
        SendImpression();
    }

    private void OnMediaPlayerError()
    {
        // The impression timer is cancelled before closing, so a failed video never sends an
        // impression.
        if (m_videoImpressionCorountine != null)
        {
            StopCoroutine(m_videoImpressionCorountine);
            m_videoImpressionCorountine = null;
        }
        m_mediaPlayer.Stop();
        ClosePopup();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            if (m_wasPlayingBeforeLostFocus)
            {
                m_mediaPlayer.Resume();        
            }
        }
        else
        {
            // The playing state is remembered before pausing, so on regaining focus only a video
            // that was actually playing is resumed. One that had stopped or ended is not
            // restarted.
            m_wasPlayingBeforeLostFocus = m_mediaPlayer.IsPlaying;
            m_mediaPlayer.Pause();
        }
    }
}
