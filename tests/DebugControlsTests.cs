/*
 * Runs the real game with two argument lists and checks two debug keys. The exit chord writes the
 * save and leaves the program running, and R loads a fresh level whose clocks are numbered again
 * from zero.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Xunit;
using ClockApp;
using ClockClasses;

public class DebugControlsTests
{
	[Fact]
	public void RealGameDebugExitReturnsToTheTitleAndWritesTheSave()
	{
		using (ClockMain game = ClockRun.Start("test", "True", "True", "False", "True", "True"))
		{
			Assert.Equal(MidGame.LOAD_STATE.FINE, game.loadState);
			string savePath = SaveAndSwitchesTests.SavePath();
			// The save is deleted first, so its existence afterwards shows that the chord wrote
			// it.
			File.Delete(savePath);
			// LB+RB+Back on the keyboard.
			ClockRun.Press(game, Keys.Q, Keys.E, Keys.Escape);
			Assert.True(File.Exists(savePath));
			Assert.False(LowGame.programExiting);
		}
	}

	[Fact]
	public void RReloadsTheLevelWithItsClocksNumberedAfresh()
	{
		using (ClockMain game = ClockRun.Start("test", "False", "True", "False", "True", "True"))
		{
			Level first = game.actionLevel;
			ClockRun.Press(game, Keys.R);

			Assert.NotSame(first, game.actionLevel);
			var clocks = ClockRun.FindAll<ClockObj>(game).Where(clock => clock.IsProperIndex);
			// The focus indices must be exactly 0 to n-1, with no gap and no repeat; for example,
			// three clocks give 0, 1 and 2.
			Assert.Equal(Enumerable.Range(0, clocks.Count()), clocks.Select(clock => clock.FocusIndex).OrderBy(index => index));
			Assert.Contains(ClockRun.Find<ClockMonitor>(game).CurrentClock, clocks);
		}
	}
}
