/*
 * Unit tests for extents grid cells, cell lookup and the game-object linked list, plus spawn tests
 * that run inside the loaded clock level that ClockLevelRun provides. PostLoading sets the static
 * GameObj.postLoading flag around one spawn and clears it in a finally block, so a spawn that
 * throws cannot leave the flag set for later tests. Private fields are read through
 * ClockRun.Field.
 */
using Microsoft.Xna.Framework;
using Xunit;
using ClockClasses;
using EHelp;

public class ClockClassesTests
{
	[Fact]
	public void ExtentsCellsKeepTheirGrid()
	{
		ExtentsGrid grid = new ExtentsGrid(100f, 100f);
		Assert.Same(grid, grid.originCell.grid);
		Assert.Same(grid, new ExtentsCell(grid, 2, 3).grid);
	}

	[Fact]
	public void ExtentsGridPutsExactNegativeMultiplesInTheirOwnCell()
	{
		ExtentsGrid grid = new ExtentsGrid(100f, 50f);
		int x = 0, y = 0;
		// The cell is 100 wide and 50 tall. Here -100/100 is exactly -1 and -100/50 is exactly -2,
		// and the test expects those cells, not the ones one step further down. For (-30, 250),
		// -0.3 floors to -1 and 250/50 gives 5.
		grid.FindCellPos(new Vector2(-100f, -100f), ref x, ref y);
		Assert.Equal((-1, -2), (x, y));
		grid.FindCellPos(new Vector2(-30f, 250f), ref x, ref y);
		Assert.Equal((-1, 5), (x, y));
	}

	[Fact]
	public void LinkListRemovingTheHeadKeepsHeadAndTailRight()
	{
		GameObjLinkList list = new GameObjLinkList();
		GameObjLinkNode a = list.AddNewObj(null, 0), b = list.AddNewObj(null, 1);
		// Removing the head must promote b to head with no prev link. RemoveAll must then clear
		// both head and tail.
		list.Remove(a);
		Assert.Same(b, list.head);
		Assert.Null(b.prev);
		list.AddNewObj(null, 2);
		list.RemoveAll();
		Assert.Null(list.head);
		Assert.Null(list.tail);
	}
}

/// <summary>
/// Spawns objects into the running clock level, with the post-loading flag on as PostLoad has it.
/// </summary>
public class ClockClassesSpawnTests : ClockLevelRun
{
	T PostLoading<T>(System.Func<T> spawn)
	{
		GameObj.postLoading = true;
		try
		{
			return spawn();
		}
		finally
		{
			GameObj.postLoading = false;
		}
	}

	[Fact]
	public void ClockSpawnedOutsideTheListLoadsWithoutAMonitor()
	{
		// DONT_ADD spawns the clock outside the level's list, and the clock must still load its
		// draw node while its monitor field stays null.
		HandClock clock = (HandClock)PostLoading(() => GameObj.SpawnObj("HandClock", null, null, "clocks\\clocktest", "",
			Vector2.Zero, 0f, Vector2.One, 1, 1, game.actionLevel, null, GameObj.AddStyle.DONT_ADD));
		Assert.Null(ClockRun.Field(clock, "monitor"));
		Assert.NotNull(clock.DrawNode);
	}

	[Fact]
	public void EditorSpawnLoadsIntoTheLoadedLevel()
	{
		GameObj obj = PostLoading(() => GameObj.SpawnObj("ClockClasses.GameObj", null, null, "menus\\selector", "",
			Vector2.Zero, 0f, Vector2.One, Quad.defaultNonSetBlend, game));
		Assert.Same(game.actionLevel, obj.LevelAccess);
		Assert.NotNull(obj.DrawNode);
	}

	[Fact]
	public void SpawnLoadsTheDrawNodeOnTheGivenThread()
	{
		// The editor joint slot is preset to 99, so the test can see that spawning with thread
		// index 0 (the last argument) resets it to -1.
		JointSpaceInfo slot = JointSpaceInfo.jointStatics[0].updateTreeEditor_jInfo;
		slot.loadedJointId = 99;
		GameObj obj = PostLoading(() => GameObj.SpawnObjInternal("ClockClasses.GameObj", null, "menus\\selector", "",
			Vector2.Zero, 0f, Vector2.One, 1, 1, Quad.defaultNonSetBlend, game.actionLevel, game, null, 0));
		Assert.Equal(0, obj.loadingThreadIndex);
		Assert.Equal(-1, slot.loadedJointId);
	}
}
