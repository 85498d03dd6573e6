/*
 * Shows a conflict between the local save and the cloud save, so the player can choose which one
 * to keep. It lists metres travelled, levels unlocked and trucks owned for each save side by side.
 * The game is paused from the end of the transition in until the end of the transition out.
 * Picking the cloud save also rebuilds the truck and set libraries and refreshes the top bar,
 * while picking the local save only resolves the conflict.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalnovia;

namespace Zalnovia
{
    using Menus;
    
    public class UIConflictPopup : ZalnoviaPopupBase<UIConflictPopup.Data>
    {
        #region ZalnoviaPopupData
        public class Data : ZalnoviaPopupData
        {
            public Save LocalSave;
            public Save CloudSave;

            /// <summary>
            /// The casts choose the base constructor that takes a string title and body, and the
            /// popup passes none.
            /// </summary>
            public Data(Save local, Save cloud) : base((string)null, (string)null)
            {
                LocalSave   = local;
                CloudSave   = cloud;
            }
        }
        #endregion

        #region SerializeField
        [SerializeField] private ZalnoviaText m_localMetresTravelledText;
        [SerializeField] private ZalnoviaText m_localLevelsUnlockedText;
        [SerializeField] private ZalnoviaText m_localVehiclesOwnedText;
        [SerializeField] private ZalnoviaText m_cloudMetresTravelledText;
        [SerializeField] private ZalnoviaText m_cloudLevelsUnlockedText;
        [SerializeField] private ZalnoviaText m_cloudVehiclesOwnedText;
        #endregion
        #region ZalnoviaPopupBase<Data>
        #region ScreenBase
        protected override void OnDataReceived(UIConflictPopup.Data popupData)
        {
            base.OnDataReceived(popupData);
            
            Save localSave  = popupData.LocalSave;
            Save cloudSave  = popupData.CloudSave;
            
            // Each count is worked out from its own save record. These are plain numbers, and the
            // labels are not localised.
            m_localMetresTravelledText.text  = localSave.m_metresTravelled.ToString();
            m_localLevelsUnlockedText.text   = localSave.CountNumLevelsUnlocked().ToString();
            m_localVehiclesOwnedText.text    = localSave.CountNumTrucksUnlocked().ToString();
            m_cloudMetresTravelledText.text  = cloudSave.m_metresTravelled.ToString();
            m_cloudLevelsUnlockedText.text   = cloudSave.CountNumLevelsUnlocked().ToString();
            m_cloudVehiclesOwnedText.text    = cloudSave.CountNumTrucksUnlocked().ToString();
        }

        public override void OnHasTransitionedIn()
        {
            // The game is paused before the base handling, and unpaused again in
            // OnHasTransitionedOut, so it stays paused while the player decides.
            Game.Pause();
            base.OnHasTransitionedIn();
        }
        
        public override void OnHasTransitionedOut()
        {
            Game.Unpause();
            base.OnHasTransitionedOut();
        }
        #endregion
        #endregion

        #region Button Callbacks
        public void OnUseCloud()
        {
            ZalnoviaSaveManager<Save>.ResolveConflict(ZalnoviaSaveManager<Save>.ConflictResolution.TakeServer);
            // The trucks and stages are bound to the records of the save they were given; they take the server's.
            Game.TruckLibrary.Reset();
            Game.SetLibrary.Init();
            // Asks the top bar overlay to refresh its content, with a null payload, so it shows
            // values from the server save.
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.RefreshContent, new object[] { OverlayNames.TopBar, null });
            Close();
        }

        public void OnUseLocal()
        {
            // Only the conflict is resolved here, and the libraries are not rebuilt as they are
            // for the cloud choice.
            ZalnoviaSaveManager<Save>.ResolveConflict(ZalnoviaSaveManager<Save>.ConflictResolution.TakeLocal);
            Close();
        }
        #endregion
    }
}
