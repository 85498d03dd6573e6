/*
 * Runs the popup describing a truck the player has not unlocked. RefreshContent renders the truck
 * with its equipped paint job, mascot and hub into the opponent render texture, then fills in its
 * name, unlock criterion and description. Confirm routes a SelectVehicle event carrying that truck
 * before the base confirm runs.
 */
using UnityEngine;

/// <summary>
/// A popup to show a unlit signpost info.
/// </summary>
public class UIVehicleSignpostPopup : ZalnoviaScreenBase
{
    [SerializeField]
    private ZalnoviaRawImage m_image;

    [SerializeField]
    private ZalnoviaText m_nameText;

    [SerializeField]
    private ZalnoviaText m_unlockText;

    [SerializeField]
    private ZalnoviaText m_detailsText;

    private Truck m_truck;

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);

        // A null or non-truck payload leaves m_truck from the previous showing, so Confirm sends
        // that truck or null.
        if (payload != null)
        {
            if (payload is Truck)
            {
                m_image.texture = Game.RenderTextureArea.OpponentRenderTexture;
                m_truck = (Truck)payload;
                Game.RenderTextureArea.ShowVehicle(m_truck.m_name, 
                                                   m_truck.SelectedPrestigeLevel, 
                                                   m_truck.EquippedPaintJobID,
                                                   m_truck.EquippedMascotID,
                                                   m_truck.EquippedHubID,
                                                   true, 
                                                   RenderTextureArea.RenderTarget.Opponent);

                m_nameText.text = m_truck.LocalisedName;
                // The unlock criterion is shown through its ToString text without localisation.
                m_unlockText.text = m_truck.m_unlockCriterion.ToString();
                m_detailsText.text = m_truck.DescriptionText;
            }
            else
            {
                Debug.LogError("UIVehicleSignpostPopup: Invalid Payload");
            }
        }
    }

    public override void Confirm(GameObject source)
    {
        EventRouter.Global.RouteEvent(UIEventCode.SelectVehicle, m_truck);
        base.Confirm(source);
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.PopupOpening1);
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.PopupClosing1);
    }
}
