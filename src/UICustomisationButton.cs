/*
 * Drives one recycled cell of a customisation list: when it gets an index, it takes the hub, paint
 * job or mascot at that index from the last previewed truck's list. Setting Item redraws the
 * labels, lock marker, price and thumbnail, and it hides the cell when the item is neither
 * unlocked nor marked visible. Turning the toggle on reports the item to the panel, except while
 * OnIndexChanged syncs the toggle.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

[RequireComponent(typeof(ZalnoviaToggle))]
public class UICustomisationButton : ZalnoviaScrollRectRow.RowItem
{
    [SerializeField]
    private GameObject m_costObject;
    [SerializeField]
    private GameObject m_locked;
    [SerializeField]
    private Text m_multiplierLabel;
    [SerializeField]
    private Text m_nameLabel;
    [SerializeField]
    private Text m_priceLabel;
    [SerializeField]
    private Image m_thumbnail;
    public CustomisationItem.Category m_category;
    public UIVehicleSelectScreen m_panel;

    /// <summary>
    /// Set while code changes Toggle.isOn, so OnToggled does not take that change as the player
    /// choosing the item.
    /// </summary>
    private bool m_ignoreToggle;
    private int m_index;
    private CustomisationItem m_item;
    private ZalnoviaToggle m_toggle;

    #region PUBLIC_ACCESSORS

    public CustomisationItem Item
    {
        get { return m_item; }
        set
        {
            m_item = value;
            UpdateButton();
        }
    }

    #endregion
    #region UNITY_CALLBACKS
    private void Start()
    {
        // The handler is attached in Start, so toggle changes made before Start never reach
        // OnToggled.
        Toggle.OnToggled += OnToggled;
    }
    #endregion

    #region EVENT_HANDLING

    private void OnToggled(bool state)
    {
        if (state == false || m_ignoreToggle == true)
        {
            return;
        }
        
        if(m_item == null)
        {
            throw new NullReferenceException("Item not set on cosmetic button: " + gameObject.name);
        }
        m_panel.OnSelectedItem(m_item);
    }
    
    public override void OnIndexChanged (int index)
    {
        // m_index is stored before Item is assigned because UpdateButton uses it in the object
        // name.
        m_index = index;

        CustomisationList list = Game.CustomisationManager.m_data.GetList(Game.Player.LastPreviewedTruck.Name);

        if (index < list.Items.Count)
        {
            CustomisationSet set = list.Items[index];

            // A null entry returns early and keeps the item shown before.
            if (set == null)
            {
                return;
            }

            switch (m_category)
            {
                case CustomisationItem.Category.Hubs:
                    Item = set.GetHub();
                break;

                case CustomisationItem.Category.PaintJobs:
                    Item = set.GetPaintJob();
                break;

                case CustomisationItem.Category.Mascots:
                    Item = set.GetMascot();
                break;

                default: throw new ArgumentOutOfRangeException();
            }

            m_ignoreToggle = true;

            // The toggle is on only when this row's index equals the category's selected index, so
            // list positions are compared, not items.
            var selectedIndex = Game.CustomisationManager.GetSelectedItemIndex(m_category);

            if (m_index == selectedIndex)
            {
                Toggle.isOn = true;
            }
            else
            {
                Toggle.isOn = false;
            }

            m_ignoreToggle = false;
        }
        else
        {
            // An index past the end of the list clears the item, which hides the cell.
            Item = null;
        }
    }

    public void UpdateButton()
    {
        if (m_item != null)
        {
            bool isUnlocked = false;

            // With no previewed truck, nothing counts as unlocked, so only items marked visible
            // are shown.
            if (Game.Player.LastPreviewedTruck != null)
            {
                isUnlocked = Game.CustomisationManager.IsItemUnlocked(m_item);
            }
            
            bool visible = (isUnlocked || m_item.m_visible);

            gameObject.SetActive(visible);

            if (visible)
            {
                m_multiplierLabel.text = "+" + m_item.m_multiplier;
                m_nameLabel.text = m_item.m_name;

                if (m_locked != null)
                {
                    m_locked.SetActive(!isUnlocked);
                }

                if (m_costObject != null)
                {
                    m_costObject.SetActive(!isUnlocked);
                }

                if (m_priceLabel != null)
                {
                    m_priceLabel.text = Item.m_price.ToString();
                }

                if (m_thumbnail != null)
                {
                    m_thumbnail.sprite = Item.m_thumbnail;
                }
            }
            
            // Renamed even when hidden; for example, category Hubs, asset ID 7 and index 3 give
            // "Hubs7Btn3".
            gameObject.name = m_category + m_item.m_assetID + "Btn" + m_index;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    #endregion

    #region PROPERTIES
    public ZalnoviaToggle Toggle
    {
        get
        {
            // Looked up once and then cached; RequireComponent keeps the component on the object.
            if (m_toggle == null)
            {
                m_toggle = GetComponent<ZalnoviaToggle>();
            }

            return m_toggle;
        }
    }
    #endregion
}
