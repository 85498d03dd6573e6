using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class ZalnoviaGiftCodes : ZalnoviaSingleton<ZalnoviaGiftCodes>
{
	#region Constants and Enumeration
	/// <summary>
	/// Constant for the max number of gift codes available.
	/// </summary>
	private const int m_nMaxGiftCodes = 10;

	/// <summary>
	/// Prefrefs key to say a hit has been rewarded.
	/// </summary>
	private const string m_sCodeUsedKey = "GiftCodeUsed_";
	#endregion
	
	#region Event Delegates
	public static Action<string,string> GiftCodeRedeemed;
	#endregion
	
	#region Members	
	/// <summary>
	/// The storage object for the gift codes.
	/// </summary>
	private Dictionary<string, GiftCode> m_giftCodes;
	#endregion
	
	#region Initialisation Methods
	// Use this for initialization
	void Awake () 
	{
		m_giftCodes = new Dictionary<string,GiftCode>();
		
		// This re-runs setup each time A/B test data arrives, so server codes can be added or
		// updated after Awake. The handler is never removed in OnDestroy.
		ZalnoviaAnalytics.Get.ABTestDataReceived += SetupGiftCodes;
		SetupGiftCodes();
	}
	
	void OnDestroy()
	{
		m_giftCodes.Clear ();
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Gets the gift code. Used mainly by the debug menu
	/// </summary>
	/// <returns>
	/// The gift code, or null.
	/// </returns>
	/// <param name='sCode'>
	/// S code.
	/// </param>
	public GiftCode GetGiftCode (string sCode) 
	{
		if (!m_giftCodes.ContainsKey(sCode))
		{
		    return null;
		}

		return m_giftCodes[sCode];
	}

	/// <summary>
	/// Determines if  gift code is redeemable.
	/// </summary>
	/// <returns>
	/// <c>true</c> if  gift code redeemable; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='sCode'>
	/// S code.
	/// </param>
	public bool IsGiftCodeRedeemable (string sCode) 
	{
		if (!m_giftCodes.ContainsKey(sCode))
		{
			return false;
		}

		GiftCode gift = m_giftCodes[sCode];
	
		if (gift.m_bActive == false)
		{
			return false;
		}

		if (gift.m_bUsed == true)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Redeems the gift code.
	/// </summary>
	/// <returns>
	/// The gift code.
	/// </returns>
	/// <param name='sCode'>
	/// S code.
	/// </param>
	public bool RedeemGiftCode (string sCode) 
	{
		if (!m_giftCodes.ContainsKey(sCode))
		{
			return false;
		}
		GiftCode gift = m_giftCodes[sCode];
		if (gift.m_bActive == false)
		{
			return false;
		}

		if (gift.m_bUsed == true)
		{
			return false;
		}

		// Tell the world about a redeemed code!		
		if (GiftCodeRedeemed != null)
		{
			// Listeners fire before the code is marked used. A listener that redeems the same code
			// again gets it rewarded twice.
			GiftCodeRedeemed(sCode, gift.m_sGift);
		}

		gift.m_bUsed = true;
		// The used flag is persisted under GiftCodeUsed_<code>, so redemption survives restarts.
		// AddGiftCode reads it back.
		ZalnoviaPlayerPrefs.SetInt(m_sCodeUsedKey + sCode, 1, true);
		ZalnoviaCore.DebugLog ("ZalnoviaGiftCodes: gift code redeemed: " + sCode + " => " + gift.m_sGift);
		return true;
	}

	/// <summary>
	/// Adds the gift code meaning the gift is stored for all hit codes that appear in the server.
	/// </summary>
	/// <returns>
	/// <c>true</c>, if gift code was successfully added, <c>false</c> otherwise.
	/// </returns>
	/// <param name='sCode'>
	/// S code of the hit.
	/// </param>
	/// <param name='sGift'>
	/// string description of the gift. We assume a prefix explains what the gift is!.
	/// </param>
	public bool AddGiftCode (string sCode, string sGift, bool bActive)
	{
		if (sCode == null || sGift == null)
		{
			return false;
		}

		GiftCode gift = null;
		
		if (!m_giftCodes.ContainsKey(sCode))
		{
			gift = new GiftCode();
			m_giftCodes.Add(sCode, gift);
		}
		else 
		{
			gift = m_giftCodes[sCode];
		}

		gift.m_sCode = sCode;
		gift.m_sGift = sGift;

		gift.m_bActive = bActive;
		
		// This only ever sets used to true. A code already marked used in memory stays used even
		// when the stored flag is cleared.
		if (ZalnoviaPlayerPrefs.GetInt(m_sCodeUsedKey + sCode, 0, true) == 1)
		{
			gift.m_bUsed = true;
		}

		ZalnoviaCore.DebugLog ("ZalnoviaGiftCodes: gift code added: " + sCode + " => " + sGift + " " + (!bActive? "[inactive]" : "[active]") + " " + (!gift.m_bUsed? "[unused]" : "[used]"));
	    return true;		
	}
	#endregion

	#region AB test details
	[Serializable]
	public class GiftCode
	{
		public string m_sCode = "ABCD";
		public string m_sGift = "none";
		public bool m_bActive = false;
		public bool m_bUsed = false;
	}
	#endregion

	#region Private Setup
	
	/// <summary>
	/// Sets up the gift codes ready for hits. The server side codes should be loaded yah!
	/// </summary>
	private void SetupGiftCodes()
	{
		// Server slots GiftCode0 to GiftCode9 are read; a missing slot is skipped rather than
		// ending the scan.
		for (int lb=0; lb<m_nMaxGiftCodes; ++lb)
		{
			string sNextCode = ZalnoviaAnalytics.GetABTestAttributeString("GiftCode" + lb + "_Code", null);

			if (sNextCode != null)
			{
				string sNextGift = ZalnoviaAnalytics.GetABTestAttributeString("GiftCode" + lb + "_Gift", null);
				bool bNextActive = ZalnoviaAnalytics.GetABTestAttributeBool("GiftCode" + lb + "_Active", true);

				// A null gift name makes AddGiftCode reject the code, so a code without a _Gift
				// attribute is ignored.
				AddGiftCode(sNextCode, sNextGift, bNextActive);
			}
		}
	}
	#endregion
	
	#region Private Hashing
	public string CalculateMD5Hash(string input)
	{
		// step 1, calculate MD5 hash from input
		MD5 md5 = System.Security.Cryptography.MD5.Create();
		// ASCII encoding turns non-ASCII characters into '?' before hashing, so different inputs
		// can give the same hash.
		byte[] inputBytes = Encoding.ASCII.GetBytes(input);
		byte[] hash = md5.ComputeHash(inputBytes);
		
		// step 2, convert byte array to hex string
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < hash.Length; i++)
		{
			// "x2" gives two lower-case hex digits per byte: 32 characters for MD5.
			sb.Append(hash[i].ToString("x2"));
		}
		return sb.ToString();
	}
	
	#endregion
}
