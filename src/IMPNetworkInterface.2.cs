using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal interface IMPNetworkInterface {
	
	/// <summary>
	/// Each call writes its results into the caller's response dictionary and returns an enumerator
	/// to run as a coroutine.
	/// </summary>
	IEnumerator sync(IDictionary<string, object> response);
	
	IEnumerator refreshOpponent(IDictionary<string, object> args, IDictionary<string, object> response);
	
	IEnumerator startRace(IDictionary<string, object> args, IDictionary<string, object> response);
	
	IEnumerator endRace(IDictionary<string, object> args, IDictionary<string, object> response);
	
	IEnumerator claimReward(IDictionary<string, object> args, IDictionary<string, object> response);
	
	IEnumerator removeVehicleCooldown(IDictionary<string, object> args, IDictionary<string, object> response);
	
	IEnumerator claimFreeStamina(IDictionary<string, object> response);
	
	IEnumerator syncStatus(IDictionary<string, object> response);
	
}
