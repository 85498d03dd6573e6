/*
 * Runs the popup shown when a stage or truck is unlocked. RefreshContent reads the payload: a
 * stage gets a screenshot from Resources, and a truck is rendered live into the opponent render
 * texture. Each also passes its localised name into the body text. Only one of the two unlocked
 * fields is kept non-null. On close, OnWillTransitionOut uses that field to choose the follow-up:
 * a review request, the highway unlock popup, or the truck unlock animation. During the Level1
 * onboarding step it also reopens the FTUE overlay.
 */
using UnityEngine;

/// <summary>
/// A popup to congratulate a user when they unlock a truck or level.
/// </summary>
public class UIUnlockPopup : ZalnoviaScreenBase
{
    [SerializeField]
    private Animator m_popupAnim;

    [SerializeField]
    private ZalnoviaRawImage m_image;

    [SerializeField]
    private ZalnoviaText m_bodyText;

    private StageInfo unlockedStage;
    private Truck unlockedTruck;

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);

        m_popupAnim.gameObject.SetActive(true);

        // A null payload leaves the image and text from the previous showing. An unrecognised
        // payload logs an error and clears the body parameter, since itemName stays null.
        if (payload != null)
        {
            string itemName = null;

            if (payload is StageInfo)
            {
                unlockedStage = (StageInfo)payload;
                // The other field is cleared so OnWillTransitionOut reacts only to this unlock.
                unlockedTruck = null;
                // Load the level screenshot.
                m_image.texture = Resources.Load<Sprite>(unlockedStage.LevelImageName).texture;
                itemName = unlockedStage.LocalisedName;
            }
            else if (payload is Truck)
            {
                m_image.texture = Game.RenderTextureArea.OpponentRenderTexture;
                unlockedTruck = (Truck)payload;
                unlockedStage = null;
                // Show the unlocked truck.
                Game.RenderTextureArea.ShowVehicle(unlockedTruck.m_name,
                                                   unlockedTruck.SelectedPrestigeLevel,
                                                   string.Empty,
                                                   string.Empty,
                                                   string.Empty, 
                                                   true, 
                                                   RenderTextureArea.RenderTarget.Opponent);
                itemName = unlockedTruck.LocalisedName;
            }
            else
            {
                Debug.LogError("UiUnlockPopup: Invalid Payload");
            }

            m_bodyText.LocalisationParameter = itemName;
        }
    }

    public override void OnWillTransitionOut()
    {
        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.PopupClosing1);

        if(ZalnoviaSaveManager<Save>.Current.m_onboardingStep == OnBoardingStep.Level1)
        {
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay, OverlayNames.FTUE);
        }

        if (unlockedStage != null)
        {
            // Unlocking the stage whose LevelIndex is 4 triggers the review prompt.
            if (unlockedStage.LevelIndex == 4)
            {
                Game.Player.AskForReview();
            }

            if(Game.HighwayManager.ShowUnlocked)
            {
                OpenPopup(PopupNames.HighwayUnlockPopup, false);
            }
        }
        else if (unlockedTruck != null)
        {
            Game.RenderTextureArea.TriggerTruckUnlockAnim(unlockedTruck);
        }

        // Hidden here and reactivated in RefreshContent, so the animator restarts on each showing.
        m_popupAnim.gameObject.SetActive(false);

        base.OnWillTransitionOut();
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.PopupOpening1);
    }
}
