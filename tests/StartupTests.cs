using System;
using System.Reflection;
using Xunit;
using ClockApp;

public class StartupTests
{
	static T Find<T>(ClockMain game) where T : ClockClasses.GameObj
	{
		T found = null;
		ClockClasses.GameObj.RecursiveCall(game.actionLevel.GameObjList.ObjStart, obj => { if (found == null && obj is T) found = (T)obj; });
		return found;
	}

	[Fact]
	public void StartsToTheTestLevelAndTheDigitalClockShowsTheTime()
	{
		using (ClockMain game = ClockRun.Start())
		{
			Assert.Equal(MidGame.LOAD_STATE.TEST_LEVEL_LOAD_PREP, game.loadState);
			ClockClasses.DigitalClock clock = Find<ClockClasses.DigitalClock>(game);
			Assert.NotNull(clock);

			ClockRun.Frames(game, 3);
			DateTime now = DateTime.Now;
			DateTime shown = (DateTime)typeof(ClockObj).GetField("currTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(clock);
			Assert.True(Math.Abs((now - shown).TotalSeconds) < 2);
			string hour = (string)typeof(ClockClasses.DigitalClock).GetMethod("Get12Str", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(clock, new object[] { shown.Hour });
			Assert.Equal((now.Hour % 12 == 0 ? 12 : now.Hour % 12).ToString().PadLeft(2), hour);
			Assert.Equal(now.Minute, shown.Minute);
		}
	}
}
