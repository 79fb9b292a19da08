/*
 * Holds one animation clip's settings and its channel tree, a hierarchy of AnimChannelList nodes
 * linked by StartChild and Next that mirrors a skeleton's joint tree. BuildTree rebuilds that tree
 * from a reference pose, carrying over channel data from an older list by joint id. TrimFrames and
 * NormalizeFrameBounds walk the whole tree, children before siblings, applying the same change to
 * each node. Save writes the name, version, looping flag and frame bounds as text and then lets
 * the skeleton write its data; LoadHeader reads the name and Load reads the remaining fields in
 * the same order, so LoadHeader must run first.
 */
using Microsoft.Xna.Framework.Content;
using System.IO;

public class AnimClip {
    public float fileVersion;

    // IniFile Data

    protected string gameplayName = string.Empty;
    protected string refPoseName = string.Empty;
    protected bool looping = true;
    
    // ~IniFile Data

    protected int listIndex;
    protected int frameStart;
    protected int frameEnd;
    public static float defaultPlaySpeed = 1f;
    public static float playSpeedMult = 0.02f;

    protected AnimChannelList channelList;

    public static int publicListIndex = 0;
    public static Skeleton publicSkel = null;
    public static LowGame publicGame = null;

    private static ContentManager currentContentMan = null;

    public static ContentManager CurrentContentMan {
        get { return currentContentMan; }
        set { currentContentMan = value; }
    }

    public int ListIndex {
        get { return listIndex; }
        set { listIndex = value; }
    }

    public string GameplayName {
        get { return gameplayName; }
        set { gameplayName = value; }
    }

    public string RefPoseName {
        get { return refPoseName; }
        set { refPoseName = value; }
    }

    public int FrameStart {
        get { return frameStart; }
        set { frameStart = value; }
    }

    public int FrameEnd {
        get { return frameEnd; }
        set { frameEnd = value; }
    }

    public bool Looping {
        get { return looping; }
        set { looping = value; }
    }

    public AnimChannelList ChannelList {
        get { return channelList; }
    }

    public AnimClip( int newListIndex ) {
        listIndex = newListIndex;
        // oldFileVersion is static, so every new clip resets it to 0.1 for all clips.
        oldFileVersion = 0.1f;
        fileVersion = 0.11f;
    }

    public static float oldFileVersion = 0;

    // Build a new complete channel list using the reference pose, and retain channels that
    // match up with the current channel list.

    private void RecursiveBuildTree( ref AnimChannelList addList, AnimChannelList addTo, AnimChannelList oldList, AnimChannelList originalList, AnimNode matchJoint, bool parentStartChild ) {
        // One fresh node per joint, tagged with this clip's listIndex and the joint's id.
        AnimChannelList newNode = new AnimChannelList( listIndex, matchJoint.id, this );

        if ( originalList != null ) {
            AnimChannelList match = null;
            // Searches the whole old tree for the same joint id; a match hands over its
            // ChannelHead so existing channel data survives the rebuild, and joints without a
            // match get a node with no copied channels.
            AnimChannelList.RecursiveFindByJointId( originalList, matchJoint.id, ref match );
            if ( match != null ) {
                newNode.ChannelHead = match.ChannelHead;
            }
        }

        bool headChange = false;
        // On the first call addList is null, so the root joint's node becomes both head and attach
        // point; headChange then skips the root joint's Next chain, so only the root joint and its
        // descendants get nodes.
        if ( addList == null ) {
            headChange = true;
            addList = newNode;
            addTo = newNode;
        }
        else {
            // A first child is attached under its parent's new node (oldList), and addTo is
            // reassigned to it, so when that child recurses into its Next chain the siblings are
            // added under the same parent.
            if ( parentStartChild && oldList != null ) {
                addTo = oldList;
            }
            addTo.SetChildDirect( newNode );
        }

        bool hasStartChild = ( matchJoint.StartChild != null );
        bool hasNext = ( matchJoint.Next != null );

        if ( !headChange ) {
            if ( hasNext ) {
                oldList = newNode;
                RecursiveBuildTree( ref addList, addTo, oldList, originalList, matchJoint.Next, false );
            }
        }

        if ( hasStartChild ) {
            oldList = newNode;
            RecursiveBuildTree( ref addList, addTo, oldList, originalList, matchJoint.StartChild, true );
        }
    }

    public void BuildTree( Skeleton refPose, AnimChannelList originalList ) {
        AnimChannelList retHead = null;
        if ( refPose != null && refPose.JointStart != null ) {
            // With no reference pose or no start joint, retHead stays null and channelList is
            // cleared, discarding the previous tree.
            RecursiveBuildTree( ref retHead, null, null, originalList, refPose.JointStart, false );
        }
        channelList = retHead;
    }

    /// <summary>
    /// Needs a non-null trimList, since it is used before any check; TrimFrames therefore needs
    /// channelList built first.
    /// </summary>
    private void RecursiveTrimFrames( AnimChannelList trimList, float newStart, float newEnd ) {
        trimList.TrimFrames( newStart, newEnd );
        if ( trimList.StartChild != null ) {
            RecursiveTrimFrames( trimList.StartChild, newStart, newEnd );
        }
        if ( trimList.Next != null ) {
            RecursiveTrimFrames( trimList.Next, newStart, newEnd );
        }
    }

    public void TrimFrames( float newStart, float newEnd ) {
        RecursiveTrimFrames( channelList, newStart, newEnd );
    }

    private void RecursiveNormalizeFrameBounds( AnimChannelList animList, int frameDifference ) {
        animList.NormalizeFrameBounds( frameDifference );
        if ( animList.StartChild != null ) {
            RecursiveNormalizeFrameBounds( animList.StartChild, frameDifference );
        }
        if ( animList.Next != null ) {
            RecursiveNormalizeFrameBounds( animList.Next, frameDifference );
        }
    }

    public void NormalizeFrameBounds() {
        // Shifts the clip so it starts at frame 1 with the same span: FrameStart 10 and FrameEnd
        // 25 give span 15, diff 9, new bounds 1 to 16, and every channel node is shifted by 9.
        int frameSpan = FrameEnd - FrameStart;

        int diff = FrameStart - 1;
        FrameStart = 1;
        FrameEnd = frameSpan + FrameStart;

        RecursiveNormalizeFrameBounds( channelList, diff );
    }

    /// <summary>
    /// Fields are written in the order Load reads them after LoadHeader: name, version, looping,
    /// start frame, end frame, then the skeleton's animation data.
    /// </summary>
    public void Save( FileStream fs, Skeleton useSkel ) {
        AnimNode.AddTextLine( fs, GameplayName );
        AnimNode.AddTextLine( fs, fileVersion.ToString() );
        AnimNode.AddTextLine( fs, looping.ToString() );
        AnimNode.AddTextLine( fs, FrameStart.ToString() );
        AnimNode.AddTextLine( fs, FrameEnd.ToString() );
        useSkel.SaveAnim( fs, fileVersion );
    }

    public void LoadHeader( ByteArray sr ) {
        GameplayName = AnimNode.ReadString( sr );
    }

    public void Load( ByteArray sr, Skeleton useSkel, ContentManager contentMan ) {
        // The version read from the stream, not this clip's fileVersion field, is passed to the
        // skeleton, so its data is parsed by the format it was saved in.
        float inFileVersion = AnimNode.ReadFloat( sr );
        looping = AnimNode.ReadBool( sr );
        FrameStart = AnimNode.ReadInt( sr );
        FrameEnd = AnimNode.ReadInt( sr );
        useSkel.LoadAnim( sr, inFileVersion, contentMan );
    }
}
