/*
 * Runs cross-promotion requests through extension methods on ZalnoviaPromo that share the state in
 * ElteRex_Private.Containers. DispatchPromotionRequest marks a request Dispatched, caches it under
 * a key made of context name and tag with an expiry, and asks for a promotion by context. Its
 * response handler starts or joins an AssetRequest keyed by the asset URL, and that AssetRequest
 * marks every joined request complete and ReturnedSuccess or ReturnedFailure. The cache is saved
 * as JSON and reloaded by InitCrossPromo, which replaces the whole dictionary, so entries added
 * before it runs are dropped. Helpers maps asset URLs to paths under persistentDataPath.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

#region C#
namespace ElteRex
{
    /// <summary>
    /// Groups every PromotionRequest that waits on the same asset URL, so the asset is fetched or
    /// prepared once and all of them complete together.
    /// </summary>
    public class AssetRequest
    {
        public AssetRequest()
        {
            RequestResponders = new List<PromotionRequest>();
        }

        /// <summary>
        /// The first dispatch for a URL creates the AssetRequest with itself as first responder;
        /// later dispatches are appended while the entry is still in activeAssetRequests.
        /// </summary>
        public List<PromotionRequest> RequestResponders
        {
            get; private set;
        }

        // Internal
        void NotifyRequestRespondersOfCompletion( bool completedSuccessful )
        {
			// RequestComplete is set before the state, and a failed response is cleared first, so
			// observers reacting to the new state already see a complete request and, on failure,
			// no campaign.
			foreach ( PromotionRequest request in RequestResponders ) 
            {
				request.RequestComplete = true;
				if ( !completedSuccessful ) request._SetResponseObject ( null );
				request._SetState ( completedSuccessful ? PromotionRequestState.ReturnedSuccess : PromotionRequestState.ReturnedFailure );
			}
        }

        // External
        public IEnumerator StartImageRequest(string url, string sDesiredMD5, Action<AssetRequest> onComplete)
        {
            // The download is the only yield; responders and onComplete are notified after it
            // whether the asset was obtained or not.
            ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, "Starting request for " + url);
            bool wwwRequestRequired = true;
            bool cacheAvailable = false;
            // Get directory if required
            string sAssetDirectory = ElteRex_Private.Helpers.GetDirectoryForUrl ( url );

            // Check if already exists on disk
            string sAssetFilename = ElteRex_Private.Helpers.GetFullPathForUrl ( url );
            // A file already at the URL's cache path counts as a cached asset, so no download
            // happens and the responders succeed.
            if (File.Exists(sAssetFilename))
            {
                string sLocalMD5 = string.Empty;
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(sAssetFilename))
                    {
                        var hash = md5.ComputeHash(stream);
                        // BitConverter yields dash-separated uppercase pairs, so removing dashes
                        // and lowercasing gives a 32-character hex digest; bytes 0xAB, 0x01 become
                        // "ab01".
                        sLocalMD5 = System.BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
                    }
                }

                wwwRequestRequired = false;
                cacheAvailable = true;
            }

            // If request is required ... fetch it
            if ( wwwRequestRequired ) {
                // EscapeUriString percent-encodes characters such as spaces (" " becomes "%20")
                // but keeps the URL's separators; the using block disposes the WWW after its bytes
                // are written.
                using (WWW www = new WWW(System.Uri.EscapeUriString(url)))
                {
                    // Let WWW request for response. 
                    yield return www;

                    // Check request result
                    if (www.error == null && www.bytes != null)
                    {
                        // Best case; www is okay
                        string sWWWMD5 = String.Empty;
                        using (var md5 = MD5.Create())
                        {
                            using (var stream = new MemoryStream(www.bytes))
                            {
                                var hash = md5.ComputeHash(stream);
                                sWWWMD5 = System.BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
                            }
                        }

                        if (string.Equals(sDesiredMD5, sWWWMD5) || true)
                        {
                            // Persist to disk
                            Directory.CreateDirectory(sAssetDirectory);
                            // The path comes from Helpers and depends only on the URL, so a later
                            // request for the same URL finds this file and skips the download.
                            File.WriteAllBytes(sAssetFilename, www.bytes); // Makes new directory and writes file

                            cacheAvailable = true;
                        }
                        else
                        {
                            ZalnoviaCore.LogError("<color=cyan>[ZalnoviaPromo | AssetRequest]</color>  Error with xpromo asset download.  MD5 mismatch");
                        }
                    }
                    else
                    {
                        // Both error branches leave cacheAvailable false, so every responder ends
                        // in ReturnedFailure with a null response.
                        ZalnoviaCore.LogError("<color=cyan>[ZalnoviaPromo | AssetRequest]</color>  Error with xpromo asset download.  www error or bytes null");
                    }
                    
                }
            }
            // Notify interested parties
            NotifyRequestRespondersOfCompletion(cacheAvailable);

            // Notify host that we're done.
            onComplete(this);
            // The onComplete passed by DispatchPromotionRequest has already removed this entry
            // from activeAssetRequests, so a later dispatch for the URL starts a new AssetRequest,
            // which then finds the file on disk.
            ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, "Completed request for " + url);
        }

        public IEnumerator StartVideoRequest( string url, Action<AssetRequest> onComplete)
        {
            // Prepares the video with a UniversalMediaPlayer on a temporary GameObject; the
            // prepared event, the error event and a thrown Prepare exception each notify the
            // responders, call onComplete and destroy that object.
            ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, "Starting request for " + url);
            // Get a connection to the player
            GameObject assetRequestObject = new GameObject("AssetRequest");
            // Kept across scene loads so a scene change during preparation does not destroy the
            // player before one of its events runs.
            GameObject.DontDestroyOnLoad ( assetRequestObject );
            UniversalMediaPlayer ump = assetRequestObject.AddComponent<UniversalMediaPlayer> ();
            ump.Path = url;

			// Update state on all listners when done
			ump.AddPathPreparedEvent ( (string path) => {
                // Success here only means the path was prepared; unlike images, nothing is written
                // to disk.
                NotifyRequestRespondersOfCompletion ( true );

                onComplete(this);
                GameObject.Destroy ( assetRequestObject );
				ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog(GetType().Name, "Completed request for " + url);
			});
			// A video that cannot be prepared fails its requests, as a failed image download does.
			ump.AddEncounteredErrorEvent ( () => {
				NotifyRequestRespondersOfCompletion ( false );
				onComplete(this);
				GameObject.Destroy ( assetRequestObject );
			});

			try
			{
				ump.Prepare ();
			}
			catch ( Exception e)
			{
				Debug.Log ( "Video prepare has failed. This is likely an issue with the video player libraries. Error " + e.Message);
				NotifyRequestRespondersOfCompletion ( false );
				onComplete(this);
				GameObject.Destroy ( assetRequestObject );
			}
   
            // A single yield makes this a coroutine; completion is driven by the player's events,
            // not by this enumerator.
            yield return null;
        }
    }

	public static class ElteRexs
    {
        #region Init / Configuration
        /// <summary>
        /// Picks the video resolution from the device power index and, if a saved dispatch cache
        /// exists, loads it and invalidates the entries that should not be reused.
        /// </summary>
        public static void InitCrossPromo(this ZalnoviaPromo zalnoviaPromo)
        {
            //////////////////////////////////////////////
            // Configure video target resolution
            //////////////////////////////////////////////

            int devicePowerIndex = ZalnoviaCore.GetDevicePowerIndex();

            // Index 0 gets 360, indexes 1 and 2 get 480, 3 and above get 720; a negative index
            // also lands in the 480 branch. All three targets use MP4.
            if (devicePowerIndex == 0)
            {
                ZalnoviaSingleton<ZalnoviaPromo>.Get.SetVideoCompatibilityTarget( new VideoCompabilityStruct()
                {
                    targetResolution = 360,
                    targetVideoType = VideoHostingInfo.ParsedVideoType.Mp4
                });
            }
            else if (devicePowerIndex < 3)
            {
                ZalnoviaSingleton<ZalnoviaPromo>.Get.SetVideoCompatibilityTarget(new VideoCompabilityStruct()
                {
                    targetResolution = 480,
                    targetVideoType = VideoHostingInfo.ParsedVideoType.Mp4
                });
            }
            else
            {
                ZalnoviaSingleton<ZalnoviaPromo>.Get.SetVideoCompatibilityTarget(new VideoCompabilityStruct()
                {
                    targetResolution = 720,
                    targetVideoType = VideoHostingInfo.ParsedVideoType.Mp4
                });
            }

            // Cache warming
            string directory = Application.persistentDataPath + "/";

            // A cache written by WriteRequestDispatchCacheToDisk is reloaded here only if it was
            // written to this same path.
            string requestDispatchCacheFilename = Path.Combine(directory, "039JHU1LKI09");
            if (ZalnoviaSingleton<ZalnoviaPromo>.Get.HasRequestDispatchCacheOnDisk(requestDispatchCacheFilename))
            {
                ZalnoviaSingleton<ZalnoviaPromo>.Get.ReplaceRequestDispatchCacheWithThatFromDisk(requestDispatchCacheFilename);
                // Reloaded requests have no observers yet, so the Invalidated state is what a
                // CrossPromoRequest sees when it subscribes, which makes it dispatch again.
                // Entries left in AwaitingResponse or HasConsumableResponse keep their state until
                // their expiry passes.
                ZalnoviaSingleton<ZalnoviaPromo>.Get.InvalidatePromotionRequests(new PromotionRequestState[] 
				{
					PromotionRequestState.Dispatched, // Requests we dispatched two times in a row should be killed
					PromotionRequestState.ReturnedFailure, // we requested and could not retrieve
					PromotionRequestState.ReturnedSuccess, // we already saw an ad for that context/tag pair
					PromotionRequestState.Consumed // The panel was built and shown to the player.
				});
            }
        }

		/// <summary>
		/// Returns the cached request for this context and tag, or a new Idle request that enters
		/// the cache only once dispatched. The existence check can flip an expired entry to
		/// Invalidated, so the returned request may already be Invalidated.
		/// </summary>
		public static PromotionRequest GetOrCreatePromotionRequest ( this ZalnoviaPromo zalnoviaPromo, PromotionContext context, string tag ) {
			bool hasDispatchedRequest = ZalnoviaSingleton<ZalnoviaPromo>.Get.HasDispatchedPromotionRequest(context, tag);
			PromotionRequest booterViewRequest = null; // convenience object

			if (hasDispatchedRequest)
			{
				booterViewRequest = ZalnoviaSingleton<ZalnoviaPromo>.Get.GetDispatchedPromotionRequest(context, tag);
			}
			else
			{
				booterViewRequest = ZalnoviaSingleton<ZalnoviaPromo>.Get.CreatePromotionRequest(context, tag);
			}

			return booterViewRequest;
		}
        #endregion

        #region Setters and Getters

        // Internal setters
        static void SetVideoCompatibilityTarget( this ZalnoviaPromo zalnoviaPromo, VideoCompabilityStruct target )
        {
            zalnoviaPromo.HPLog("Video", "Video target resolution: " + target.targetResolution);
            // Read by ZalnoviaMediaPlayerExtensions.Play when it plays a video promotion.
            ElteRex_Private.Containers.videoCompatibilityTarget = target;
        }
        #endregion

        #region Request dispatch caching
        /// <summary>
        /// Serializes the whole dispatch cache as JSON; observers are not stored, so requests read
        /// back start with none.
        /// </summary>
        public static void WriteRequestDispatchCacheToDisk ( this ZalnoviaPromo zalnoviaPromo, string assetFilename ) 
        {
            zalnoviaPromo.HPLog("RequestDispatchCache", "Writing dispatch cache @ " + assetFilename);
            var requestCache = ElteRex_Private.Containers.dispatchCache;

            if (File.Exists(assetFilename))
            {
                File.Delete(assetFilename);
            }

            using (StreamWriter writer = new StreamWriter(File.Create(assetFilename)))
            {
                writer.Write(JsonConvert.SerializeObject(requestCache));
            }
        }

        public static bool HasRequestDispatchCacheOnDisk ( this ZalnoviaPromo zalnoviaPromo, string assetFilename ) 
        {
            zalnoviaPromo.HPLog("RequestDispatchCache", "Checking if dispatch cache exists @ " + assetFilename);
            if ( File.Exists(assetFilename) ) 
            {
				ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog("RequestDispatchCache", "Exists!");
                return true;
            }
			ZalnoviaSingleton<ZalnoviaPromo>.Get.HPLog("RequestDispatchCache", "Does not exist!");
            return false;
        }

        /// <summary>
        /// Throws if the file is missing; serialization, end-of-stream and JSON errors reset the
        /// cache to empty instead, and anything else is rethrown to the caller.
        /// </summary>
        public static void ReplaceRequestDispatchCacheWithThatFromDisk ( this ZalnoviaPromo zalnoviaPromo, string assetFilename ) 
        {
            zalnoviaPromo.HPLog("RequestDispatchCache", "Reading dispatch cache @ " + assetFilename);
            if ( File.Exists(assetFilename) ) 
            {
                using (StreamReader reader = new StreamReader(File.OpenRead(assetFilename))) 
                {
                    try
                    {
                        // A file holding the JSON literal null deserializes to null, which the
                        // fallback turns into an empty cache.
                        ElteRex_Private.Containers.dispatchCache = JsonConvert.DeserializeObject<Dictionary<string, CachedPromotionRequest>>(reader.ReadToEnd())
                            ?? new Dictionary<string, CachedPromotionRequest>();
                    }
                    catch (Exception e)
                    {
                        if (e is SerializationException || e is EndOfStreamException || e is JsonException) 
                        {
							// happens when player updates game or if file got corrupted
							ElteRex_Private.Containers.dispatchCache = new Dictionary<string, CachedPromotionRequest>(); // Clear the cache
						} else 
                        {
                            throw e;
                        }
                    }
                }
				return; // Job done
            }
            throw new Exception("file does not exist");
        }

		/// <summary>
		/// Besides answering, an entry past its expiry is set to Invalidated, which notifies its
		/// observers and can make CrossPromoRequest re-dispatch; the entry stays cached and the
		/// method still returns true. Expiry is compared in local time, as CachePromotionRequest
		/// sets it.
		/// </summary>
		public static bool HasDispatchedPromotionRequest ( this ZalnoviaPromo zalnoviaPromo, PromotionContext withContext, string andTag ) {
			var dispatchCache = ElteRex_Private.Containers.dispatchCache;
			string promotionRequestName = PromotionRequestNameBuilder.BuildPromotionRequestName(withContext, andTag);
			bool isCached = dispatchCache.ContainsKey(promotionRequestName);

			if (isCached) {
				CachedPromotionRequest cachedPromoRequest = dispatchCache[promotionRequestName];
				// Expired requests are invalidated so they get refreshed
				if (DateTime.Now > cachedPromoRequest.ExpirationDate) {
					cachedPromoRequest.Request._SetState(PromotionRequestState.Invalidated);
				}
			}
			return isCached;
		}

		public static PromotionRequest GetDispatchedPromotionRequest ( this ZalnoviaPromo zalnoviaPromo, PromotionContext withContext, string andTag ) {
			var dispatchCache = ElteRex_Private.Containers.dispatchCache;
			if (!zalnoviaPromo.HasDispatchedPromotionRequest(withContext, andTag)) {
				throw new Exception();
			}
			string promotionRequestName = PromotionRequestNameBuilder.BuildPromotionRequestName(withContext, andTag);
			return dispatchCache[promotionRequestName].Request;
		}

		public static PromotionRequest CreatePromotionRequest ( this ZalnoviaPromo zalnoviaPromo, PromotionContext ofContext, string withTag ) {
			
			// Starts in Idle with a null response and is not added to the cache here.
			var request = new PromotionRequest ( ofContext, withTag );
			return request;
		}

		private static void CachePromotionRequest ( this ZalnoviaPromo zalnoviaPromo, PromotionRequest request, TimeSpan forDuration ) {
            var dispatchCache = ElteRex_Private.Containers.dispatchCache;

            string promotionRequestName = PromotionRequestNameBuilder.BuildPromotionRequestName(request);
            // Dictionary.Add throws on a duplicate key, so DispatchPromotionRequest removes any
            // existing entry first. Dispatching at 12:00 with one hour gives an expiry of 13:00.
            dispatchCache.Add (promotionRequestName, new CachedPromotionRequest (request, DateTime.Now + forDuration));
		}

		private static void RemovePromotionRequestFromCache ( this ZalnoviaPromo zalnoviaPromo, PromotionRequest request ) {
			var dispatchCache = ElteRex_Private.Containers.dispatchCache;
			string promotionRequestName = PromotionRequestNameBuilder.BuildPromotionRequestName(request);
			// Removing a missing key does nothing.
			dispatchCache.Remove ( promotionRequestName );
		}

		/// <summary>
		/// Keys are the context's enum name, a bar and the tag: Boot with tag "main" gives
		/// "Boot|main". A null tag concatenates as empty, giving "Boot|", the same key as an empty
		/// tag.
		/// </summary>
		static class PromotionRequestNameBuilder {
			public static string BuildPromotionRequestName(PromotionRequest forRequest)
			{
				return BuildPromotionRequestName(forRequest.Context, forRequest.Tag);
			}
            
			public static string BuildPromotionRequestName(PromotionContext forContext, string withTag)
			{
				return Enum.GetName(typeof(PromotionContext), forContext) + "|" + withTag;
			}
		}

        /// <summary>
        /// Changes only the state of matching requests; entries stay in the cache, and since the
        /// dictionary itself is not modified the loop is not disturbed.
        /// </summary>
        public static void InvalidatePromotionRequests ( this ZalnoviaPromo zalnoviaPromo, PromotionRequestState[] withStatesBeing ) {
			Dictionary<string, CachedPromotionRequest> dispatchCache = ElteRex_Private.Containers.dispatchCache;

			foreach (var cachedPromoRequest in dispatchCache.Values) 
            {
                if (withStatesBeing.Contains ( cachedPromoRequest.Request.State) )
                {
                    cachedPromoRequest.Request._SetState ( PromotionRequestState.Invalidated );
                }
            }
        }

		public static void MarkPromotionRequestConsumed ( this ZalnoviaPromo zalnoviaPromo, PromotionRequest request ) {
			request._SetState (PromotionRequestState.Consumed);
		}
        #endregion

        #region Request handling

        /// <summary>
        /// Dispatches a promotion request, replacing any that already exists in the cache / in flight. 
        /// 
        /// If there is already a request in flight for the same asset being asked for, the request is added to its responders.
        /// </summary>
		public static void DispatchPromotionRequest ( this ZalnoviaPromo zalnoviaPromo,  PromotionRequest request, TimeSpan andRemainValidFor ) {
			// Entries live from the creation of an AssetRequest until its onComplete removes them;
			// the handler below captures this dictionary.
			Dictionary<string, AssetRequest> activeByteRequests = ElteRex_Private.Containers.activeAssetRequests;

            // The check may first mark an expired entry Invalidated, which observers see before
            // the state is overwritten with Dispatched below.
            if ( zalnoviaPromo.HasDispatchedPromotionRequest (request.Context, request.Tag) ) 
            {
				zalnoviaPromo.RemovePromotionRequestFromCache(request);
            }
            // A cache saved to disk while this is in flight records it as Dispatched, which
            // InitCrossPromo invalidates on the next launch.
            request._SetState ( PromotionRequestState.Dispatched );
            request._SetResponseObject ( null );
            zalnoviaPromo.CachePromotionRequest (request, andRemainValidFor);

            // Outcomes: a failed call gives ReturnedFailure and a complete request; success with
            // no promotion gives ReturnedSuccess, complete, null response; success with a
            // promotion gives AwaitingResponse, incomplete, until the AssetRequest reports.
            Action<bool, GetPromotionResponse> promotionResponseReceivedHandler = (bool success, GetPromotionResponse result) => {

				// A promotion completes the request only once its asset request has (AssetRequest notifies it).
				request.RequestComplete = !success || result == null;
                if ( success ) 
                {
                    request._SetResponseObject ( result );
                    // The response is stored before the state changes, so an observer reacting to
                    // the new state can already read it.
                    request._SetState ( result != null ? PromotionRequestState.AwaitingResponse : PromotionRequestState.ReturnedSuccess );

                    if ( result != null ) {
                        Promotion promotion = result.promotion;
                        PromotionAssetType promotionAssetType = promotion.ComputeAssetType();

                        // The raw asset URL is the key, so promotions pointing at the same URL
                        // share one download.
                        string assetRequestKey = promotion.assetUrl;

                        // Decide what to do if there's an aset request in flight
                        bool assetRequestInFlight = activeByteRequests.ContainsKey(assetRequestKey);
                        AssetRequest requestAssetRequest = null;
                        IEnumerator startAssetCoroutine = null;// the thing that will actually download the asset

                        // Removing the entry lets the next dispatch for this URL start a fresh
                        // asset request.
                        Action<AssetRequest> requestComplete = (AssetRequest _) => 
                        {
                            // Remove from queue
                            activeByteRequests.Remove(assetRequestKey);
                        };

                        if (assetRequestInFlight)
                        {
                            // A request joining an in-flight asset request starts nothing; it
                            // completes when that request notifies its responders.
                            requestAssetRequest = activeByteRequests[assetRequestKey];
							requestAssetRequest.RequestResponders.Add(request);
							zalnoviaPromo.HPLog("DispatchPromotionRequest", "Appending to existing request " + promotion.assetUrl);
                        }
                        else
                        {
                            requestAssetRequest = new AssetRequest();
							requestAssetRequest.RequestResponders.Add(request);
							activeByteRequests.Add(assetRequestKey, requestAssetRequest);
							switch (promotionAssetType)
							{
								case PromotionAssetType.Image:
									// Images are downloaded and stored on disk with the
									// promotion's expected hash passed along; videos are only
									// prepared by the player.
									startAssetCoroutine = requestAssetRequest.StartImageRequest(assetRequestKey, promotion.GetAssetMD5(), requestComplete);
									break;
								case PromotionAssetType.Video:
									startAssetCoroutine = requestAssetRequest.StartVideoRequest(assetRequestKey, requestComplete);
									break;
								default:
									zalnoviaPromo.HPLog ("RequestDispatchCache", "Unknown promotion asset type for " + promotion.assetUrl);
									break;
							}
							if (startAssetCoroutine != null)
							{
								zalnoviaPromo.StartCoroutine(startAssetCoroutine);
							}
                        }
                    }
                    else {
                        zalnoviaPromo.HPLog ("RequestDispatchCache", "No promotion for request");
                    }
                }
                else {
                    request._SetResponseObject ( null );
                    request._SetState ( PromotionRequestState.ReturnedFailure );
                }
			};

            // Boot asks for a static image and Button for a video or image; both contexts share
            // the same response handler.
            switch ( request.Context ) {
				case PromotionContext.Boot:
					zalnoviaPromo.GetStaticImagePromotion(false, promotionResponseReceivedHandler);
				break;
				case PromotionContext.Button:
					zalnoviaPromo.GetVideoOrImagePromotion(false, promotionResponseReceivedHandler);
				break;
            };
        }
        #endregion
    }
}

// Intermediate Container
namespace ElteRex.ElteRex_Private 
{
    /// <summary>
    /// Process-wide state for all ElteRexs methods; dispatchCache can be replaced wholesale on
    /// reload, so code holding the old dictionary would not see the new one.
    /// </summary>
    public static class Containers
    {
        /// <summary>
        /// Holds the struct's default until InitCrossPromo sets it.
        /// </summary>
        public static VideoCompabilityStruct videoCompatibilityTarget;

        public static Dictionary<string, CachedPromotionRequest> dispatchCache = new Dictionary<string, CachedPromotionRequest>();
        public static Dictionary<string, AssetRequest> activeAssetRequests = new Dictionary<string, AssetRequest>();

        // Shared, reused, so we're not gc'ing constantly
        public static Texture2D sharedPlayerRenderTexture;
    }

    public static class Helpers
    {
        public static string GetDirectoryForUrl( string url ) 
        {
            url = url.Replace("http://", string.Empty).Replace("https://", string.Empty);

            string path = Path.Combine(Application.persistentDataPath, url);
            // Path.Combine returns the second path alone when it is rooted, and ".." segments can
            // climb out, so the result is checked before use.
            EnsureInsideDirectory(Application.persistentDataPath, path);
            return path;
        }

        private static void EnsureInsideDirectory( string baseDirectory, string path )
        {
            // Both paths end with exactly one separator so the prefix test compares whole
            // segments: a base of "/data" does not accept "/data2/x". GetFullPath resolves ".."
            // first, so "host/../../x" is rejected.
            string root = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(root, StringComparison.Ordinal))
            {
                throw new ArgumentException("Asset URL resolves outside of the asset cache directory: " + path);
            }
        }
        public static string GetFullPathForUrl( string url ) 
        {
            url = url.Replace("http://", string.Empty).Replace("https://", string.Empty);
            // The file is always named asset inside the URL's directory, for example
            // persistentDataPath/host/img/a.png/asset.
            string path = Path.Combine(Helpers.GetDirectoryForUrl ( url ), "asset");
            return path;
        }
    }
}
#endregion
