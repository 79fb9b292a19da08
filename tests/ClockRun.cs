using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using ClockApp;

/// <summary>
/// Starts ClockMain as Main does and runs its frames on this thread, as monogame-formats.md §5 says.
/// </summary>
public static class ClockRun
{
	public static ClockMain Start(params string[] args)
	{
		// A second Game in one process finds OpenAL shut down but marked initialized, and the
		// clocks' focus counter still counting the first level's clocks.
		FieldInfo audioState = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);
		audioState.SetValue(null, Enum.ToObject(audioState.FieldType, 0));
		ClockObj.focusIndexLoadedStatic = 0;

		ClockMain game = new ClockMain(args);
		Frames(game, 1);
		Stopwatch watch = Stopwatch.StartNew();
		while (game.actionLevel == null && watch.ElapsedMilliseconds < 20000)
		{
			Frames(game, 1);
		}
		return game;
	}

	// Each frame lasts about as long as one at 60 Hz; the game steps its timers by whole
	// milliseconds of real time.
	public static void Frames(ClockMain game, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Thread.Sleep(16);
			game.RunOneFrame();
		}
	}
}
