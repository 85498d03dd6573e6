using UnityEngine;

/// <summary>
/// Card for one prestige stage of a truck; m_level is 0, 1 or 2 and anything else is logged as an
/// error.
/// </summary>
public class UIPrestigeVehicle : MonoBehaviour
{
    /// <summary>
    /// Picks the stage, the render target and the upgrade cap shown: 10, 12 or 14.
    /// </summary>
    [SerializeField] private int m_level = default;
    [SerializeField] private Animator m_animator = null;
    [SerializeField] private ZalnoviaText m_name = null;
    [SerializeField] private ZalnoviaRawImage m_truckImage = null;
    [SerializeField] private GameObject m_lock = null;
    [SerializeField] private ZalnoviaText m_upgradeCap = null;
    [SerializeField] private ZalnoviaText m_nitroNumber = null;
    [SerializeField] private ZalnoviaText m_bodyText = null;
    [SerializeField] private ZalnoviaText m_upgradeRatio = null;
    [SerializeField] private ZalnoviaImage m_upgradeBar = null;
    [SerializeField] private ZalnoviaButton m_button = null;
    [SerializeField] private ZalnoviaText m_cost = null;

    /// <summary>
    /// Needs to be set before Setup is called.
    /// </summary>
    [HideInInspector] public Truck m_truck;

    public void Setup()
    {
        Currency currencyManager = Game.Currency;
        int currentBalance = currencyManager.GetBalance("Prestige");
        int cost = m_truck.CostForPrestigeLevel(m_level);
        // Prestige currency is compared with the cost of this stage to decide whether buying is
        // allowed.
        bool hasEnoughCash = currentBalance >= cost;

        m_name.text = m_truck.LocalisedNameForPrestigeLevel(m_level).ToUpper();
        m_nitroNumber.text = "x" + m_level.ToString();
        // Enabled by default; only the locked and ready branches below may disable it.
        m_button.interactable = true;
        
        // Stage 0 has no earlier stage to name, so its body text is left as it is.
        if (m_level > 0)
        {
            m_bodyText.text = string.Format(ZalnoviaCore.Localise("POPUP_PRESTIGE_BODY"),
                m_truck.LocalisedNameForPrestigeLevel(m_level - 1).ToUpper());
        }

        if (m_cost)
        {
            m_cost.text = cost.ToString();
        }

        switch (m_level)
        {
            //Stage 1
            case 0:
            //Check if the vehicle is already unlocked, in which case use the complete screen
            //Or if the prestige cap is reached, use the complete screen instead
            if (m_truck.UnlockedPrestigeLevel > m_level || m_truck.IsAtMaxUpgrades)
            {
                m_animator.SetTrigger("Complete");
            }
            //Ok if we can get here, the vehicle must need upgrading to 10 in order to unlock the vehicle
            else
            {
                m_animator.SetTrigger("Level");
                m_upgradeRatio.text =
                    m_truck.TotalUpgradeLevel.ToString() + " / " + m_truck.MaxTotalUpgradeLevel.ToString();
                // Shows upgrade progress; with 7 of 28 total upgrades the bar is 0.25 full.
                m_upgradeBar.fillAmount = (float) m_truck.TotalUpgradeLevel / (float) m_truck.MaxTotalUpgradeLevel;
            }

            m_upgradeCap.text = 10.ToString();
            // Each stage uses its own render target and texture so all three vehicles can be shown
            // together.
            m_truckImage.texture = Game.RenderTextureArea.PlayerRenderTexture;
            m_truckImage.enabled = true;
            Game.RenderTextureArea.ShowVehicle(m_truck.Name, m_level, m_truck.EquippedPaintJobID,
                m_truck.EquippedMascotID, m_truck.EquippedHubID, true,
                RenderTextureArea.RenderTarget.Player);

            break;
            //Stage 2
            case 1:
            //If this is true, the player has not unlocked the 1st prestige vehicle, thus its time to check if the player can upgrade or not
            if (m_truck.UnlockedPrestigeLevel < m_level)
            {
                //If this player is at the upgrade cap, present the buy option
                if (m_truck.IsAtMaxUpgrades)
                {
                    m_animator.SetTrigger("Ready");
                    // At max upgrades the buy option is shown, but the button only works with
                    // enough prestige currency.
                    m_button.interactable = hasEnoughCash;
                }
                //Otherwise present the locked view, prompting the player to upgrade the vehicle to unlock the 2nd stage
                else
                {
                    m_button.interactable = false;
                    m_animator.SetTrigger("Locked");
                }
            }
            //The player has unlocked this upgrade, but is upgrading to full stage 3, present the complete screen
            else if (m_truck.UnlockedPrestigeLevel > m_level || m_truck.IsAtMaxUpgrades)
            {
                m_animator.SetTrigger("Complete");
            }
            //Ok if hes got this far, he can upgrade to level 12, give him the UI so he can upgrade
            else
            {
                m_animator.SetTrigger("Level");
                m_upgradeRatio.text =
                    m_truck.TotalUpgradeLevel.ToString() + " / " + m_truck.MaxTotalUpgradeLevel.ToString();
                m_upgradeBar.fillAmount = (float) m_truck.TotalUpgradeLevel / (float) m_truck.MaxTotalUpgradeLevel;
            }

            m_upgradeCap.text = 12.ToString();
            m_truckImage.texture = Game.RenderTextureArea.OpponentRenderTexture;
            m_truckImage.enabled = true;
            Game.RenderTextureArea.ShowVehicle(m_truck.Name, m_level, m_truck.EquippedPaintJobID,
                m_truck.EquippedMascotID, m_truck.EquippedHubID, true,
                RenderTextureArea.RenderTarget.Opponent);

            break;
            //Stage 3
            case 2:
            // Once this stage is unlocked no trigger is set, so the animator keeps its current
            // state.
            if (m_truck.UnlockedPrestigeLevel < m_level)
            {
                //If the truck is at full upgrades, we know the truck must be unlocked, and its here, so present the buy option
                if (m_truck.IsAtMaxUpgrades && m_truck.UnlockedPrestigeLevel == 1 && hasEnoughCash)
                {
                    m_animator.SetTrigger("Ready");
                }
                //If the truck isn't at max upgrade level, the player needs to upgrade the vehicle in order to unlock it
                //So present this one in a locked state
                else
                {
                    m_button.interactable = false;
                    m_animator.SetTrigger("Locked");
                }
            }

            m_upgradeCap.text = 14.ToString();
            m_truckImage.texture = Game.RenderTextureArea.PrestigeRenderTexture;
            m_truckImage.enabled = true;
            Game.RenderTextureArea.ShowVehicle(m_truck.Name, m_level, m_truck.EquippedPaintJobID,
                m_truck.EquippedMascotID, m_truck.EquippedHubID, true,
                RenderTextureArea.RenderTarget.Prestige);

            break;
            default:
                Debug.LogError("Incorrect prestige level set in popup!");
                break;
        }
    }
}
