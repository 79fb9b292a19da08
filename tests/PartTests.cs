/*
 * Tests editor helpers without a started game. ClockRun.Hold fills MonoGame's private key list,
 * and each helper's Update is called directly, so it reads those keys as one poll. The text-box
 * and file-picker tests build fresh instances each time. The arc test gives DebugDraw its private
 * buffers by reflection, and the angle test is plain maths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// The editor and debug helpers: text entry, the file picker, arc drawing and angle differences.
/// </summary>
public class PartTests
{
	// With no game started yet, MonoGame has no key list for ClockRun.Hold to fill.
	static PartTests()
	{
		FieldInfo keys = typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic);
		// The list is made only when it is null, so a list that a started game made is kept.
		if (keys.GetValue(null) == null)
		{
			keys.SetValue(null, new List<Keys>());
		}
	}

	// Types the keys, all pressed on one poll, into a fresh box holding text.
	static string Type(BoxInput.EDIT_TYPE type, string text, params Keys[] keys)
	{
		// Keys are cleared before the box is made, held for its single Update, then cleared again,
		// so later calls start with no key down.
		ClockRun.Hold();
		BoxInput input = new BoxInput(type);
		ClockRun.Hold(keys);
		input.Update(null, ref text);
		ClockRun.Hold();
		return text;
	}

	[Fact]
	public void ShiftEightTypesAnAsteriskInText()
	{
		// Shift with 8 gives '*' in a string box; in a float box the shift is dropped and 8 is
		// typed.
		Assert.Equal("a*", Type(BoxInput.EDIT_TYPE.STRING, "a", Keys.LeftShift, Keys.D8));
		Assert.Equal("a8", Type(BoxInput.EDIT_TYPE.STRING, "a", Keys.D8));
		Assert.Equal("18", Type(BoxInput.EDIT_TYPE.FLOAT, "1", Keys.LeftShift, Keys.D8));
	}

	[Theory]
	[InlineData(Keys.OemTilde)]
	[InlineData(Keys.Add)]
	[InlineData(Keys.Subtract)]
	[InlineData(Keys.Decimal)]
	public void KeysWithLongNamesTypeNoName(Keys key)
	{
		// Each key in the data adds nothing to the text or to the file name; typing B straight
		// after shows that the box still takes plain letters.
		Assert.Equal("a", Type(BoxInput.EDIT_TYPE.STRING, "a", key));
		Assert.Equal("ab", Type(BoxInput.EDIT_TYPE.STRING, "a", Keys.B));
		FileBox box = NewFileBox();
		Press(box, key);
		Assert.Equal("", box.FileName);
	}

	static FileBox NewFileBox()
	{
		// The start folder is created first, so the picker opens on a folder that exists.
		string start = Path.Combine(Path.GetTempPath(), "clock-tests", "filebox", "start");
		Directory.CreateDirectory(start);
		ClockRun.Hold();
		return new FileBox(start, "", "txt", Vector2.Zero, Vector3.One, null, null);
	}

	static void Press(FileBox box, Keys key)
	{
		// The key is down for one Update and up for the next, making a single press and release.
		ClockRun.Hold(key);
		box.Update(new GameMouse(null));
		ClockRun.Hold();
		box.Update(new GameMouse(null));
	}

	[Fact]
	public void LeftAtAnUnrestrictedStartGoesToItsParent()
	{
		FileBox box = NewFileBox();
		// With the start unrestricted, Left is allowed to leave the start folder for its parent.
		box.startRestricted = false;
		string parent = Path.GetDirectoryName(box.StartFilePath);
		Press(box, Keys.Left);
		Assert.Equal(parent, box.FullPath);
	}

	[Fact]
	public void GoingUpDropsTheLastFolder()
	{
		FileBox box = NewFileBox();
		// Going up one level from \ab\a drops a, which leaves \ab.
		box.PartialPath = "\\ab\\a";
		object[] clear = { false };
		typeof(FileBox).GetMethod("GoBackDir", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, clear);
		Assert.Equal("\\ab", box.PartialPath);
	}

	[Fact]
	public void PartialPathNameSplitsAtTheLastBackslash()
	{
		FileBox box = NewFileBox();
		// Everything before the last backslash becomes the path, with a leading backslash, and the
		// rest is the file name: x\lvl\lv gives \x\lvl and lv.
		box.PartialPathName = "x\\lvl\\lv";
		Assert.Equal("\\x\\lvl", box.PartialPath);
		Assert.Equal("lv", box.FileName);
	}

	[Fact]
	public void ArcEndsAtItsEndAngle()
	{
		DebugDraw draw = new DebugDraw();
		VertexPositionColorTexture[] points = new VertexPositionColorTexture[7000];
		// The point, colour and screen-space arrays are set by reflection, 7000 entries each, so
		// DrawArc can run without a device.
		typeof(DebugDraw).GetField("points", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(draw, points);
		typeof(DebugDraw).GetField("colors", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(draw, new Vector3[7000]);
		typeof(DebugDraw).GetField("screenSpace", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(draw, new int[7000]);
		// Radius 10 at the end angle π/2 gives (10·cos π/2, 10·sin π/2) = (0,10).
		draw.DrawArc(Vector2.Zero, 0, Math.PI / 2, 10, Vector3.One);
		// The closing radius runs from the centre to the arc's last point.
		Vector3 end = points[(int)ClockRun.Field(draw, "currentPoints") - 1].Position;
		Assert.Equal(0, end.X, 3);
		Assert.Equal(10, end.Y, 3);
	}

	[Fact]
	public void DirectionsEitherSideOfPiDifferByTheShortWay()
	{
		// π-0.1 and π+0.1 lie 0.2 apart across π, not 2π-0.2 the long way round; the second line
		// checks the same across zero.
		Assert.Equal(0.2f, MathHelp.VectorAngDiff(MathHelp.AngToVector(MathHelper.Pi - 0.1f), MathHelp.AngToVector(MathHelper.Pi + 0.1f)), 3);
		Assert.Equal(0.2f, MathHelp.VectorAngDiff(MathHelp.AngToVector(-0.1f), MathHelp.AngToVector(0.1f)), 3);
	}
}
