/*
 * Unit checks on plain objects, with no game started, of the collision helpers and the joint space
 * maths. They cover copying a shape group, line and shape hit tests that share one CollHit record,
 * the extents scratch arrays, and keeping a child joint's world place under a rotated, scaled
 * parent. The constructor runs before each test and sets the statics that the code under test
 * reads.
 */
using Microsoft.Xna.Framework;
using Xunit;
using EHelp;
using Low;

public class CollisionAndJointTests
{
	public CollisionAndJointTests()
	{
		// Plain nodes, as the game makes them, carry no editor boxes.
		LowGame.allowTBoxes = false;
		// Builds the static scratch arrays used by the extents code;
		// SecondInitStaticsKeepsTheScratchArrays calls it a second time.
		CollExtents.InitStatics();
	}

	static void Near(Vector2 expected, Vector2 actual)
	{
		// Compares to three decimal places, because rotation and scale leave float rounding in the
		// results.
		Assert.Equal(expected.X, actual.X, 3);
		Assert.Equal(expected.Y, actual.Y, 3);
	}

	[Fact]
	public void CopyKeepsTopLevelShapesAsSiblings()
	{
		CollGroup source = new CollGroup("source");
		source.AddColl(new Vector2(1, 0));
		// Only the middle shape gets a child, so the copy must keep that child on it and not
		// thread it into the top-level chain.
		source.AddColl(new Vector2(2, 0)).SetChildDirect(new CollTwoJoint(new Vector2(5, 0), "child"));
		source.AddColl(new Vector2(3, 0));

		CollGroup copy = new CollGroup("copy");
		copy.Copy(source);

		AnimNode node = copy.CollStart;
		for (int x = 1; x <= 3; x++)
		{
			Assert.Equal(new Vector2(x, 0), node.Pos);
			// Only the shape at x = 2 may carry a child.
			Assert.Equal(x == 2, node.StartChild != null);
			node = node.Next;
		}
		Assert.Null(node);
	}

	[Fact]
	public void LineHitKeepsTheNearerStoredHit()
	{
		CollHit hit = new CollHit();
		Assert.True(CollHelp.LineLineHit(Vector2.Zero, new Vector2(4, 0), new Vector2(1, -1), new Vector2(1, 1), true, hit));
		// The first call finds the crossing at x = 1, t = 1/4 = 0.25. This line at x = 3 would
		// give t = 0.75, which is farther, so the call returns false and hit keeps the nearer
		// values.
		Assert.False(CollHelp.LineLineHit(Vector2.Zero, new Vector2(4, 0), new Vector2(3, -1), new Vector2(3, 1), true, hit));
		Assert.Equal(0.25f, hit.t);
		Assert.Equal(new Vector2(1, 0), hit.pos);
	}

	[Fact]
	public void ShapeInsideAnotherHitsAfterAPriorObjectsHit()
	{
		CollHit hit = new CollHit();
		// Marks a hit as already found by another object; the shapes inside each other must still
		// report a hit after it.
		hit.hit = true;
		Assert.True(CollHelp.RectRectHit(Vector2.Zero, new Vector2(1, 1), 0.5f, Vector2.Zero, new Vector2(5, 5), 0, false, hit, 0));
		Assert.True(CollHelp.RectCircleHit(Vector2.Zero, new Vector2(5, 5), 0.5f, Vector2.Zero, 0.5f, false, hit, 0));
	}

	[Fact]
	public void RectWithinCircleRadiusIsAllInside()
	{
		CollHit hit = new CollHit();
		// Even if (1,1) are half sizes, the corner lies √2 ≈ 1.41 from the centre, under the
		// radius 1.8, so the whole rectangle is inside.
		Assert.True(CollHelp.RectCircleHit(Vector2.Zero, new Vector2(1, 1), 0, Vector2.Zero, 1.8f, true, hit, 0));
		Assert.True(hit.allInside);
	}

	[Fact]
	public void SecondInitStaticsKeepsTheScratchArrays()
	{
		CollExtents.InitStatics();
		// One scratch array per thread plus one; a second call must neither resize them nor leave
		// any entry null.
		Assert.Equal(LowGame.maxThreads + 1, CollExtents.extentsVecs.Length);
		Assert.All(CollExtents.extentsVecs, Assert.NotNull);
	}

	[Fact]
	public void JointKeepsItsWorldPlaceUnderRotatedScaledParent()
	{
		Joint parent = new Joint(null, Vector2.Zero, "parent");
		parent.drawInfo.pos = new Vector2(10, 20);
		parent.drawInfo.angle = MathHelper.PiOver2;
		parent.drawInfo.scale = new Vector2(2, 3);
		Joint child = new Joint(null, new Vector2(14, 26), "child");

		// Setting Child turns the child's world place (14,26) into the parent's space; composing
		// it back through AddInfoNew must give (14,26) again.
		parent.Child = child;
		JointSpaceInfo world = new JointSpaceInfo(parent.drawInfo);
		world.AddInfoNew(child, new JointSpaceInfo(child));
		Near(new Vector2(14, 26), world.pos);

		// AddInfo undoes SubInfo.
		child.AddInfo(parent.drawInfo);
		Near(new Vector2(14, 26), child.Pos);
		// Scale goes back to one once the parent's (2,3) scale is applied again.
		Near(Vector2.One, child.Scale);
	}
}
