/*
 * Sends tournament requests to the game server and hands each reply back through a dictionary the
 * caller owns. Every method is a coroutine. When the player is logged in, it starts one
 * Game.NetworkRequest and then yields frame by frame until the success or error callback clears a
 * local flag. On success, every key of the server reply is copied into response. On error, the
 * method logs and stores errorCode and errormessage instead. When logged out, nothing is added to
 * response.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All eight methods share one shape, so a change to the waiting or error convention has to be
/// repeated in each of them.
/// </summary>
class RestMPNetworkInterface : IMPNetworkInterface {
    /// <summary>
    /// Sends null arguments to the sync endpoint and merges the reply's keys into response. When
    /// logged out, it only yields once and leaves response untouched.
    /// </summary>
    public IEnumerator sync(IDictionary<string, object> response) {
        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn) {
            // Both callbacks capture this flag and the loop below polls it. Every path that ends
            // the request must clear it, or the coroutine keeps waiting.
            bool submitting = true;
            Game.NetworkRequest("api/tournament/sync", null, delegate (IDictionary<string, object> executeResponse) {
                foreach (KeyValuePair<string, object>  entry in executeResponse) {
                    // response should arrive without these keys, because for a Dictionary, Add
                    // throws on a key that is already present.
                    response.Add(entry.Key, entry.Value);
                }
                submitting = false;
            }, delegate (int error, string errorResponse) {
                Debug.LogError("Error syncing to server " + error + ": " + errorResponse);
                // Errors are reported in-band: a caller tells failure from success by the presence
                // of errorCode, which holds the int status given to the error callback.
                response.Add("errorCode", error);
                response.Add("errormessage", errorResponse);
                submitting = false;
            });
            // When run as a Unity coroutine, each yield null waits one frame; the request itself
            // progresses outside this loop.
            while (submitting) {
                yield return null;
            }
        }
        // Reached on both the logged-in and logged-out paths, so the coroutine always yields once
        // more before finishing.
        yield return null;
    }

    /// <summary>
    /// Forwards the caller's args unchanged to the refresh-opponent endpoint; result and error
    /// handling match sync.
    /// </summary>
    public IEnumerator refreshOpponent(IDictionary<string, object> args, IDictionary<string, object> response) {
        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn) {
            bool submitting = true;
            Game.NetworkRequest("api/game/tournament/refreshopponent", args, delegate (IDictionary<string, object> executeResponse) {
                foreach (KeyValuePair<string, object> entry in executeResponse) {
                    response.Add(entry.Key, entry.Value);
                }
                submitting = false;
            }, delegate (int error, string errorResponse) {
                Debug.LogError("Error refreshing opponent from server " + error + ": " + errorResponse);
                response.Add("errorCode", error);
                response.Add("errormessage", errorResponse);
                submitting = false;
            });
            while (submitting) {
                yield return null;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Same request-and-wait pattern as refreshOpponent, posting args to the start-race endpoint.
    /// </summary>
    public IEnumerator startRace(IDictionary<string, object> args, IDictionary<string, object> response) {
        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn) {
            bool submitting = true;
            Game.NetworkRequest("api/game/tournament/startrace", args, delegate (IDictionary<string, object> executeResponse) {
                foreach (KeyValuePair<string, object> entry in executeResponse) {
                    response.Add(entry.Key, entry.Value);
                }
                submitting = false;
            }, delegate (int error, string errorResponse) {
                Debug.LogError("Error starting race on server " + error + ": " + errorResponse);
                response.Add("errorCode", error);
                response.Add("errormessage", errorResponse);
                submitting = false;
            });
            while (submitting) {
                yield return null;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Posts args to the end-race endpoint; the path's mixed casing is sent exactly as written.
    /// </summary>
    public IEnumerator endRace(IDictionary<string, object> args, IDictionary<string, object> response) {
        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn) {
            bool submitting = true;
            Game.NetworkRequest("api/game/tournament/endRace", args, delegate (IDictionary<string, object> executeResponse) {
                foreach (KeyValuePair<string, object> entry in executeResponse) {
                    response.Add(entry.Key, entry.Value);
                }
                submitting = false;
            }, delegate (int error, string errorResponse) {
                Debug.LogError("Error ending race on server " + error + ": " + errorResponse);
                response.Add("errorCode", error);
                response.Add("errormessage", errorResponse);
                submitting = false;
            });
            while (submitting) {
                yield return null;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Posts args to the claim-reward endpoint and merges the reply into response.
    /// </summary>
    public IEnumerator claimReward(IDictionary<string, object> args, IDictionary<string, object> response) {
        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn) {
            bool submitting = true;
            Game.NetworkRequest("api/game/tournament/claimReward", args, delegate (IDictionary<string, object> executeResponse) {
                foreach (KeyValuePair<string, object> entry in executeResponse) {
                    response.Add(entry.Key, entry.Value);
                }
                submitting = false;
            }, delegate (int error, string errorResponse) {
                Debug.LogError("Error claiming reward from server " + error + ": " + errorResponse);
                response.Add("errorCode", error);
                response.Add("errormessage", errorResponse);
                submitting = false;
            });
            while (submitting) {
                yield return null;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Posts args to the vehicle-cooldown endpoint; an error is logged and stored under the same
    /// two keys as in the other methods.
    /// </summary>
    public IEnumerator removeVehicleCooldown(IDictionary<string, object> args, IDictionary<string, object> response) {
        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn) {
            bool submitting = true;
            Game.NetworkRequest("api/game/tournament/removevehiclecooldown", args, delegate (IDictionary<string, object> executeResponse) {
                foreach (KeyValuePair<string, object> entry in executeResponse) {
                    response.Add(entry.Key, entry.Value);
                }
                submitting = false;
            }, delegate (int error, string errorResponse) {
                Debug.LogError("Error removing vehicle cooldown on server " + error + ": " + errorResponse);
                response.Add("errorCode", error);
                response.Add("errormessage", errorResponse);
                submitting = false;
            });
            while (submitting) {
                yield return null;
            }
        }
        yield return null;
    }

    public IEnumerator claimFreeStamina(IDictionary<string, object> response) {
        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn) {
            bool submitting = true;
            // Unlike sync and syncStatus, which pass null, this call sends a new empty dictionary
            // as its arguments.
            Game.NetworkRequest("api/game/tournament/claimFreeStamina", new Dictionary<string, object>(), delegate (IDictionary<string, object> executeResponse) {
                foreach (KeyValuePair<string, object> entry in executeResponse) {
                    response.Add(entry.Key, entry.Value);
                }
                submitting = false;
            }, delegate (int error, string errorResponse) {
                Debug.LogError("Error claiming free stamina on server " + error + ": " + errorResponse);
                response.Add("errorCode", error);
                response.Add("errormessage", errorResponse);
                submitting = false;
            });
            while (submitting) {
                yield return null;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Reads status from the api/tournament prefix rather than api/game/tournament, the same prefix
    /// sync uses.
    /// </summary>
    public IEnumerator syncStatus(IDictionary<string, object> response) {
        if (ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn) {
            bool submitting = true;
            Game.NetworkRequest("api/tournament/tournamentStatus", null, delegate (IDictionary<string, object> executeResponse) {
                foreach (KeyValuePair<string, object> entry in executeResponse) {
                    response.Add(entry.Key, entry.Value);
                }
                submitting = false;
            }, delegate (int error, string errorResponse) {
                Debug.LogError("Error syncing multiplayer status from server " + error + ": " + errorResponse);
                response.Add("errorCode", error);
                response.Add("errormessage", errorResponse);
                submitting = false;
            }, false, 0);
            while (submitting) {
                yield return null;
            }
        }
        yield return null;
    }
}
