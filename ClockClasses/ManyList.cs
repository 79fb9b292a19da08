/// <summary>
/// Pools GameObjs in two node lists. AddNewObj puts a new object in live, Die moves its node to
/// dead, and GetNew moves the dead head back to live and returns its object. currentLiving tracks
/// the live count, and currentMade counts objects ever added and numbers their nodes. The update,
/// draw and damage helpers walk only the live list, and ObjDelete tears down both lists.
/// </summary>
public class ManyList
{
    public ManyList()
    {
        currentMade = 0;
        live = new GameObjLinkList();
        dead = new GameObjLinkList();
    }

    /// <summary>
    /// Returns null when no dead object is waiting, so the caller must then create one and register
    /// it with AddNewObj.
    /// </summary>
    public GameObj GetNew()
    {
        if (dead.head != null)
        {
            // The node is kept before Transfer because dead.head changes once it moves.
            GameObjLinkNode node = dead.head;

            Transfer(dead.head, dead, live);
            currentLiving = currentLiving + 1;
            return node.obj;
        }
        return null;
    }

    public void Die(GameObjLinkNode node)
    {
        // The assert runs only when the node holds an object; the count is lowered and the node
        // moved either way.
        if (currentLiving <= 0 && node.obj != null)
            node.obj.ASSERT(false, "ManyList currentLiving will be below 0.");

        Transfer(node, live, dead);
        currentLiving = currentLiving - 1;
    }

    public void DamageAllObjs(int damage, GameObj damager, int newThreadIndex)
    {
        // One damage record per thread index is set up again for each live object before it is
        // passed on.
        CollSharedInfo collShared = CollSharedInfo.collShared[newThreadIndex];

        GameObjLinkNode node = live.head;

        while (node != null)
        {
            collShared.damageInfo.Setup(damage, node.obj.Pos, Microsoft.Xna.Framework.Vector2.UnitY, collShared.generalCollHit.collNode, DamageInfo.Style.CONTACT, damager);
            node.obj.DamageHit(collShared.damageInfo);

            node = node.next;
        }
    }

    public void DieAll()
    {
        GameObjLinkNode node = live.head;

        // The loop ends only once each obj.Die takes its node off the live head.
        while (live.head != null)
        {
            node = live.head;
            node.obj.Die();
        }

        currentLiving = 0;
    }

    public GameObjLinkNode AddNewObj(GameObj newObj)
    {
        GameObjLinkNode node = live.AddNewObj(newObj, currentMade);
        currentMade = currentMade + 1;
        currentLiving = currentLiving + 1;
        return node;
    }

    /// <summary>
    /// The result reports whether Remove unlinked the node; the node is appended to destList in
    /// every case.
    /// </summary>
    protected bool Transfer(GameObjLinkNode node, GameObjLinkList sourceList, GameObjLinkList destList)
    {
        bool removed = sourceList.Remove(node);
        if (!removed)
            removed = false;

        destList.AddOldNode(node);

        if (node == null)
            removed = false;

        return removed;
    }

    public void ObjDraw(Microsoft.Xna.Framework.GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        GameObjLinkNode node = live.head;
        while (node != null)
        {
            node.obj.Draw(graphics, ddraw, camInfo);
            node = node.next;
        }
    }

    public void ObjUpdate(FrameTime frameTime, int newThreadIndex)
    {
        GameObjLinkNode node = live.head;
        while (node != null)
        {
            node.obj.Update(frameTime, newThreadIndex);
            node = node.next;
        }
    }

    public void ObjPostUpdate(FrameTime frameTime)
    {
        GameObjLinkNode node = live.head;
        while (node != null)
        {
            node.obj.PostUpdate(frameTime);
            node = node.next;
        }
    }

    /// <summary>
    /// Deletes every object in both lists, clears each node's obj, empties the lists and sets them
    /// to null.
    /// </summary>
    public void ObjDelete()
    {
        GameObjLinkNode node;

        node = live.head;
        while (node != null)
        {
            if (node.obj != null)
            {
                node.obj.Delete();
                node.obj = null;
            }

            node = node.next;
        }
        live.RemoveAll();
        live = null;

        node = dead.head;
        while (node != null)
        {
            if (node.obj != null)
            {
                node.obj.Delete();
                node.obj = null;
            }

            node = node.next;
        }
        dead.RemoveAll();
        dead = null;
    }

    /// <summary>
    /// Never lowered, so it counts objects ever added rather than those now alive.
    /// </summary>
    protected int currentMade;
    public int CurrentMade { get { return currentMade; } }
    protected int currentLiving;
    public int CurrentLiving { get { return currentLiving; } }

    private GameObjLinkList live;
    public GameObjLinkList Live { get { return live; } }
    private GameObjLinkList dead;
    public GameObjLinkList Dead { get { return dead; } }
}
