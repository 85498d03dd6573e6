/*
 * Tests parsing of server time stamps with milliseconds into DateTime, and the three countdown
 * formats built from a span or a pair of times. It also checks how past spans, empty stamps and
 * malformed stamps are handled.
 */
using System;
using Xunit;

/// <summary>The server's time stamps and the countdown strings built from them.</summary>
public class TimeUtilsTests : SceneTest
{
	[Fact]
	public void ParsesTheServersTimeAndBuildsTheCountdowns()
	{
		DateTime now = TimeUtils.ParseJavaScriptISODateTimeString("2024-03-05T14:07:09.250Z");
		Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9, 250), now);

		// Only the two largest units are kept: 1 day 3 h 20 m 5 s shows as "1d 3h", and the
		// minutes and seconds are dropped.
		Assert.Equal("1d 3h", TimeUtils.BuildTimeString(now, now + new TimeSpan(1, 3, 20, 5), "d", "h", "m", "s"));
		Assert.Equal("3h 20m", TimeUtils.BuildTimeString(new TimeSpan(3, 20, 5), "d", "h", "m", "s"));
		Assert.Equal("20m 5s", TimeUtils.BuildTimeString(new TimeSpan(0, 20, 5), "d", "h", "m", "s"));
		Assert.Equal("5s", TimeUtils.BuildTimeString(new TimeSpan(0, 0, 5), "d", "h", "m", "s"));
		// With no days, the short form has three fields (1 h 5 m 9 s gives 01:05:09); with days it
		// has four.
		Assert.Equal("01:05:09", TimeUtils.BuildShortTimeString(now, now + new TimeSpan(1, 5, 9)));
		Assert.Equal("02:03:04:05", TimeUtils.BuildShortTimeString(new TimeSpan(2, 3, 4, 5)));
		// Each field is padded to two digits; with days shown the seconds drop out, and without
		// days only minutes and seconds appear.
		Assert.Equal("02D 04H 07M", TimeUtils.BuildShortTimeRemainingString(new TimeSpan(2, 4, 7, 30)));
		Assert.Equal("07M 30S", TimeUtils.BuildShortTimeRemainingString(new TimeSpan(0, 7, 30)));
	}

	[Fact]
	public void PastTimesShowZeroAndBadStampsAreRefused()
	{
		DateTime now = new DateTime(2024, 3, 5);
		Assert.Equal("0s", TimeUtils.BuildTimeString(now, now.AddMinutes(-3), "d", "h", "m", "s"));
		Assert.Equal("0", TimeUtils.BuildShortTimeString(now, now));
		Assert.Equal("0", TimeUtils.BuildShortTimeRemainingString(TimeSpan.FromSeconds(-1)));
		// An empty stamp gives the default DateTime rather than throwing, while a stamp with a
		// space and no Z throws FormatException.
		Assert.Equal(default(DateTime), TimeUtils.ParseJavaScriptISODateTimeString(""));
		Assert.Throws<FormatException>(() => TimeUtils.ParseJavaScriptISODateTimeString("2024-03-05 14:07:09"));
	}
}
