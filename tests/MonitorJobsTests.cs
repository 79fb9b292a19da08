/*
 * Drives the clock monitor's menus through the real game loop. Each test gets a freshly started
 * level from ClockLevelRun, focuses a clock and wakes the hint menu. It then holds keyboard keys
 * that the program reads in place of pad buttons, and reads the results from private fields by
 * reflection. A sound counts as played when its named cue becomes active during the frames that
 * are run. The tests also change statics such as the sound option and the screen saver, which
 * Start or the test itself sets back.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using ClockApp;
using ClockClasses;

public class MonitorJobsTests : ClockLevelRun
{
	/// <summary>
	/// Reads the options menu's rows and selection index by reflection. It returns the labels of
	/// the active rows only, so rows that a clock type lacks drop out, and it passes the selected
	/// row's label back through selected.
	/// </summary>
	string[] OptionRows(out string selected)
	{
		TextMenuObj[] rows = (TextMenuObj[])ClockRun.Field(monitor.optionsMenu, "textMenuObjs");
		TextMenuObj current = rows[(int)ClockRun.Field(monitor.optionsMenu, "selectionIndex")];
		selected = current.optionNames[(int)current.myOption];
		return rows.Where(r => r.IsActive()).Select(r => r.optionNames[(int)r.myOption]).ToArray();
	}

	/// <summary>
	/// Focuses the first digital clock found and wakes the menu, so the next keys reach that clock.
	/// </summary>
	DigitalClock FocusDigitalWithMenu()
	{
		DigitalClock digital = ClockRun.Find<DigitalClock>(game);
		ClockRun.Focus(game, digital);
		ClockRun.WakeMenu(game);
		return digital;
	}

	[Fact]
	public void OptionsOpenPerClockTypeMoveWrapAndToggle()
	{
		string selected;
		ClockRun.Focus(game, ClockRun.Find<HandClock>(game));
		ClockRun.WakeMenu(game);
		// Y opens the options menu, and a second Y closes it.
		ClockRun.Press(game, Keys.Y);
		Assert.True(monitor.optionsMenu.IsActive());
		Assert.Equal(new[] { "Sound", "Screen Saver Mode (Darkens TV)", "Show Menu Controls" }, OptionRows(out selected));
		ClockRun.Press(game, Keys.Y);
		Assert.False(monitor.optionsMenu.IsActive());

		DigitalClock digital = ClockRun.Find<DigitalClock>(game);
		ClockRun.Focus(game, digital);
		ClockRun.Press(game, Keys.Y);
		Assert.Equal(new[] { "Sound", "Screen Saver Mode (Darkens TV)", "24 Hour Clock", "Show Seconds", "Show Menu Controls" }, OptionRows(out selected));

		// Up from the first row wraps to the last.
		ClockRun.Hold(Keys.W);
		Assert.True(ClockRun.CuePlays(game, "menu_updown", 3));
		ClockRun.Hold();
		ClockRun.Frames(game, 2);
		OptionRows(out selected);
		Assert.Equal("Show Menu Controls", selected);

		// From Show Menu Controls, at row 4, three downs wrap to Sound (0), then Screen Saver (1),
		// then 24 Hour Clock (2).
		ClockRun.Press(game, Keys.S);
		ClockRun.Press(game, Keys.S);
		ClockRun.Press(game, Keys.S);
		OptionRows(out selected);
		Assert.Equal("24 Hour Clock", selected);
		ClockRun.Hold(Keys.Enter);
		Assert.True(ClockRun.CuePlays(game, "menu_pick", 3));
		ClockRun.Hold();
		ClockRun.Frames(game, 2);
		Assert.True(digital.TwentyFourHourClock);
		// One more down reaches Show Seconds, which starts on, so Enter turns it off.
		ClockRun.Press(game, Keys.S);
		ClockRun.Press(game, Keys.Enter);
		Assert.False(digital.ShowSeconds);
		// Then Show Menu Controls, which ClockRun.Start turned on.
		ClockRun.Press(game, Keys.S);
		ClockRun.Press(game, Keys.Enter);
		Assert.False(ClockMonitor.showMenuControls);

		// Screen saver: the burn-in warning shows while that row is selected and off.
		GameObj burnIn = (GameObj)ClockRun.Field(monitor.optionsMenu, "warning");
		// Three ups from Show Menu Controls (4) land on Screen Saver (1).
		ClockRun.Press(game, Keys.W);
		ClockRun.Press(game, Keys.W);
		ClockRun.Press(game, Keys.W);
		OptionRows(out selected);
		Assert.Equal("Screen Saver Mode (Darkens TV)", selected);
		// While the warning is shown it sits at the screen centre, which is the negated camera
		// position.
		Assert.Equal(-game.camInfo.Pos, burnIn.Pos);
		ClockRun.Press(game, Keys.Enter);
		Assert.True(Guide.IsScreenSaverEnabled);

		// Sound off silences the sound effects category.
		ClockRun.Press(game, Keys.W);
		ClockRun.Press(game, Keys.Enter);
		Assert.False(MidGame.optionsSounds);
		AudioCategory effects = game.FileManAccess.audioEngine.GetCategory("SoundEffects");
		// The first entry of the category's volume reads zero once sound is off.
		Assert.Equal(0f, ((float[])ClockRun.Field(effects, "_volume"))[0]);

		ClockRun.Press(game, Keys.Y);
		Assert.False(monitor.optionsMenu.IsActive());
		// Closing the options leaves the main menu on the digital clock's action type.
		Assert.Equal(ClockObj.CLOCK_ACTION_TYPES.DIGITAL, monitor.mainMenu.ClockActionType);
		// Resets the static so that later tests start with the screen saver off.
		Guide.IsScreenSaverEnabled = false;
	}

	[Fact]
	public void BumpersSwitchDigitColour()
	{
		DigitalClock digital = FocusDigitalWithMenu();
		// Q and E act as the bumpers, and each sets a fixed colour: (0,1,0) and then (1,0,0).
		ClockRun.Press(game, Keys.Q);
		Assert.Equal(Vector3.UnitY, (Vector3)ClockRun.Field(digital, "textColor"));
		ClockRun.Press(game, Keys.E);
		Assert.Equal(Vector3.UnitX, (Vector3)ClockRun.Field(digital, "textColor"));
	}

	[Fact]
	public void HoldingBSetsTheAlarmAndAArmsIt()
	{
		DigitalClock digital = FocusDigitalWithMenu();
		// The starting alarm values, so the checks below need only show that each rose by more
		// than one.
		float hour = (float)ClockRun.Field(digital, "alarmHour"), minute = (float)ClockRun.Field(digital, "alarmMinute");

		// Holding Escape, read as B, starts alarm setting; the check on programExiting shows that
		// it did not also quit.
		ClockRun.Hold(Keys.Escape);
		ClockRun.Frames(game, 2);
		Assert.Equal(ClockObj.CLOCK_ACTION_TYPES.SET_ALARM, monitor.mainMenu.ClockActionType);
		Assert.True(((AutoOffMenu)ClockRun.Field(monitor, "autoOffMenu")).IsActive());
		Assert.False(LowGame.programExiting);
		// The stick (on pad 1, which the keyboard leaves alone) sets the hour, the D-pad the minute.
		game.pads[1].Set(new GamePadState(new GamePadThumbSticks(new Vector2(0, 1), Vector2.Zero), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad()));
		Assert.True(ClockRun.CuePlays(game, "menu_pick", 20));
		game.pads[1].Set(new GamePadState());
		// The stick is released first, so only W, with B still held, moves the minute during these
		// twenty frames.
		ClockRun.Hold(Keys.Escape, Keys.W);
		ClockRun.Frames(game, 20);
		ClockRun.Hold();
		ClockRun.Frames(game, 2);
		Assert.True((float)ClockRun.Field(digital, "alarmHour") > hour + 1);
		Assert.True((float)ClockRun.Field(digital, "alarmMinute") > minute + 1);
		// Releasing B returns the menu to the digital action type.
		Assert.Equal(ClockObj.CLOCK_ACTION_TYPES.DIGITAL, monitor.mainMenu.ClockActionType);
		Assert.False(LowGame.programExiting);

		// Enter arms the alarm, and the second Enter below disarms it.
		ClockRun.Press(game, Keys.Enter);
		Assert.True((bool)ClockRun.Field(digital, "alarmIsSet"));
		// Armed with Sound off: the no-sound warning shows.
		GameObj noSound = (GameObj)ClockRun.Field(monitor, "noSoundWarning");
		// Sound is turned off directly on the static; two frames let the monitor place the
		// warning.
		MidGame.optionsSounds = false;
		ClockRun.Frames(game, 2);
		Assert.Equal(-game.camInfo.Pos, noSound.Pos);
		ClockRun.Press(game, Keys.Enter);
		Assert.False((bool)ClockRun.Field(digital, "alarmIsSet"));
	}

	[Fact]
	public void ArmedAlarmRingsAtItsMinuteUntilAnyInput()
	{
		DigitalClock digital = FocusDigitalWithMenu();
		ClockRun.Press(game, Keys.Enter);
		// Waits until the clock is close to the next minute, so an alarm set for that minute rings
		// within the 250 watched frames, about four seconds at 16 ms each.
		while (DateTime.Now.Second < 57)
		{
			ClockRun.Frames(game, 30);
		}
		// For example, 10:59:58 gives 11:00, which is written straight into the private alarm
		// fields.
		DateTime next = DateTime.Now.AddMinutes(1);
		typeof(DigitalClock).GetField("alarmHour", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(digital, (float)next.Hour);
		typeof(DigitalClock).GetField("alarmMinute", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(digital, (float)next.Minute);
		ClockRun.WakeMenu(game);
		Assert.True(ClockRun.CuePlays(game, "alarm_beep", 250));
		Assert.True((bool)ClockRun.Field(digital, "alarmWasTripped"));
		bool flashed = false;
		for (int i = 0; i < 60 && !flashed; i++)
		{
			ClockRun.Frames(game, 1);
			// Polls up to sixty frames; joint 20's tint needs to be white on only one of them.
			flashed = digital.GetJoint(20).drawInfo.tint == Vector3.One;
		}
		Assert.True(flashed);
		// Any key, here P, stops the alarm and sets joint 20's tint back to black.
		ClockRun.Press(game, Keys.P);
		Assert.False((bool)ClockRun.Field(digital, "alarmWasTripped"));
		Assert.Equal(Vector3.Zero, digital.GetJoint(20).drawInfo.tint);
	}

	[Fact]
	public void LockedClocksTakeNoInputInTrial()
	{
		// This clock counts as locked because ClockRun.Start put the game in trial mode.
		RadioDigital radio = ClockRun.Find<RadioDigital>(game);
		ClockRun.Focus(game, radio);
		ClockRun.WakeMenu(game);
		// The colour before input, so the test can show that Q leaves it unchanged.
		Vector3 colour = (Vector3)ClockRun.Field(radio, "textColor");
		ClockRun.Press(game, Keys.Q);
		ClockRun.Press(game, Keys.Enter);
		Assert.Equal(colour, (Vector3)ClockRun.Field(radio, "textColor"));
		Assert.False((bool)ClockRun.Field(radio, "alarmIsSet"));
		// B alone, from pad 1: Escape would also be Back, which leaves the program.
		game.pads[1].Set(new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(Buttons.B), new GamePadDPad()));
		ClockRun.Frames(game, 2);
		Assert.False((bool)ClockRun.Field(radio, "alarmTimeBeingSet"));
		Assert.Equal(ClockObj.CLOCK_ACTION_TYPES.DIGITAL, monitor.mainMenu.ClockActionType);
	}

	[Fact]
	public void PurchaseAsksForSignInThenPrivilegeThenTheMarketplace()
	{
		// On this clock X starts a purchase, and each press gets one step further as sign-in and
		// privileges allow.
		ClockRun.Focus(game, ClockRun.Find<CatClock>(game));
		ClockRun.WakeMenu(game);
		ClockRun.Press(game, Keys.X);
		Assert.True(monitor.notSignedInMenu.IsActive());

		// A signed-in gamer without the purchase privilege gets the bad-purchase menu.
		SignedInGamer gamer = new SignedInGamer();
		Gamer.SignedInGamers.Add(gamer);
		ClockRun.Press(game, Keys.X);
		Assert.True(monitor.badPurchaseMenu.IsActive());

		gamer.Privileges.AllowPurchaseContent = true;
		// The request count before the press, so any rise shows that the marketplace was asked.
		int asked = Guide.MarketplaceRequests;
		ClockRun.Press(game, Keys.X);
		Assert.True(Guide.MarketplaceRequests > asked);
		// Trial mode stays on; asking the marketplace does not unlock the clock.
		Assert.True(Guide.IsTrialMode);
	}

	[Fact]
	public void BackLeavesTheProgram()
	{
		ClockRun.Focus(game, ClockRun.Find<TanClock>(game));
		ClockRun.WakeMenu(game);
		// Escape alone, held for one frame, acts as Back, which ends the program and drops the
		// level's object list.
		ClockRun.Hold(Keys.Escape);
		ClockRun.Frames(game, 1);
		Assert.True(LowGame.programExiting);
		Assert.Null(game.actionLevel.GameObjList);
	}
}
