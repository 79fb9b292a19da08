using System;
using System.Reflection;
using Xunit;
using ClockApp;

public class StartupTests
{
	[Fact]
	public void StartsToTheTestLevelAndTheDigitalClockShowsTheTime()
	{
		using (ClockMain game = ClockRun.Start())
		{
			Assert.Equal(MidGame.LOAD_STATE.TEST_LEVEL_LOAD_PREP, game.loadState);
			ClockClasses.DigitalClock clock = ClockRun.Find<ClockClasses.DigitalClock>(game);
			ClockRun.Focus(game, clock);

			DateTime now = DateTime.Now;
			DateTime shown = (DateTime)ClockRun.Field(clock, "currTime");
			Assert.True(Math.Abs((now - shown).TotalSeconds) < 2);
			string hour = (string)typeof(ClockClasses.DigitalClock).GetMethod("Get12Str", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(clock, new object[] { shown.Hour });
			Assert.Equal((shown.Hour % 12 == 0 ? 12 : shown.Hour % 12).ToString().PadLeft(2), hour);
			Assert.Equal(now.Minute, shown.Minute);
		}
	}
}
