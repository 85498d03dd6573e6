/*
 * Defines the promotion request model: enums for context, lifecycle state, intent and asset type;
 * a PromotionRequest whose State setter notifies observers on real changes; a cache entry pairing
 * a request with its expiry; and a disposable that detaches an observer. ElteRexs and AssetRequest
 * change requests through _SetState and _SetResponseObject. Json.NET attributes let the dispatch
 * cache be saved and read back despite private setters.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using UnityEngine.Events;
using Newtonsoft.Json;

#region C#
namespace ElteRex
{
    #region Enums
    public enum PromotionContext
    {
        Boot,
        Button,
    };

    /// <summary>
    /// A request starts Idle, becomes Dispatched, then AwaitingResponse, ReturnedSuccess or
    /// ReturnedFailure, and may later be Consumed; expiry or InitCrossPromo can move it to
    /// Invalidated.
    /// </summary>
    public enum PromotionRequestState
    {
        Idle,
        Dispatched,
        AwaitingResponse,
        ReturnedSuccess,
        HasConsumableResponse,
        ReturnedFailure,
        Consumed,
        Invalidated
    }

    // How the game expects to display the promotion.
    public enum PromotionIntent
    {
        NotificationBarTopEmbedded, // Top notification bar - embedded video
        InterstitialEmbedded, // Interstitial, embedded video, up to 90% screen space
        InterstitialStoreRedirect, // Interstitial, store redirect
    }

    public enum PromotionAssetType
    {
        Image,
        Video,
        Unknown
    };
    #endregion // Enums

    #region Serializable Classes
    #endregion // Serializable

    #region Request Object
    [Serializable]
    public class PromotionRequest
    {
        /// <summary>
        /// JsonProperty lets Json.NET fill this private setter when the cache is read back.
        /// </summary>
        [JsonProperty]
        public PromotionContext Context { get; private set; }
        [JsonProperty]
        public string Tag { get; private set; }

        /// <summary>
        /// A public read-write property, so Json.NET saves and restores it even without
        /// JsonProperty.
        /// </summary>
        public bool RequestComplete { get; set; }
        [JsonProperty]
        public GetPromotionResponse ResponseObject { get; private set; }

        /// <summary>
        /// Observers are never saved, so a request read back from disk has none until ObserveState
        /// is called again.
        /// </summary>
        [NonSerialized]
        Action<PromotionRequestState> m_stateChangedObservers; 
        PromotionRequestState m_backingState;
        [JsonProperty]
        public PromotionRequestState State { get { return m_backingState; } private set {
                // Observers run only when the value differs, so setting Invalidated twice notifies
                // once; they run synchronously after the new value is stored, so they read the new
                // State.
                bool stateChanged = false;
                if (value != State) stateChanged = true;
                m_backingState = value;
                if ( stateChanged && m_stateChangedObservers != null ) {
                    m_stateChangedObservers.Invoke(value);    
                }
            }
        }

        // Internal
        public PromotionRequest(PromotionContext context, string Tag)
        {
            this.Context = context;
            this.Tag = Tag;
            State = PromotionRequestState.Idle;
            ResponseObject = null;
        }

        // Notifications
        public IDisposable ObserveState(Action<PromotionRequestState> withActionable)
        {
            // The observer is called at once with the current state, so every subscriber gets at
            // least one call; adding the same delegate twice makes it fire twice.
            m_stateChangedObservers += withActionable;
            withActionable.Invoke(m_backingState);
            return new PromotionRequestStateObserverDisposable(this, withActionable);
        }

        public void _RemoveStateObserver(Action<PromotionRequestState> withActionable)
        {
            // Removing a delegate drops its last registration only; a delegate that was never
            // added leaves the list unchanged.
            m_stateChangedObservers -= withActionable;
        }

        // Internalish
        public void _SetState ( PromotionRequestState state ) {
            State = state;
        }

        public void _SetResponseObject ( GetPromotionResponse responseObject ) {
            ResponseObject = responseObject;
        }
    }
    #endregion // Request Object

    #region Request Cache Object
    /// <summary>
    /// A struct, so reading it from the dictionary gives a copy, but Request is a reference, so
    /// state changes through it reach the shared request.
    /// </summary>
    [Serializable]
    public struct CachedPromotionRequest
    {
        [JsonProperty]
        public PromotionRequest Request { get; private set; }
        [JsonProperty]
        public DateTime ExpirationDate { get; private set; }

        public CachedPromotionRequest(PromotionRequest request, DateTime expirationDate)
        {
            Request = request;
            ExpirationDate = expirationDate;
        }
    }
    #endregion

    #region Request State Observation
    public class PromotionRequestStateObserverDisposable : IDisposable
    {
        public PromotionRequest Request { get; private set; }
        public Action<PromotionRequestState> StateListener { get; private set; }
        public PromotionRequestStateObserverDisposable(PromotionRequest request, Action<PromotionRequestState> listener)
        {
            Request = request;
            StateListener = listener;
        }

        /// <summary>
        /// Both references are cleared after unsubscribing, so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (Request != null && StateListener != null)
            {
                Request._RemoveStateObserver(StateListener);
            }
            Request = null;
            StateListener = null;
        }
    }
    #endregion
} // namespace ElteRex
#endregion
