/*
 * Unit tests for animation channel lists and the level savers' file-name parsing. Channel builds a
 * fresh three-key channel for each test, so no test sees another's edits. The tests cover stepping
 * to the next key, trimming keys off the front, recomputing tangents after one key's value changes
 * (with and without looping), and reading the iteration number out of a file name.
 */
using EHelp;
using LowLevel;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class AnimAndFileTests
{
	// A channel with POSX keys 0, 10, 20 at frames 1, 5, 9 (and any extra frames given).
	static AnimChannelList Channel(bool looping, params float[] extraFrames)
	{
		AnimClip clip = new AnimClip(0);
		clip.Looping = looping;
		AnimChannelList list = new AnimChannelList(0, 0, clip);
		float[] frames = { 1, 5, 9 };
		for (int i = 0; i < frames.Length; i++)
		{
			// Each key's info is built without a joint, and only POSX is set, to 0, 10 and 20, so
			// every tangent the tests assert comes from those values alone.
			JointSpaceInfo info = new JointSpaceInfo((Joint)null);
			info.SetValue(JointSpaceInfo.InfoType.POSX, i * 10);
			list.AddNewInfo(frames[i], info);
		}
		foreach (float frame in extraFrames)
		{
			list.AddNewInfo(frame, new JointSpaceInfo((Joint)null));
		}
		return list;
	}

	static float TanInY(AnimChannelNode node)
	{
		return node.tangentInY.GetValue(JointSpaceInfo.InfoType.POSX);
	}

	[Fact]
	public void NextKeyframeStepsToTheFollowingKey()
	{
		AnimChannelList list = Channel(false);
		// Frame 3 steps to key 5, and a frame exactly on key 5 steps past it to 9. Frames after
		// the last key (12) and before the first (0.5) both give the first key, 1, even though
		// this clip does not loop.
		Assert.Equal(5f, list.GetAdjacentKeyframe(3, AnimChannel.DIRECTION.NEXT));
		Assert.Equal(9f, list.GetAdjacentKeyframe(5, AnimChannel.DIRECTION.NEXT));
		Assert.Equal(1f, list.GetAdjacentKeyframe(12, AnimChannel.DIRECTION.NEXT));
		Assert.Equal(1f, list.GetAdjacentKeyframe(0.5f, AnimChannel.DIRECTION.NEXT));
	}

	[Fact]
	public void TrimDropsEveryKeyBeforeTheNewStart()
	{
		AnimChannelList list = Channel(false, 2, 3);
		// Before the trim the keys sit at frames 1, 2, 3, 5 and 9. Trimming to 4..9 must leave 5
		// as the head and 9 as the tail.
		list.TrimFrames(4, 9);
		Assert.Equal(5f, list.ChannelHead.NodeHead.FrameNum);
		Assert.Equal(9f, list.ChannelHead.NodeTail.FrameNum);
	}

	[Fact]
	public void ChangedKeyRecomputesTheTangentOfTheKeyAfterIt()
	{
		AnimChannelList list = Channel(false);
		list.CalcTangents(0);
		AnimChannelNode head = list.ChannelHead.NodeHead;
		head.Next.NodeInfo.SetValue(JointSpaceInfo.InfoType.POSX, 50);
		list.CalcTangents(5);
		// (20 - 50) / 2 from the changed key at frame 5 to the last key.
		Assert.Equal(-15f, TanInY(list.ChannelHead.NodeTail), 3);

		// Looping: the first key follows the last one.
		list = Channel(true);
		list.CalcTangents(0);
		head = list.ChannelHead.NodeHead;
		float before = TanInY(head);
		list.ChannelHead.NodeTail.NodeInfo.SetValue(JointSpaceInfo.InfoType.POSX, 40);
		// Raising the last key from 20 to 40 lowers the looping head's in tangent by exactly 10,
		// that is, half of the 20 change, with the tail standing in as the head's previous key.
		list.CalcTangents(9);
		Assert.Equal(before - 10f, TanInY(head), 3);
	}

	[Fact]
	public void IterationIsTakenFromTheLastMarker()
	{
		EasySaverEditor editorSaver = new EasySaverEditor(null, Keys.F5);
		// The number after the last "__" marker is taken, so "my__level__3.lev" gives 3. The same
		// parsing is checked on both the editor saver and the game saver.
		editorSaver.UpdateIteration("my__level__3.lev");
		Assert.Equal(3, editorSaver.iteration);
		EasySaver saver = new EasySaver(null, Keys.F5);
		saver.UpdateIteration("my__level__4.lev");
		Assert.Equal(4, saver.iteration);
	}
}
