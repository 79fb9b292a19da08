/*
 * Checks ObjScene's setters, and its save and load path. One test uses a bare scene with two
 * unbound text nodes; the other runs on a started game, where content for skins and the shared
 * draw-node buffer exist. The helper sets the statics that text nodes read when they are made.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;
using ClockApp;

public class ObjSceneTests
{
	// A scene with two text nodes bound to no joint, the second at (1,1).
	static ObjScene TwoNodeScene(out TextNode first, out TextNode second)
	{
		LowGame.allowTBoxes = false;
		// The font slots are made only when missing, so fonts loaded by another test stay.
		if (LowGame.fonts == null)
		{
			LowGame.fonts = new BitmapFont[LowGame.fontMax];
		}
		ObjScene scene = new ObjScene(null, "scene");
		first = scene.TextNodes.AddTextNode(Vector2.Zero);
		second = scene.TextNodes.AddTextNode(new Vector2(1, 1));
		return scene;
	}

	// Each setter hands every unbound node the change, not only the first one it reaches.
	[Fact]
	public void EveryUnboundNodeTakesTheChange()
	{
		ObjScene scene = TwoNodeScene(out TextNode first, out TextNode second);
		scene.Pos = new Vector2(10, 0);
		// After two moves each node keeps its first offset from the scene: (0,0) ends at (15,2)
		// and (1,1) at (16,3).
		scene.Pos = new Vector2(15, 2);
		Assert.Equal(new Vector2(15, 2), first.Pos);
		Assert.Equal(new Vector2(16, 3), second.Pos);

		scene.Angle = 1f;
		scene.Angle = 3f;
		scene.Depth = 2f;
		scene.Depth = 5f;
		scene.Red = 0.5f;
		scene.Alpha = 0.25f;
		Assert.Equal(3f, second.Angle);
		Assert.Equal(5f, second.Depth);
		// Only red was set, so green and blue stay at one.
		Assert.Equal(new Vector3(0.5f, 1f, 1f), second.Tint);
		Assert.Equal(0.25f, second.Alpha);
	}

	[Fact]
	public void SceneSavedOutsideTheEditorLoadsBack()
	{
		using (ClockMain game = ClockRun.Start())
		{
			ObjScene scene = new ObjScene(game, "saved");
			scene.AddNewSkin("clocks\\face");
			scene.AddNewSkin("clocks\\hands");
			string path = Path.Combine(Path.GetTempPath(), "objSceneSave.art");
			using (FileStream fs = File.Create(path))
			{
				scene.Save(fs);
			}

			ObjScene loaded = new ObjScene(game, "loaded");
			// Reads the file into the game's shared draw-node buffer, and Load then parses that
			// same buffer.
			ByteCounter.ReadByteArray(game.GetDrawNodeByteArray(), new BinaryReader(File.OpenRead(path)), path);
			loaded.Load(game.GetDrawNodeByteArray(), null);
			Assert.Equal("clocks\\face", loaded.GetSkinPath(0));
			// Both skin paths come back in the order they were added.
			Assert.Equal("clocks\\hands", loaded.GetSkinPath(1));
		}
	}
}
