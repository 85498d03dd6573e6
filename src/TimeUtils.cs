// Utilities class for dealing with Date and Time
public sealed class TimeUtils {
	/// <summary>
	/// The quoted T and Z are matched as literal characters, and milliseconds must be exactly three
	/// digits.
	/// </summary>
	public const string JavaScriptISOTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

	/// <summary>
	/// Null or empty input gives default(DateTime); any other string not in exactly this format
	/// makes ParseExact throw FormatException. Because Z is matched literally, no UTC conversion is
	/// applied and the result's Kind is Unspecified.
	/// </summary>
	public static System.DateTime ParseJavaScriptISODateTimeString(string javaScriptISODateTimeString) {
		if (string.IsNullOrEmpty(javaScriptISODateTimeString)) {
			return default(System.DateTime);
		}
		return System.DateTime.ParseExact(javaScriptISODateTimeString, JavaScriptISOTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
	}

	public static string BuildTimeString(System.DateTime utcNow, System.DateTime utcComparison, string dayLabel, string hourLabel, string minuteLabel, string secondLabel) {
		// The span is comparison minus now, so a comparison already in the past falls through to
		// the zero text.
		return TimeUtils.BuildTimeString(utcComparison.Subtract(utcNow), dayLabel, hourLabel, minuteLabel, secondLabel);
	}

	/// <summary>
	/// Shows the two largest units from the largest non-zero one; 1 day 3h 20m with labels "d" and
	/// "h" gives "1d 3h". Zero or negative spans, and spans under a second, give "0" plus the
	/// second label.
	/// </summary>
	public static string BuildTimeString(System.TimeSpan utcTimeSpan, string localisedDayLabel, string localisedHourLabel, string localisedMinuteLabel, string localisedSecondLabel) {
		var timeString = string.Format("0{0}", localisedSecondLabel);
		if (utcTimeSpan > System.TimeSpan.Zero) {
			if (utcTimeSpan.Days > 0) {
				timeString = string.Format("{0}{1} {2}{3}", utcTimeSpan.Days, localisedDayLabel, utcTimeSpan.Hours, localisedHourLabel);
			} else if (utcTimeSpan.Hours > 0) {
				timeString = string.Format("{0}{1} {2}{3}", utcTimeSpan.Hours, localisedHourLabel, utcTimeSpan.Minutes, localisedMinuteLabel);
			} else if (utcTimeSpan.Minutes > 0) {
				timeString = string.Format("{0}{1} {2}{3}", utcTimeSpan.Minutes, localisedMinuteLabel, utcTimeSpan.Seconds, localisedSecondLabel);
			} else {
				timeString = string.Format("{0}{1}", utcTimeSpan.Seconds, localisedSecondLabel);
			}
		}
		return timeString;
	}

	public static string BuildShortTimeString(System.DateTime utcNow, System.DateTime utcComparison) {
		return TimeUtils.BuildShortTimeString(utcComparison.Subtract(utcNow));
	}

	public static string BuildShortTimeString(System.TimeSpan utcTimeSpan) {
		var timeString = "0";
		if (utcTimeSpan > System.TimeSpan.Zero) {
			if (utcTimeSpan.Days > 0) {
				// D2 pads each field to at least two digits, so 2h 5m 9s gives "02:05:09"; a
				// non-positive span gives an unpadded "0".
				timeString = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", utcTimeSpan.Days, utcTimeSpan.Hours, utcTimeSpan.Minutes, utcTimeSpan.Seconds);
			} else if (utcTimeSpan.Hours > 0) {
				timeString = string.Format("{0:D2}:{1:D2}:{2:D2}", utcTimeSpan.Hours, utcTimeSpan.Minutes, utcTimeSpan.Seconds);
			} else if (utcTimeSpan.Minutes > 0) {
				timeString = string.Format("{0:D2}:{1:D2}", utcTimeSpan.Minutes, utcTimeSpan.Seconds);
			} else {
				timeString = string.Format("{0:D2}", utcTimeSpan.Seconds);
			}
		}
		return timeString;
	}

	public static string BuildShortTimeRemainingString(System.TimeSpan utcTimeSpan) {
		var timeString = "0";
		if (utcTimeSpan > System.TimeSpan.Zero) {
			if (utcTimeSpan.Days > 0) {
				// Only the day form drops seconds; 1 day 2h 3m gives "01D 02H 03M".
				timeString = string.Format("{0:D2}D {1:D2}H {2:D2}M", utcTimeSpan.Days, utcTimeSpan.Hours, utcTimeSpan.Minutes);
			} else if (utcTimeSpan.Hours > 0) {
				timeString = string.Format("{0:D2}H {1:D2}M {2:D2}S", utcTimeSpan.Hours, utcTimeSpan.Minutes, utcTimeSpan.Seconds);
			} else if (utcTimeSpan.Minutes > 0) {
				timeString = string.Format("{0:D2}M {1:D2}S", utcTimeSpan.Minutes, utcTimeSpan.Seconds);
			} else {
				timeString = string.Format("{0:D2}S", utcTimeSpan.Seconds);
			}
		}
		return timeString;
	}
}
