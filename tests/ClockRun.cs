using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ClockApp;
using ClockClasses;

/// <summary>
/// Starts ClockMain as Main does and runs its frames on this thread with Game.RunOneFrame, which
/// runs Initialize on the first frame and pumps no window events.
/// With no pad connected the program reads the keyboard, which a test presses through MonoGame's
/// own key list.
/// </summary>
public static class ClockRun
{
	public static ClockMain Start(params string[] args)
	{
		// A second Game in one process finds OpenAL shut down but marked initialized.
		FieldInfo audioState = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);
		audioState.SetValue(null, Enum.ToObject(audioState.FieldType, 0));
		MidGame.debugModeOn = false;
		MidGame.debugMakeMenus = false;
		MidGame.useContentManager = true;
		// The storage stand-in's folder, kept apart from the user's own.
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "clock-tests"));
		LowGame.programExiting = false;
		ClockMonitor.showMenuControls = true;
		MidGame.optionsSounds = true;
		Guide.IsTrialMode = true;
		Gamer.SignedInGamers.Clear();
		// The engine keeps its effect, buffers and sprite batch in statics, made once for the
		// first device; clearing them makes the code build them again for this Game's device.
		foreach (Type type in typeof(Quad).Assembly.GetTypes())
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!field.IsInitOnly && !type.ContainsGenericParameters &&
					(typeof(GraphicsResource).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(EffectPass)))
				{
					field.SetValue(null, null);
				}
			}
		}
		((IDictionary)typeof(Quad).GetField("blendStates", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();

		ClockMain game = new ClockMain(args);
		Frames(game, 1);
		Stopwatch watch = Stopwatch.StartNew();
		while (game.loadState != MidGame.LOAD_STATE.TEST_LEVEL_LOAD_PREP && game.loadState != MidGame.LOAD_STATE.FINE &&
			watch.ElapsedMilliseconds < 20000)
		{
			Frames(game, 1);
		}
		return game;
	}

	// Each frame lasts about as long as one at 60 Hz, as on the console, so the game's timers
	// advance at their usual pace.
	public static void Frames(ClockMain game, int count)
	{
		for (int i = 0; i < count; i++)
		{
			Thread.Sleep(16);
			game.RunOneFrame();
		}
	}

	public static void Hold(params Keys[] keys)
	{
		List<Keys> down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		down.Clear();
		down.AddRange(keys);
	}

	public static void Press(ClockMain game, params Keys[] keys)
	{
		Hold(keys);
		Frames(game, 3);
		Hold();
		Frames(game, 3);
	}

	// Wakes the hint menu and waits until it is fully up, so the monitor takes the next input.
	public static void WakeMenu(ClockMain game)
	{
		Press(game, Keys.P);
		Frames(game, 45);
	}

	public static List<T> FindAll<T>(ClockMain game) where T : GameObj
	{
		List<T> found = new List<T>();
		GameObj.RecursiveCall(game.actionLevel.GameObjList.ObjStart, obj => { if (obj is T) found.Add((T)obj); });
		return found;
	}

	public static T Find<T>(ClockMain game) where T : GameObj
	{
		return FindAll<T>(game)[0];
	}

	// Focuses a clock the way the monitor does on a switch, with the camera on it.
	public static void Focus(ClockMain game, ClockObj clock)
	{
		ClockMonitor monitor = Find<ClockMonitor>(game);
		monitor.focusClockIndex = clock.FocusIndex;
		monitor.CurrentClock = clock;
		game.camInfo.Pos = -clock.Pos;
		Frames(game, 2);
	}

	// Runs frames and tells whether the named cue was among the playing ones on any of them.
	// The output device is paused meanwhile, so each sound stays where it started: OpenAL's null
	// output catches up in one burst after its thread was kept waiting, and could otherwise run a
	// short sound to its end inside the frame that plays it, before the engine's check.
	public static bool CuePlays(ClockMain game, string cueName, int frames)
	{
		AudioEngine engine = game.FileManAccess.audioEngine;
		List<Cue> cues = (List<Cue>)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(engine);
		Assembly monoGame = typeof(AudioEngine).Assembly;
		Type controllerType = monoGame.GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController");
		object controller = controllerType.GetProperty("Instance").GetValue(null);
		IntPtr device = (IntPtr)controllerType.GetField("_device", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
		IntPtr openAL = (IntPtr)monoGame.GetType("MonoGame.OpenAL.AL").GetField("NativeLibrary").GetValue(null);
		Marshal.GetDelegateForFunctionPointer<DeviceCall>(NativeLibrary.GetExport(openAL, "alcDevicePauseSOFT"))(device);
		try
		{
			for (int i = 0; i < frames; i++)
			{
				Frames(game, 1);
				if (cues.Exists(cue => cue.Name == cueName))
				{
					return true;
				}
			}
			return false;
		}
		finally
		{
			Marshal.GetDelegateForFunctionPointer<DeviceCall>(NativeLibrary.GetExport(openAL, "alcDeviceResumeSOFT"))(device);
		}
	}

	delegate void DeviceCall(IntPtr device);

	public static object Field(object owner, string name)
	{
		for (Type type = owner.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (field != null)
			{
				return field.GetValue(owner);
			}
		}
		throw new MissingFieldException(name);
	}
}

/// <summary>
/// The clock level started as Main starts it, and its monitor, for one test.
/// </summary>
public abstract class ClockLevelRun : IDisposable
{
	protected ClockMain game = ClockRun.Start();
	protected ClockMonitor monitor;

	protected ClockLevelRun()
	{
		monitor = ClockRun.Find<ClockMonitor>(game);
	}

	public void Dispose()
	{
		game.Dispose();
	}
}
