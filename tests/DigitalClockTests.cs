/*
 * Checks a digital clock's hour text through a subclass that exposes Get12Str. The assembly
 * attribute runs all tests one after another, since they share engine statics.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DigitalClockTests
{
	class HourDigital : ClockClasses.DigitalClock
	{
		public string Hour(int hour) { return Get12Str(hour); }
	}

	[Fact]
	public void TwelveHourFormFoldsAfternoonAndMidnight()
	{
		HourDigital clock = new HourDigital();
		Assert.Equal("12", clock.Hour(0));
		// In 12-hour form a one-digit hour is padded with a space, but 24-hour form gives "0"
		// unpadded.
		Assert.Equal(" 9", clock.Hour(9));
		Assert.Equal("12", clock.Hour(12));
		Assert.Equal(" 1", clock.Hour(13));
		Assert.Equal("11", clock.Hour(23));

		clock.TwentyFourHourClock = true;
		Assert.Equal("0", clock.Hour(0));
		Assert.Equal("13", clock.Hour(13));
	}
}
