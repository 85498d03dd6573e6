/*
 * Shows a customisation set after one of its items is awarded on the highway. It shows the truck,
 * the set name, three award cards and how many of the three set items are unlocked. RefreshContent
 * resets all three cards and then sets up the card matching the awarded item's category with that
 * item, flagged as the new one, and the other two with the set's remaining members. Confirming
 * runs the optional action from the popup data.
 */
using System;
using UnityEngine;

namespace Zalnovia.Menus
{
    
    public class UIHighwaySetCompletionPopup : ZalnoviaPopupBase<UIHighwaySetCompletionPopup.Data>
    {
        #region ZalnoviaPopupData
        [Serializable]
        public class Data : ZalnoviaPopupData
        {
            /// <summary>
            /// The awarded item. Its set GUID picks the set, its item GUID picks the truck, and its
            /// category picks the highlighted card.
            /// </summary>
            public CustomisationItem item;
            public System.Action ConfirmAction;

            public Data(CustomisationItem custItem, System.Action confirmAction = null, LocalisationKeys title = LocalisationKeys.None, LocalisationKeys body = LocalisationKeys.None) : base(title, body)
            {
                item = custItem;
                ConfirmAction = confirmAction;
            }
        }
        #endregion
        #region SerializeFields
        [SerializeField] private ZalnoviaText m_carName;
        [SerializeField] private ZalnoviaText m_setName;
        [SerializeField] private ZalnoviaImage m_carIcon;
        
        // Animated Cards
        [SerializeField] private UIHighwayCardAward m_paintCard;
        [SerializeField] private UIHighwayCardAward m_mascotCard;
        [SerializeField] private UIHighwayCardAward m_hubCard;
        
        [SerializeField] private ZalnoviaText m_totalNum;
        
        [SerializeField] private ZalnoviaImage m_checkmark;
        #endregion
        #region ScreenBase
        public override void RefreshContent(object payload)
        {
            base.RefreshContent(payload);
            
            CustomisationManager manager = Game.CustomisationManager;
            
            CustomisationSet set = manager.m_data.GetSet(m_data.item.m_setGUID);
            
            // The truck name is upper-cased after a VEHICLES_ prefix to build the localisation key
            // for the display name.
            m_carName.text = ZalnoviaCore.Localise("VEHICLES_" + manager.GetTruckName(m_data.item.m_itemGUID).ToUpper());
            // The set is named after the localised name of its hub item.
            m_setName.text = manager.m_data.GetItem(set.HubGUID).LocalisedName;
            Truck truck = Game.TruckLibrary.GetTruck(manager.GetTruckName(m_data.item.m_itemGUID));
            m_carIcon.sprite = truck.GetThumbnail(truck.SelectedPrestigeLevel);
            
            // All three cards are reset before setup, so what an earlier showing left on the cards
            // does not carry over.
            m_hubCard.ResetAnimation();
            m_paintCard.ResetAnimation();
            m_mascotCard.ResetAnimation();
            
            // ANIMATED REWARD CARD
            switch (m_data.item.m_category)
            {
                case CustomisationItem.Category.Hubs:
                    m_hubCard.Setup(m_data.item,true);
                    m_paintCard.Setup(set.GetPaintJob());
                    m_mascotCard.Setup(set.GetMascot());
                    break;
                case CustomisationItem.Category.Mascots:
                    m_hubCard.Setup(set.GetHub());
                    m_paintCard.Setup(set.GetPaintJob());
                    m_mascotCard.Setup(m_data.item,true);
                    break;
                case CustomisationItem.Category.PaintJobs:
                    m_hubCard.Setup(set.GetHub());
                    m_paintCard.Setup(m_data.item,true);
                    m_mascotCard.Setup(set.GetMascot());
                    break;
                default:
                    // Only hubs, mascots and paint jobs belong to a set's cards. Any other
                    // category throws here before the counter is filled in.
                    throw new ArgumentOutOfRangeException();
            }

            // Counts the unlocked members among the set's three items. For example, an unlocked
            // hub and mascot with a locked paint job gives "2 / 3".
            int count=0;
            
            if(manager.IsItemUnlocked(set.GetHub()))
            {
                count++;
            }
            if(manager.IsItemUnlocked(set.GetMascot()))
            {
                count++;
            }
            if(manager.IsItemUnlocked(set.GetPaintJob()))
            {
                count++;
            }
            
            m_totalNum.text = count + " / 3";
        }
        #endregion
        #region ZalnoviaPopupBase
        #region Popup Callbacks
        public override void Confirm(GameObject source)
        {
            base.Confirm(source);
            
            // The action is optional here, unlike in the rewards popup.
            if (m_data.ConfirmAction != null)
            {
                m_data.ConfirmAction();
            }
        }
        #endregion
        #endregion
    }
}
