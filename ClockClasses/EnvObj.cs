using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

[LevEditClass]
public class EnvObj : GameObj
{
	//Initialize in editor with the default draw node.
	public override void Initialize(Level newLevel, Vector2 startPos, string objName)
	{
		base.Initialize(newLevel, startPos, objName);
		// Set after the base initialize so this default draw node is the one used.
		drawNodeName = "ground\\walk_dirt1";
	}
	
	//Do post load operations.
	public override void PostLoad()
	{
		//Must call base class before specialty.
		base.PostLoad();
		
		//Error check for environment used for collision only.
		ASSERT(depthFull == 0 || collOn == false, "Collision can't be turned on for objects with depth");
		ASSERT(updateDist >= 1000 || collOn == false, "Update dist must be greater than 1000 for coll objects");
		
		//Gather the collision extents.
		GatherCollExtents(loadingThreadIndex);
	}
}
