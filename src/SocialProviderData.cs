/*
 * Serializable settings for one social login provider, defaulting to Facebook's type, payload name
 * and prefs key.
 */
using System;
using UnityEngine;

[Serializable]
public class SocialProviderData
{
	public SocialProviderData()
	{
	}

	public ZalnoviaSocial.ESocialProvider m_type = ZalnoviaSocial.ESocialProvider.k_eFacebook;

	public string m_payloadType = "facebook";

	public string m_prefsKey = "IsFBAssociated";
}
