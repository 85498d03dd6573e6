/*
 * Scroller row that passes the offer at its index in the player's available offers to the
 * UIOfferPanel on the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIOfferScrollerItem : ZalnoviaScrollerItem
{
    [SerializeField] private UIOfferPanel m_offerPanel = null;
    
    protected override void Awake()
    {
        // Looked up before base.Awake runs, replacing any inspector value.
        m_offerPanel = GetComponent<UIOfferPanel>();
        
        base.Awake();
    }

    protected override void OnIndexChanged(int index)
    {
        base.OnIndexChanged(index);

        List<PlayerOffers.OfferData> activeOffers = Game.Player.PlayerOffers.AvailableOffers;
            
        if (index >= 0 && index < activeOffers.Count)
        {
            // Render targets cycle with the index, so index 4 gives target 1.
            m_offerPanel.SetOffer(activeOffers[index], (RenderTextureArea.RenderTarget)(index % 3));
        }
    }
}
