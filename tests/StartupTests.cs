using System;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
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

	[Fact]
	public void AltEnterLeavesFullScreenAndASecondBringsItBackAtTheSameSize()
	{
		using (ClockMain game = ClockRun.Start())
		{
			// Every ApplyChanges asks for the device settings, so a size-change handler that runs
			// itself again asks without end; the count stops it with an exception instead.
			int asked = 0;
			game.graphics.PreparingDeviceSettings += (sender, e) => Assert.True(++asked < 10, "the device settings were asked for again and again");
			Viewport before = game.GraphicsDevice.Viewport;

			ClockRun.Press(game, Keys.LeftAlt, Keys.Enter);
			Assert.False(game.graphics.IsFullScreen);
			ClockRun.Press(game, Keys.LeftAlt, Keys.Enter);
			Assert.True(game.graphics.IsFullScreen);
			Assert.Equal(before.Bounds, game.GraphicsDevice.Viewport.Bounds);
		}
	}

	// Under Xvfb a frame can take well under a millisecond; start-up waits on these steps.
	[Fact]
	public void AFrameShorterThanAMillisecondStillAdvancesTime()
	{
		FrameTime frameTime = new FrameTime();
		frameTime.Update(new Microsoft.Xna.Framework.GameTime(TimeSpan.Zero, TimeSpan.FromTicks(5000)));
		Assert.Equal(0.5f, frameTime.GetStep());
	}
}
