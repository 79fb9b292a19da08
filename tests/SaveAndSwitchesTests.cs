/*
 * These xUnit tests start the game through ClockRun, save and reload data through its storage
 * container, and check how the string arguments to Start pick the level, the load path, audio,
 * debug mode and the menus. The save tests share one file on disk, so each test overwrites or
 * deletes it before relying on its contents.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using Xunit;
using ClockApp;
using ClockClasses;

public class SaveAndSwitchesTests
{
	/// <summary>
	/// Builds the path of the save file inside the "MyGameStorage" container; the first test checks
	/// that SaveGameData creates a file at this path.
	/// </summary>
	internal static string SavePath()
	{
		return Path.Combine(new StorageDevice().OpenContainer("MyGameStorage").Path, "gameSave.clk");
	}

	static void SetField(object owner, string name, object value)
	{
		// The field is looked up on MidGame, not on the owner's own type, so it must be declared
		// there and the owner must be a MidGame.
		typeof(MidGame).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(owner, value);
	}

	[Fact]
	public void SaveDataWrittenToStorageComesBackOnTheNextStart()
	{
		using (ClockMain game = ClockRun.Start())
		{
			// Deleting first means the later Exists check can only pass if this save wrote the
			// file.
			File.Delete(SavePath());
			game.PickStorageDevice();
			SetField(game, "gamesStarted", 7);
			SetField(game, "saveFileFresh", false);
			game.tutorialsDone[0] = true;
			game.SaveGameData();
		}
		Assert.True(File.Exists(SavePath()));

		// realGamePlug: the wait for storage ends, the data loads and the state settles.
		using (ClockMain game = ClockRun.Start("test", "True", "False", "False", "True", "True"))
		{
			Assert.Equal(MidGame.LOAD_STATE.FINE, game.loadState);
			Assert.True(game.SaveFileHasLoaded);
			Assert.Equal(7, game.GamesStarted);
			Assert.False(game.SaveFileFresh);
			bool[] loadedTutorials = (bool[])ClockRun.Field(game, "loadedTutorialsDone");
			Assert.True(loadedTutorials[0]);
		}
	}

	[Fact]
	public void SaveFileOfAnotherVersionIsSkipped()
	{
		using (ClockMain game = ClockRun.Start())
		{
			game.PickStorageDevice();
			SetField(game, "gamesStarted", 3);
			game.SaveGameData();
			// The save is edited to replace "0.1" with "0.2", and gamesStarted is set to 5 after
			// saving, so a count still at 5 shows the loaded file was not applied.
			File.WriteAllText(SavePath(), File.ReadAllText(SavePath()).Replace("0.1", "0.2"));
			SetField(game, "gamesStarted", 5);
			game.LoadGameData();
			Assert.Equal(5, game.GamesStarted);
		}
	}

	[Fact]
	public void LooseFilesWithoutAudioLoadTheLevelAndRunSilent()
	{
		// The loose files are found from the program's own output folder, as the README starts it.
		string testFolder = Directory.GetCurrentDirectory();
		// Four levels up from the test output folder, then down into the app's Debug output
		// folder.
		Directory.SetCurrentDirectory(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "ClockApp", "bin", "Debug", "net10.0"));
		try
		{
			LooseFilesWithoutAudio();
		}
		finally
		{
			// Restored in finally so later tests keep the original folder even when an assert
			// fails.
			Directory.SetCurrentDirectory(testFolder);
		}
	}

	void LooseFilesWithoutAudio()
	{
		using (ClockMain game = ClockRun.Start("test", "False", "True", "True", "False", "False"))
		{
			Assert.False(MidGame.useContentManager);
			Assert.True(MidGame.debugModeOn);
			Assert.Null(game.FileManAccess.audioEngine);
			Assert.False(game.debugSoundOn);
			// debugMakeMenus: the in-game menu level loads beside the clocks.
			Assert.NotNull(game.inGameMenuLevel);
			Assert.Same(game.inGameMenuLevel, game.activeMenu);
			Assert.Equal(10, ClockRun.FindAll<ClockObj>(game).Count);
			DigitalClock digital = ClockRun.Find<DigitalClock>(game);
			ClockRun.Focus(game, digital);
			Assert.Equal(DateTime.Now.Minute, ((DateTime)ClockRun.Field(digital, "currTime")).Minute);
			ClockRun.Frames(game, 30);
		}
	}

	[Fact]
	public void RealGameLoadsBothMenuLevels()
	{
		using (ClockMain game = ClockRun.Start("test", "True", "False", "True", "True", "True"))
		{
			Assert.Equal(MidGame.LOAD_STATE.FINE, game.loadState);
			Assert.NotNull(game.frontMenuLevel);
			Assert.NotNull(game.inGameMenuLevel);
			Assert.Same(game.frontMenuLevel, game.activeMenu);
			Assert.Null(game.actionLevel);
			ClockRun.Frames(game, 10);
		}
	}

	[Fact]
	public void FirstArgumentNamesTheLevelToLoad()
	{
		using (ClockMain game = ClockRun.Start("ingame", "False", "False", "False", "True", "True"))
		{
			Assert.Equal("ingame", game.currentLevelStr);
			// The "ingame" level holds no clocks, unlike the test level.
			Assert.Empty(ClockRun.FindAll<ClockObj>(game));
		}
	}
}
