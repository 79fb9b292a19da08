/*
 * Integration tests that drive the loaded clock level from ClockLevelRun. They focus clocks, press
 * or hold keys, and advance frames through ClockRun, then read private fields by reflection. The
 * checks cover hand angles, digital display state, world-clock time zones, the hint menu, clock
 * switching with the camera, and the purchase nag. The last test sets Guide.IsTrialMode to false,
 * which is static state shared with anything that runs later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using ClockApp;
using ClockClasses;

public class ClockLevelTests : ClockLevelRun
{
	/// <summary>
	/// The angle is a fraction of a full turn, negated, plus the clock's tilt. For example, 15
	/// minutes is 0.25, which gives -π/2 + tilt.
	/// </summary>
	static float Turn(float fraction, float tilt)
	{
		return -fraction * MathHelper.TwoPi + tilt;
	}

	[Fact]
	public void HandClocksShowTheTimeAndTickWhenFocused()
	{
		// The world clock's sub-clocks are left out because the time-zone test checks them, and
		// six hand clocks must remain.
		List<HandClock> clocks = ClockRun.FindAll<HandClock>(game).FindAll(c => !(c is SubInternationalClock));
		Assert.Equal(6, clocks.Count);
		foreach (HandClock clock in clocks)
		{
			ClockRun.Focus(game, clock);
			DateTime time = (DateTime)ClockRun.Field(clock, "currTime");
			Assert.True(Math.Abs((DateTime.Now - time).TotalSeconds) < 2);
			float tilt = (float)ClockRun.Field(clock, "clockTiltAngle");
			// Hours past 12 wrap to the 12-hour dial: at 15:30:00, s = 0, m = 0.5 and h = (3 +
			// 0.5) / 12.
			float s = time.Second / 60f, m = (time.Minute + s) / 60f, h = ((time.Hour > 12 ? time.Hour - 12 : time.Hour) + m) / 12f;
			// A CatClock carries a second set of three hand joints, and i % 3 checks them against
			// the same hour, minute and second.
			int[] ids = clock is CatClock ? new[] { 7, 8, 9, 431, 432, 433 } : new[] { 7, 8, 9 };
			for (int i = 0; i < ids.Length; i++)
			{
				Assert.Equal(Turn(new[] { h, m, s }[i % 3], tilt), clock.GetJoint(ids[i]).Angle, 3);
			}
		}
		// The tick cue must play within 90 frames.
		Assert.True(ClockRun.CuePlays(game, "clockticksingle", 90));
	}

	[Fact]
	public void DigitalClocksShowTwelveHourTimeWithSecondsAndPmDot()
	{
		foreach (DigitalClock clock in ClockRun.FindAll<DigitalClock>(game))
		{
			ClockRun.Focus(game, clock);
			DateTime time = (DateTime)ClockRun.Field(clock, "currTime");
			Assert.Equal(time.Hour >= 12, (bool)ClockRun.Field(clock, "currPM"));
			Assert.False(clock.TwentyFourHourClock);
			Assert.Equal(!(clock is RadioDigital), clock.ShowSeconds);
			// The text colour vector is (0,1,0) for RadioDigital and (1,0,0) for every other
			// digital clock.
			Assert.Equal(clock is RadioDigital ? Vector3.UnitY : Vector3.UnitX, (Vector3)ClockRun.Field(clock, "textColor"));
		}
	}

	[Fact]
	public void InternationalClockShowsFourCitiesInTheirZones()
	{
		InternationalClock world = ClockRun.Find<InternationalClock>(game);
		ClockRun.Focus(game, world);
		DateTime[] times = world.clocks.Select(c => (DateTime)ClockRun.Field(c, "currTime")).ToArray();
		DateTime utc = DateTime.UtcNow;
		string[] zones = { "America/Los_Angeles", "America/New_York", "Europe/London", "Europe/Paris" };
		for (int i = 0; i < 4; i++)
		{
			TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(zones[i]).GetUtcOffset(utc);
			// Each city's time minus UTC must match its zone's current offset to within 2 seconds.
			// The zone ids are IANA names, which FindSystemTimeZoneById must be able to resolve.
			Assert.True(Math.Abs((times[i] - utc - offset).TotalSeconds) < 2, zones[i]);
		}
		// New York runs three hours ahead of Los Angeles and Paris one ahead of London, all year.
		Assert.Equal(3, Math.Round((times[1] - times[0]).TotalHours));
		Assert.Equal(1, Math.Round((times[3] - times[2]).TotalHours));
	}

	string[] ShownHints()
	{
		TextMenuObj[] texts = (TextMenuObj[])ClockRun.Field(monitor.mainMenu, "textMenuObjs");
		// A hint counts as shown when its menu object is active, and its text is the names entry
		// at its current myIndex.
		return texts.Where(t => t.IsActive()).Select(t => t.names[(int)t.myIndex]).ToArray();
	}

	[Fact]
	public void HintMenuComesUpOnInputShowsTheClockTypesHintsAndFades()
	{
		ClockRun.Focus(game, ClockRun.Find<TanClock>(game));
		Assert.False(monitor.mainMenu.IsFullyActive());
		// Y brings the menu fully up within 45 frames. Focusing a DigitalClock adds the two alarm
		// hints, and after 200 idle frames the menu is no longer fully active.
		ClockRun.Press(game, Keys.Y);
		ClockRun.Frames(game, 45);
		Assert.True(monitor.mainMenu.IsFullyActive());
		Assert.Equal(new[] { "Switch Clocks", "Exit to Dashboard", "Options", "Purchase" }, ShownHints());

		ClockRun.Focus(game, ClockRun.Find<DigitalClock>(game));
		Assert.Equal(new[] { "Switch Clocks", "Exit to Dashboard", "Options", "Set Alarm Time", "Toggle Alarm", "Purchase" }, ShownHints());

		ClockRun.Frames(game, 200);
		Assert.False(monitor.mainMenu.IsFullyActive());
	}

	[Fact]
	public void LeftAndRightSwitchClocksWithTheCameraAndNameFollowing()
	{
		Assert.False(monitor.CurrentClock.FullVersionOnly);
		ClockRun.Press(game, Keys.A);
		ClockRun.Frames(game, 40);
		// The first A press and 40 frames let the switch settle before the start index is
		// recorded. Each later A press advances FocusIndex modulo 10, and D steps it back.
		int start = monitor.focusClockIndex;

		ClockRun.Press(game, Keys.A);
		Assert.Equal((start + 1) % 10, monitor.CurrentClock.FocusIndex);
		Assert.Equal("ACTIVE", ClockNameMenuState());
		ClockRun.Frames(game, 90);
		Assert.True(Vector2.Distance(-game.camInfo.Pos, monitor.CurrentClock.Pos) < 50);

		ClockRun.Press(game, Keys.D);
		Assert.Equal(start, monitor.CurrentClock.FocusIndex);

		// From the last clock, the next one is the first, with the camera swept in from the side.
		ClockRun.Focus(game, ClockRun.FindAll<ClockObj>(game).First(c => c.FocusIndex == 9));
		ClockRun.Frames(game, 10);
		ClockRun.Hold(Keys.A);
		ClockRun.Frames(game, 1);
		Assert.Equal(0, monitor.CurrentClock.FocusIndex);
		// Wrapping from index 9 to 0 must start the camera at least 2000 units to the side of the
		// new clock. The view centre is the negated camera position, and after release and 90
		// frames it must come within 50 units of the clock.
		Assert.True(-game.camInfo.Pos.X - monitor.CurrentClock.Pos.X >= 2000);
		// Hold with no keys releases A.
		ClockRun.Hold();
		ClockRun.Frames(game, 90);
		Assert.True(Vector2.Distance(-game.camInfo.Pos, monitor.CurrentClock.Pos) < 50);
	}

	string ClockNameMenuState()
	{
		return ClockRun.Field(monitor.nameMenu, "currentState").ToString();
	}

	[Fact]
	public void LockedClockShowsFullVersionOnlyInTrial()
	{
		GameObj nag = (GameObj)ClockRun.Field(monitor, "purchaseNag");
		ClockRun.Focus(game, ClockRun.Find<CatClock>(game));
		Assert.True(monitor.CurrentClock.FullVersionOnly);
		// In trial mode, focusing a locked clock moves the nag to the view centre. Once trial mode
		// is off, focusing RadioDigital must leave it elsewhere.
		Assert.Equal(-game.camInfo.Pos, nag.Pos);

		Guide.IsTrialMode = false;
		ClockRun.Focus(game, ClockRun.Find<ClockClasses.RadioDigital>(game));
		Assert.NotEqual(-game.camInfo.Pos, nag.Pos);
	}
}
