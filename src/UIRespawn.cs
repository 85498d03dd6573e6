/*
 * Runs the respawn screen that appears when the player's truck is lost. It shows the cause of
 * death and offers a respawn paid in Premium currency or earned by watching an ad. The cost rises
 * with each respawn in the level, read from Game.RespawnCosts. While the screen is open, Respawn
 * is subscribed to ZalnoviaAds.AdClosed, so a finished ad unpauses and unmutes the game, resets
 * the level at the checkpoint, restores the canvas and closes the screen. Close removes that
 * subscription again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIRespawn : ZalnoviaScreenBase
{
    [SerializeField] private Button m_purchaseRespawnButton;
    [SerializeField] private Button m_adRespawnButton;

    [SerializeField] private ZalnoviaText m_respawnCostText;

    [SerializeField] private Text m_deathText;
    [SerializeField] private ZalnoviaImage m_deathIcon;
    [SerializeField] private Sprite m_explosionSprite;
    [SerializeField] private Sprite m_fallingSprite;
    [SerializeField] private Sprite m_outOfFuelSprite;

    private Currency.Amount m_respawnCost;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Added here and removed in Close; Respawn itself calls Close, so the handler fires at
        // most once per ad.
        ZalnoviaAds.AdClosed += Respawn;

        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.PopupOpening1);

        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseOverlay, OverlayNames.OutOfFuel);
    }

    public override void RefreshContent(object payload)
    {
        CheckRespawnState();

        // Mascot deaths share the explosion text and icon. Any unlisted cause only logs an error
        // and leaves the previous text and sprite in place.
        Player.CauseOfDeath cause = Game.Player.LoadedTruck.TruckController.CauseOfDeath;

        switch (cause)
        {
            case Player.CauseOfDeath.Mascot:
            case Player.CauseOfDeath.Exploded:
                {
                    m_deathText.text = ZalnoviaCore.Localise("RESULT_EXPLOSION");
                    m_deathIcon.sprite = m_explosionSprite;
                    break;
                }
            case Player.CauseOfDeath.Fell:
                {
                    m_deathText.text = ZalnoviaCore.Localise("RESULT_FELL_OUT");
                    m_deathIcon.sprite = m_fallingSprite;
                    break;
                }
            case Player.CauseOfDeath.NoFuel:
                {
                    m_deathText.text = ZalnoviaCore.Localise("RESULT_OUT_OF_FUEL");
                    m_deathIcon.sprite = m_outOfFuelSprite;
                    break;
                }
            default:
                {
                    ZalnoviaCore.LogError("UIRespawn:  Unsupported death type: " + Game.Player.LoadedTruck.TruckController.CauseOfDeath.ToString());
                    break;
                }
        }

        base.RefreshContent(payload);
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.PopupClosing1);

        // Restores normal speed whether the screen closes through a respawn or the back button.
        Time.timeScale = 1;
    }

    // -----------------------------------------------
    // BUTTON CLICKS
    // -----------------------------------------------
    #region BUTTON CLICKS

    public void OnBuyRespawnClicked()
    {
        if (Game.Currency.CanAfford(m_respawnCost))
        {
            Game.Currency.SpendOfflineCurrency(m_respawnCost, Currency.PurchaseType.HotState, "Respawn");

            Respawn();
        }
        else
        {
            int premiumCurrency = Game.Currency.GetBalance("Premium");
            // The shortfall shown in the popup, e.g. a cost of 20 with a balance of 12 gives 8.
            int cost = m_respawnCost.Quantity - premiumCurrency;

            // Open Not enough popup
            UINotEnoughPopup.Data data = new UINotEnoughPopup.Data(LocalisationKeys.POPUP_YOU_NEED, LocalisationKeys.None, true, cost);
            data.SetConfirmationText(LocalisationKeys.BUTTON_GOTO_STORE);
            data.m_goToStore = true;

            ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughPopup, data);
        }
    }

    public void OnWatchAdClicked()
    {
        bool internetAvailable = false;
        internetAvailable = ZalnoviaCore.IsInternetAvailable();

        if (internetAvailable)
        {
            // The canvas is hidden, the game paused and sound muted only if an ad actually starts.
            // Respawn, run from AdClosed, reverses all three.
            if (Game.AdsManager.ShowAdIfRequired(AdsManager.ZoneType.Checkpoint, true, ZalnoviaAds.AdShowOptions.ShowUncached))
            {
                EnableCanvas(false);

                Game.Pause();
                Game.Settings.MuteAllSounds(true);
            }
        }
        else
        {
            ZalnoviaScreenManager.OpenPopup(PopupNames.Popup_NoNetwork);
        }
    }

    public override void OnBackButton()
    {
        base.OnBackButton();

        // Backing out ends the race without respawning and moves to the results screen.
        Game.Level.FinishRace();
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.ResultsSP2);
    }

    #endregion //BUTTON CLICKS

    private void Respawn()
    {
        Game.Unpause();
        Game.Settings.MuteAllSounds(false);
        Game.Level.Reset(true);
        EnableCanvas(true);
        Close();
    }

    public override void Close()
    {
        ZalnoviaAds.AdClosed -= Respawn;
        base.Close();
    }

    private void CheckRespawnState()
    {
        int numRespawns = Game.Level.NumRespawns;

        // The respawn count indexes the cost table, clamped to its last entry. With three costs, a
        // fifth respawn (count 5) uses index 2.
        m_respawnCost = new Currency.Amount("Premium", Game.RespawnCosts[Math.Min(numRespawns, Game.RespawnCosts.Length - 1)]);

        if (m_respawnCostText != null)
        {
            m_respawnCostText.text = m_respawnCost.Quantity.ToString();
        }
    }
}
