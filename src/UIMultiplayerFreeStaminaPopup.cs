/*
 * Shows a confirm popup for free multiplayer stamina whose data adds a stamina count; after the
 * base confirm setup, the count is formatted into a localised body line, so a count of 3 is passed
 * as "3".
 */
using System;

public class UIMultiplayerFreeStaminaPopup : UIConfirmPopup<UIMultiplayerFreeStaminaPopup.Data>
{
    public class Data : UIConfirmPopup.Data
    {
        /// <summary>
        /// Not set by any constructor, so it stays 0 unless assigned after construction.
        /// </summary>
        public int m_staminaCount;

        public Data(LocalisationKeys title, LocalisationKeys body, Action confirmAction = null, Action cancelAction = null) : base(title, body, confirmAction, cancelAction) {}
        public Data(LocalisationKeys title, string body, Action confirmAction = null, Action cancelAction = null) : base(title, body, confirmAction, cancelAction) {}
        public Data(string title, LocalisationKeys body, Action confirmAction = null, Action cancelAction = null) : base(title, body, confirmAction, cancelAction) {}
        public Data(string title, string body, Action confirmAction = null, Action cancelAction = null) : base(title, body, confirmAction, cancelAction) {}
    }

    [UnityEngine.SerializeField] private ZalnoviaText m_staminaCountText;

    protected override void OnDataReceived(Data popupData)
    {
        base.OnDataReceived(popupData);

        m_staminaCountText.text = ZalnoviaText.Localise(LocalisationKeys.POPUP_PVP_FREE_STAMINA_BODY2, popupData.m_staminaCount.ToString());
    }
}
