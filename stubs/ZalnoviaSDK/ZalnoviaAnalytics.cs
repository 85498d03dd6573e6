// Stand-in for ZalnoviaAnalytics (the maker's SDK: analytics and A/B tests): events are recorded nowhere; an A/B test attribute answers its default until a test gives the A/B data.
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Analytics that send nothing. The A/B test data comes only from a test, through
/// <see cref="ReceiveABTestData"/>; until then each attribute answers the default that its caller gives.
/// </summary>
public class ZalnoviaAnalytics : ZalnoviaService<ZalnoviaAnalytics>
{
	public enum EAnalyticsProvider
	{
		k_eNone,
		k_eFuse,
		k_eAll
	}

	private static Dictionary<string, object> s_abTestAttributes = new Dictionary<string, object>();

	public event Action ABTestDataReceived;

	/// <summary>
	/// The A/B test data arrives (as the analytics server would send it): the attributes replace the
	/// ones before, and the live service's listeners are told.
	/// </summary>
	public static void ReceiveABTestData(IDictionary<string, object> attributes)
	{
		s_abTestAttributes = new Dictionary<string, object>(attributes);
		ZalnoviaAnalytics analytics = Live;
		if (analytics != null && analytics.ABTestDataReceived != null)
		{
			analytics.ABTestDataReceived();
		}
	}

	public static string GetABTestAttributeString(string name, string defaultValue, EAnalyticsProvider provider = EAnalyticsProvider.k_eAll)
	{
		object value;
		return s_abTestAttributes.TryGetValue(name, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
	}

	public static bool GetABTestAttributeBool(string name, bool defaultValue, EAnalyticsProvider provider = EAnalyticsProvider.k_eAll)
	{
		object value;
		return s_abTestAttributes.TryGetValue(name, out value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
	}

	public static int GetABTestAttributeInt(string name, int defaultValue, EAnalyticsProvider provider = EAnalyticsProvider.k_eAll)
	{
		object value;
		return s_abTestAttributes.TryGetValue(name, out value) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
	}

	public static float GetABTestAttributeFloat(string name, float defaultValue, EAnalyticsProvider provider = EAnalyticsProvider.k_eAll)
	{
		object value;
		return s_abTestAttributes.TryGetValue(name, out value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;
	}

	// Recorded nowhere. The session's start brings the A/B data that a test has given, as the server answers a session's start.
	public static void StartSession()
	{
		ZalnoviaAnalytics analytics = Live;
		if (s_abTestAttributes.Count > 0 && analytics != null && analytics.ABTestDataReceived != null)
		{
			analytics.ABTestDataReceived();
		}
	}

	// No notifications come from the analytics providers.
	public static void DisplayNotifications(EAnalyticsProvider provider)
	{
	}

	// Recorded nowhere.
	public static void Log(string eventName, Dictionary<string, string> parameters, EAnalyticsProvider provider)
	{
	}

	// Recorded nowhere.
	public void SetCrashlyticUserDetails(string userId, string email, string userName)
	{
	}

	// No attribution provider to start.
	public void InitAttribution()
	{
	}
}
