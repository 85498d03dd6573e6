/*
 * Fills an unlock popup from a StageInfo payload: the stage image loaded from Resources, the level
 * index in two text fields, a localised level-type line or a night/sunset subtitle, and an
 * environment logo copied into every logo image. RefreshContent activates the panel object and
 * OnWillTransitionOut deactivates it, so the two act as a pair. The stage kept from RefreshContent
 * drives OnWillTransitionOut. On close the popup plays the closing sound, may open the onboarding
 * overlay, asks for a review at level index 4 and may chain to the highway unlock popup.
 */
using UnityEngine;

public class UILevelUnlockPopup : ZalnoviaScreenBase
{
    [SerializeField] private ZalnoviaImage[] m_logos = new ZalnoviaImage[3];
    [SerializeField] private Animator m_panelAnim                       = null;
    [SerializeField] private ZalnoviaImage m_image                         = null;
    [SerializeField] private ZalnoviaText m_levelNum1                      = null;
    [SerializeField] private ZalnoviaText m_levelNum2                      = null;
    [SerializeField] private GameObject m_levelTypeObject               = null;
    [SerializeField] private ZalnoviaText m_levelTypeText                  = null;
    [SerializeField] private GameObject m_nightLevelSubTitleObject      = null;
    [SerializeField] private GameObject m_sunsetLevelSubTitleObject     = null;

    [SerializeField] private Sprite m_arcticLogo    = null;
    [SerializeField] private Sprite m_canyonLogo    = null;
    [SerializeField] private Sprite m_tropicalLogo  = null;

    /// <summary>
    /// Set only by RefreshContent with a StageInfo payload and read on close; it stays null until
    /// such a payload arrives, and the stage-based close steps are skipped while it is null.
    /// </summary>
    private StageInfo unlockedStage;

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);
        // The panel is shown even when the payload is null or invalid; in those cases nothing else
        // changes and any earlier stage is kept.
        m_panelAnim.gameObject.SetActive(true);

        if (payload != null)
        {
            if (payload is StageInfo)
            {
                unlockedStage = payload as StageInfo;

                m_image.sprite = Resources.Load<Sprite>(unlockedStage.LevelImageName);
                m_levelNum1.text = unlockedStage.LevelIndex.ToString();
                m_levelNum2.text = unlockedStage.LevelIndex.ToString();
                
                // A stage with a level type shows the type line and hides both subtitles. The type
                // key is "UI_" plus the upper-cased enum name, prefixed with the localised night
                // or sunset word when IsNight or IsSunset holds; night wins when both hold.
                if ( unlockedStage.m_levelType != Level.Type.None )
                {
                    m_levelTypeObject.SetActive( true );
                    m_nightLevelSubTitleObject.SetActive( false );
                    m_sunsetLevelSubTitleObject.SetActive( false );

                    if ( unlockedStage.IsNight )
                    {
                        m_levelTypeText.text = ZalnoviaCore.Localise( "UI_NIGHT" ) + " " + ZalnoviaCore.Localise( "UI_" + unlockedStage.m_levelType.ToString().ToUpper() );
                    }
                    else if ( unlockedStage.IsSunset )
                    {
                        m_levelTypeText.text = ZalnoviaCore.Localise( "UI_SUNSET" ) + " " + ZalnoviaCore.Localise( "UI_" + unlockedStage.m_levelType.ToString().ToUpper() );
                    }
                    else
                    {
                        m_levelTypeText.text = ZalnoviaCore.Localise( "UI_" + unlockedStage.m_levelType.ToString().ToUpper() );
                    }
                }
                else
                {
                    // Without a level type the line is hidden and each subtitle follows its own
                    // flag directly, so both subtitles can appear if both flags are true.
                    m_levelTypeObject.SetActive( false );
                    m_nightLevelSubTitleObject.SetActive( unlockedStage.IsNight );
                    m_sunsetLevelSubTitleObject.SetActive( unlockedStage.IsSunset);
                }

                Sprite logo = null;

                // Night and sunset environment variants share their base logo; an unlisted
                // environment logs an error and leaves logo null, which then clears every logo
                // image.
                switch (unlockedStage.m_environmentType)
                {
                    case Level.EnvironmentType.Canyon:
                    case Level.EnvironmentType.CanyonNight:
                        {
                            logo = m_canyonLogo;
                        }
                        break;
                    case Level.EnvironmentType.Snow:
                    case Level.EnvironmentType.SnowNight:
                    case Level.EnvironmentType.SnowSunset:
                        {
                            logo = m_arcticLogo;
                        }
                        break;
                    case Level.EnvironmentType.Tropical:
                    case Level.EnvironmentType.TropicalNight:
                    case Level.EnvironmentType.TropicalSunset:
                        {
                            logo = m_tropicalLogo;
                        }
                        break;
                    default:
                        {
                            Debug.LogError("Undefined level type!");
                        }
                        break;
                }

                foreach (ZalnoviaImage zalnoviaImage in m_logos)
                {
                    zalnoviaImage.sprite = logo;
                }
            }
            else
            {
                Debug.LogError("UiUnlockPopup: Invalid Payload");
            }
        }
    }

    public override void OnWillTransitionOut()
    {
        EventRouter.Global.RouteEvent( ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.PopupClosing1 );
        // The onboarding overlay opens only while the saved onboarding step is Level1.
        if ( ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.Level1 )
        {
            EventRouter.Global.RouteEvent( ZalnoviaUIEventCode.OpenOverlay, OverlayNames.FTUE );
        }
        // The review and highway steps need a stage from RefreshContent and are checked
        // independently; for example, a LevelIndex of 4 triggers AskForReview.
        if ( unlockedStage != null )
        {
            if ( unlockedStage.LevelIndex == 4)
            {
                Game.Player.AskForReview();
            }
            
            if ( Game.HighwayManager.ShowUnlocked )
            {
                OpenPopup( PopupNames.HighwayUnlockPopup, false );
            }
        }
        // Hides the panel activated in RefreshContent before the base transition runs.
        m_panelAnim.gameObject.SetActive(false);
        base.OnWillTransitionOut();
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        EventRouter.Global.RouteEvent( ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.PopupOpening1 );
    }
}
