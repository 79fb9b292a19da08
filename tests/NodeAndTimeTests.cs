using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Low;
using LowLevel;
using ClockApp;

/// <summary>
/// Engine nodes and the game clock, on plain objects or on one started game where a node needs
/// the fonts or the graphics device.
/// </summary>
public class NodeAndTimeTests
{
	class BareGame : LowGame
	{
		public void Step(GameTime gameTime) { Update(gameTime); }
	}

	// Nodes made here build no editor boxes, as in the game, and find the font slots made.
	public NodeAndTimeTests()
	{
		LowGame.allowTBoxes = false;
		LowGame.fonts = LowGame.fonts ?? new BitmapFont[LowGame.fontMax];
	}

	[Fact]
	public void GameTimeInMillisecondsKeepsCountingPastASecond()
	{
		using (BareGame game = new BareGame())
		{
			game.Step(new GameTime(TimeSpan.FromMilliseconds(2500), TimeSpan.FromMilliseconds(16)));
			Assert.Equal(2500, LowGame.currentTimeMs);
		}
	}

	[Fact]
	public void PowerOfTwoSizesKeepTheirScale()
	{
		float scale = 0.3f;
		QuadOneJoint.FindIntelScale(ref scale, 128);
		Assert.Equal(0.3f, scale);
		QuadOneJoint.FindIntelScale(ref scale, 100);
		Assert.Equal(100f / 128f, scale);
	}

	[Fact]
	public void MeshWithoutQuadsLosesNoTextures()
	{
		new Mesh("empty").RemoveTextures();
	}

	[Fact]
	public void FlippingAChainReflectsEachInnerPointAcrossItsNeighbours()
	{
		VerletNode chain = new VerletNode("chain", null);
		chain.pointMax = 3;
		Vector2[] points = { Vector2.Zero, new Vector2(1, 1), new Vector2(4, 0) };
		typeof(VerletNode).GetField("pointList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(chain, points);
		typeof(VerletNode).GetField("oldPointList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(chain, new Vector2[3]);
		chain.SetFacingDir(-1);
		Assert.Equal(1f, points[1].X, 4);
		Assert.Equal(-1f, points[1].Y, 4);
	}

	[Fact]
	public void TextBoundToAScaledJointStaysWhereItWas()
	{
		Joint joint = new Joint(null, Vector2.Zero, "j");
		joint.drawInfo.pos = new Vector2(10, 0);
		joint.drawInfo.angle = MathHelper.PiOver2;
		joint.drawInfo.scale = new Vector2(2, 2);
		TextOneJoint text = new TextOneJoint(new Vector2(10, 8), "t");
		text.Bind(joint);
		Assert.Equal(10f, text.Pos.X, 4);
		Assert.Equal(8f, text.Pos.Y, 4);
	}

	static int TopLevelCount(AnimNode node)
	{
		int count = 0;
		for (; node != null; node = node.Next)
		{
			count++;
		}
		return count;
	}

	[Fact]
	public void NodesThatNeedTheDeviceOrTheFonts()
	{
		using (ClockMain game = ClockRun.Start())
		{
			// A spawned clock's draw node, copied from the loaded one, keeps its top-level quads
			// as one chain of siblings.
			ClockObj clock = ClockRun.Find<ClockObj>(game);
			int index = Array.IndexOf(((FileMan.HashGroup)ClockRun.Field(game.FileManAccess, "drawNodeHash")).namesList, clock.DrawNodeName);
			ObjScene loaded = ((ObjScene[])ClockRun.Field(game.FileManAccess, "drawNodes"))[index];
			ObjScene drawNode = clock.DrawNode;
			Assert.True(TopLevelCount(loaded.QuadMesh.QuadStart) > 1);
			Assert.Equal(TopLevelCount(loaded.QuadMesh.QuadStart), TopLevelCount(drawNode.QuadMesh.QuadStart));

			// A quad on one joint puts its corners, where it now is, into the batch.
			QuadOneJoint quad = new QuadOneJoint(null, new Vector2(300, 200), "q", game.graphics, string.Empty, string.Empty,
				game.Content, null, Matrix.Identity, Matrix.Identity, Matrix.Identity);
			CollExtents extents = new CollExtents();
			extents.Reset();
			quad.GatherVertExtents(game.graphics, extents);
			Assert.Equal(new Vector2(200, 100), extents.min);
			Assert.Equal(new Vector2(400, 300), extents.max);

			// A loaded text in the node's first font is measured for its own text.
			TextOneJoint text = new TextOneJoint(Vector2.Zero, "t");
			ByteArray data = new ByteArray(1024);
			string lines = "7\nt\nTrue\nF\n0\n0\n0\n1\n1\n1\n1\n1\n1\n6\nAB\n0\n-1\n";
			data.arrayCount = lines.Length;
			System.Text.Encoding.ASCII.GetBytes(lines).CopyTo(data.array, 0);
			text.Load(data, 0.31f, null);
			Assert.Equal(0.5f * LowGame.fonts[0].MeasureString("AB"), text.HalfSizeX);

			// Game-space text sits where a text node at that place is drawn under the camera.
			game.camInfo.Pos = new Vector2(30, 40);
			Vector2 fontPos = new Vector2(10, 20);
			game.ConvertGameFontToScreen(ref fontPos);
			Assert.Equal(TBox.PosToScreen(game.graphics, new Vector2(10, 20), game.camInfo.Pos, 1f), fontPos);

			// Two quarter turns of a wide UV rectangle make a half turn of the same rectangle.
			UVTool uvTool = new UVTool(game, Vector2.Zero, Vector3.One, null, null);
			uvTool.uvMax = new Vector2(1, 0.5f);
			bool accept = false;
			for (int i = 0; i < 2; i++)
			{
				game.oldPressedKeys = new Keys[0];
				game.pressedKeys = new Keys[] { Keys.Right };
				uvTool.UpdateInput(game.gameMouse, false, ref accept);
			}
			Assert.Equal(1f, uvTool.uvMin.X, 4);
			Assert.Equal(0.5f, uvTool.uvMin.Y, 4);
			Assert.Equal(0f, uvTool.uvMax.X, 4);
			Assert.Equal(0f, uvTool.uvMax.Y, 4);
		}
	}
}
