using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace LowLevel
{
    /*!
    AnimChannelList is the is a linked list that represents animation for a certain property or properties.
    THIS CLASS STARTED PRETTY WILD AND HAS NOT BECOME VERY STRUCTURED YET.
    */
    public class AnimChannelList
    {
        // This is the head of this linked list.
        protected AnimChannel head;

        // This animlist may have a child.
        protected AnimChannelList startChild;
        /// <summary>
        /// Sibling lists at the same level form a doubly linked list; children hang off startChild.
        /// </summary>
        protected AnimChannelList next;
        protected AnimChannelList prev;
        protected AnimChannelList parent;

        // This is the clip that owns this List.
        protected AnimClip ownerClip;

        public AnimChannel ChannelHead
        {
            get { return this.head; }
            set { this.head = value; }
        }

        public AnimChannelList StartChild
        {
            get { return this.startChild; }
        }

        public AnimChannelList Next
        {
            get { return this.next; }
        }

        public AnimChannelList Prev
        {
            get { return this.prev; }
        }

        public AnimChannelList Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }

        public AnimClip OwnerClip
        {
            get
            {
                return this.ownerClip;
            }

            set
            {
                this.ownerClip = value;
            }
        }

        /// <summary>
        /// -1 means no joint has been assigned yet.
        /// </summary>
        public int jointId = -1;

        public int animClipIndex = -1;

        public AnimChannelList(int newAnimClipIndex, int newJointId, AnimClip newOwnerClip)
        {
            this.animClipIndex = newAnimClipIndex;
            this.jointId = newJointId;
            this.ownerClip = newOwnerClip;
        }

        /// <summary>
        /// Creates the head channel on first use; existing keys at the same frame are overwritten.
        /// </summary>
        public void AddNewInfo(float newFrameNum, JointSpaceInfo newInfo)
        {
            // Note: This only adds to the head element.  Meaning,
            // if this channel has more channels within it, they will
            // not be accessable.

            if (this.head == null)
            {
                this.head = new AnimChannel(this);
            }

            this.head.AddNode(newFrameNum, newInfo, null);
        }

        public void AddNode(AnimChannelNode newNode)
        {
            // Note: This only adds to the head element.  Meaning,
            // if this channel has more channels within it, they will
            // not be accessable.

            if (this.head == null)
            {
                this.head = new AnimChannel(this);
            }

            this.head.AddNode(newNode);
        }

        public AnimChannelNode DeleteFrame(float newFrameNum, float newVal)
        {
            if (this.head != null)
            {
                return this.head.DeleteFrame(newFrameNum);
            }
            return null;
        }

        public bool CopyFrame(float newFrameNum, ref AnimChannelNode destNode)
        {
            bool returnBool = false;
            if (this.head != null)
            {
                // The |= makes returnBool true when the head channel copied a frame; with no head
                // it stays false.
                returnBool |= this.head.CopyFrame(newFrameNum, ref destNode);
            }
            return returnBool;
        }

        public bool FrameExists(float newFrameNum)
        {
            if (this.head != null)
            {
                return this.head.FrameExists(newFrameNum);
            }
            return false;
        }

        /// <summary>
        /// Walks the sibling chain to its last element; recursion depth grows with the number of
        /// siblings.
        /// </summary>
        public static AnimChannelList RecursiveFindNextEnd(AnimChannelList node)
        {
            if (node.next == null)
            {
                return node;
            }
            return RecursiveFindNextEnd(node.next);
        }
        public void SetChildDirect(AnimChannelList newChild)
        {
            newChild.parent = this;
            if (this.startChild == null)
            {
                this.startChild = newChild;
            }
            else
            {
                // New children go at the end of the sibling chain, so children keep the order they
                // were added in.
                AnimChannelList foundLast = RecursiveFindNextEnd(this.startChild);
                foundLast.next = newChild;
                newChild.prev = foundLast;
            }
        }

        /// <summary>
        /// Searches siblings and then children without stopping at the first match, so if joint ids
        /// repeat, the last match visited wins. foundList is left untouched when nothing matches.
        /// </summary>
        public static void RecursiveFindByJointId(AnimChannelList clist, int findId, ref AnimChannelList foundList)
        {
            if (clist.jointId == findId)
            {
                foundList = clist;
            }
            if (clist.Next != null)
            {
                RecursiveFindByJointId(clist.Next, findId, ref foundList);
            }

            if (clist.StartChild != null)
            {
                RecursiveFindByJointId(clist.StartChild, findId, ref foundList);
            }
        }

        public bool GetInfo(float frameNum, ref JointSpaceInfo info)
        {
            if (this.head != null)
            {
                if (this.head.GetInfo(frameNum, ref info) == true)
                {
                    return true;
                }
            }
            return false;
        }

        public bool GetKeyframeInfo(float frameNum, ref JointSpaceInfo info)
        {
            if (this.head != null)
            {
                if (this.head.GetKeyframeInfo(frameNum, ref info) == true)
                {
                    return true;
                }
            }
            return false;
        }

        public bool GetEditorInfo(float frameNum, ref JointSpaceInfo info)
        {
            if (this.head != null)
            {
                if (this.head.GetEditorInfo(frameNum, ref info) == true)
                {
                    return true;
                }
            }
            return false;
        }

        public float GetPreviousKeyframe(float frameNum)
        {
            if (this.head != null)
            {
                return this.head.GetPreviousKeyframe(frameNum);
            }
            // 0 is returned when there are no keys, which is not the same as AnimChannel's own
            // fallback of 1.
            return 0.0f;
        }

        public float GetAdjacentKeyframe(float frameNum, AnimChannel.DIRECTION direction)
        {
            if (this.head != null)
            {
                return this.head.GetAdjacentKeyframe(frameNum, direction);
            }
            return 0.0f;
        }

        public void CalcTangents(int changedFrame)
        {
            if (this.head != null)
            {
                this.head.CalcTangents(changedFrame);
            }
        }

        public void TrimFrames(float newStart, float newEnd)
        {
            if (this.head != null)
            {
                this.head.TrimFrames(newStart, newEnd);
            }

        }

        public void NormalizeFrameBounds(int frameDifference)
        {
            if (this.head != null)
            {
                this.head.NormalizeFrameBounds(frameDifference);
            }
        }

        /// <summary>
        /// Format: channel-exists flag, joint id, then the channel data only when the flag is true.
        /// Load reads the same fields in the same order.
        /// </summary>
        public void Save(FileStream fs, float version)
        {
            bool channelExists = (this.head != null);

            AnimNode.AddTextLine(fs, channelExists.ToString());
            AnimNode.AddTextLine(fs, this.jointId.ToString());

            if (channelExists == true)
            {
                this.head.Save(fs, version);
            }

        }

        public void Load(ByteArray sr, float version, ContentManager contentMan)
        {
            bool channelExists;

            channelExists = AnimNode.ReadBool(sr);  // Just a number, but with the true/false in there.
            this.jointId = AnimNode.ReadInt(sr);

            // A channel is only created when one was saved, so lists saved empty stay with a null
            // head.
            if (channelExists == true)
            {
                this.head = new AnimChannel(this);
                this.head.Load(sr, version, contentMan);
            }

        }
}


    /*!
    AnimChannel always retains its head channel. The adding functions create a channel node in this channel 
    list if one does not already exist.  Deleting a channel node is the only reason for ChannelTail and ChannelHead
    pointers to differ.  However, Channel still will NOT be deleted until the app exits.
    */
    public class AnimChannel
    {
        /// <summary>
        /// The values are signed step directions, -1, 0 and +1.
        /// </summary>
        public enum DIRECTION
        {
            PREVIOUS = -1,
            NONE = 0,
            NEXT = 1,
        }

        // AnimChannel always retains this head.
        protected AnimChannel next;
        protected AnimChannel prev;

        /// <summary>
        /// Nodes are kept in ascending FrameNum order; lookups below depend on that sorting.
        /// </summary>
        protected AnimChannelNode nodeHead;
        protected AnimChannelNode nodeTail;

        // A reference to the AnimChannelList that this channel belongs to.
        protected AnimChannelList parentList;

        public AnimChannel Next
        {
            get
            {
                return this.next;
            }
            set
            {
                this.next = value;
            }
        }
        public AnimChannel Prev
        {
            get
            {
                return this.prev;
            }
            set
            {
                this.prev = value;
            }
        }

        public AnimChannelNode NodeHead
        {
            get
            {
                return this.nodeHead;
            }
            set
            {
                this.nodeHead = value;
            }
        }
        public AnimChannelNode NodeTail
        {
            get
            {
                return this.nodeTail;
            }
            set
            {
                this.nodeTail = value;
            }
        }
        public AnimChannelList ParentList
        {
            get
            {
                return this.parentList;
            }
            set
            {
                this.parentList = value;
            }
        }

        public AnimChannel(AnimChannelList newList)
        {
            this.parentList = newList;
        }
        
        /// <summary>
        /// Blends from checkNode to the key after it. On a looping clip, the last key blends into
        /// the head key, which is placed at head frame + FrameEnd - 1. For example, with head at 1
        /// and FrameEnd 30, the wrapped key sits at frame 30.
        /// </summary>
        private void BlendInfo(AnimChannelNode checkNode, float frameNum, ref JointSpaceInfo info)
        {
            // Now we know we are in between two nodes and can create a transition point.
            // Set next node.
            JointSpaceInfo nextInfo = null;
            AnimChannelNode nextNode = null;
            float nextFrame = -1.0f;
            JointSpaceInfo tanInXNext = null;
            JointSpaceInfo tanInYNext = null;

            nextNode = checkNode.Next;
            bool loopedNode = false;
            if (nextNode == null && this.parentList.OwnerClip.Looping == true)
            {
                nextNode = this.nodeHead;
                loopedNode = true;
            }

            // At frame 0 or below there is no blend, and the key's own value is copied.
            if (nextNode != null && frameNum > 0.0f)
            {
                nextInfo = nextNode.NodeInfo;
                if (loopedNode == true)
                {
                    nextFrame = nextNode.FrameNum + this.parentList.OwnerClip.FrameEnd - 1; // Remove one because you don't want that frame, you want the frame before that frame.
                }
                else
                {
                    nextFrame = nextNode.FrameNum;
                }
                tanInXNext = nextNode.tangentInX;
                tanInYNext = nextNode.tangentInY;
            }

            // Set that next node.
            if (nextInfo != null)
            {
                info.Copy(checkNode.NodeInfo);
                float frameDiff = nextFrame - checkNode.FrameNum;
                // Zero or negative spacing would divide by zero, so info keeps the plain copy of
                // checkNode.
                if (frameDiff > 0.0f) // I wonder if this is taking time... since it happens every frame.
                {
                    float inbetweenVal = (frameNum - checkNode.FrameNum) / frameDiff;
                    info.BlendHermite(nextInfo, inbetweenVal, checkNode.FrameNum, nextFrame,
                        tanInXNext, tanInYNext, checkNode.tangentOutX, checkNode.tangentOutY);
                }
            }
            // If no next nodes, then just copy the this node's info.
            else
            {
                info.Copy(checkNode.NodeInfo);
            }
        }
        public bool GetInfo(float frameNum, ref JointSpaceInfo info)
        {
            // Search through the list for node with the right frame number.
            AnimChannelNode checkNode = this.nodeHead;

            while (checkNode != null)
            {
                if (frameNum >= checkNode.FrameNum)
                {
                    // This finds the last key at or before frameNum; past the final key, frameNum
                    // still goes to BlendInfo, which then wraps or holds.
                    if (checkNode.Next == null || frameNum < checkNode.Next.FrameNum)
                    {
                        // SpecialCase
                        // We probably have a 1 frame anim, so just pose it.
                        if (checkNode.FrameNum == 0 && checkNode.Next == null)
                        {
                            ; // pass
                        }
                        else
                        {
                            // Found general node case.
                            BlendInfo(checkNode, frameNum, ref info);
                            return true;
                        }
                    }
                }
                checkNode = checkNode.Next;
            }
            return false;
        }
        /// <summary>
        /// Matches exact key frames only, with no blending between keys.
        /// </summary>
        public bool GetKeyframeInfo(float frameNum, ref JointSpaceInfo info)
        {
            AnimChannelNode checkNode = this.nodeHead;
            while (checkNode != null)
            {
                if (frameNum == checkNode.FrameNum)
                {
                    info.Copy(checkNode.NodeInfo);
                    return true;
                }
                checkNode = checkNode.Next;
            }
            return false;
        }
        // This gets info regardless of recording on/off status.
        public bool GetEditorInfo(float frameNum, ref JointSpaceInfo info)
        {
            // Search through the list for node with the right frame number.
            AnimChannelNode checkNode = this.nodeHead;

            while (checkNode != null)
            {
                // Keys at frame 0 are skipped, so editing only blends keys from frame 1 on.
                if (checkNode.FrameNum != 0 && frameNum >= checkNode.FrameNum)
                {
                    if (checkNode.Next == null || frameNum < checkNode.Next.FrameNum)
                    {
                        // Found general node case.
                        BlendInfo(checkNode, frameNum, ref info);
                        return true;
                    }
                }
                checkNode = checkNode.Next;
            }
            return false;
        }
        /// <summary>
        /// The tangent is the frame span and value change, e.g. from (frame 2, value 10) to (frame
        /// 6, value 18) it gives (4, 8).
        /// </summary>
        public static void CalcTan(float val, float nextVal, float currFrame, float nextFrame, ref float setTanX, ref float setTanY)
        {
            setTanX = nextFrame - currFrame;
            setTanY = nextVal - val;
        }
        public void LevelTangent(AnimChannelNode checkNode, JointSpaceInfo.InfoType infoType)
        {
            AnimChannelNode prevNode = checkNode.Prev;
            AnimChannelNode nextNode = checkNode.Next;
            // On looping clips, the first key uses the last key as its neighbour, and the last key
            // uses the first one, unless that would pair a key with itself.
            if (prevNode == null && this.ParentList.OwnerClip.Looping == true) // I know i have two if statements - but two cases, i like these separate.
            {
                if (nextNode == null || nextNode.FrameNum != this.nodeTail.FrameNum)
                {
                    prevNode = this.nodeTail;
                }
            }
            if (nextNode == null && this.ParentList.OwnerClip.Looping == true)
            {
                if (prevNode == null || prevNode.FrameNum != this.nodeHead.FrameNum)
                {
                    nextNode = this.nodeHead;
                }
            }
            if (prevNode != null && nextNode != null)
            {
                Vector2 newTan = Vector2.Zero;
                CalcTan(prevNode.NodeInfo.GetValue(infoType), nextNode.NodeInfo.GetValue(infoType),
                    prevNode.FrameNum, nextNode.FrameNum, ref (newTan.X), ref (newTan.Y));
                // Halving the neighbour span gives a smooth tangent; with keys on both sides the
                // in and out tangents are equal.
                newTan *= .5f;
                checkNode.tangentInX.SetValueNoScale(infoType, newTan.X);
                checkNode.tangentInY.SetValue(infoType, newTan.Y);
                checkNode.tangentOutX.SetValueNoScale(infoType, newTan.X);
                checkNode.tangentOutY.SetValue(infoType, newTan.Y);
            }
            else if (prevNode != null)
            {
                Vector2 newTan = Vector2.Zero;
                CalcTan(prevNode.NodeInfo.GetValue(infoType), checkNode.NodeInfo.GetValue(infoType),
                    prevNode.FrameNum, checkNode.FrameNum, ref (newTan.X), ref (newTan.Y));
                newTan = newTan * .5f;                
                checkNode.tangentInX.SetValueNoScale(infoType, newTan.X);
                checkNode.tangentInY.SetValue(infoType, newTan.Y);
            }
            else if (nextNode != null)
            {
                Vector2 newTan = Vector2.Zero;
                CalcTan(checkNode.NodeInfo.GetValue(infoType), nextNode.NodeInfo.GetValue(infoType),
                    checkNode.FrameNum, nextNode.FrameNum, ref (newTan.X), ref (newTan.Y));
                newTan = newTan * .5f;                
                checkNode.tangentOutX.SetValueNoScale(infoType, newTan.X);
                checkNode.tangentOutY.SetValue(infoType, newTan.Y);
            }
            else
            {
                // A lone key gets flat tangents: X holds its own frame and Y is zero.
                checkNode.tangentInX.SetValueNoScale(infoType, checkNode.FrameNum);
                checkNode.tangentInY.SetValue(infoType, 0.0f);
                checkNode.tangentOutX.SetValueNoScale(infoType, checkNode.FrameNum);
                checkNode.tangentOutY.SetValue(infoType, 0.0f);
            }
        }
        /// <summary>
        /// Recomputes tangents only for keys at the changed frame, keys whose next or previous key
        /// is at that frame, and keys never computed before. Keys below frame 1 are left alone.
        /// </summary>
        public void CalcTangents(int changedFrame)
        {
            AnimChannelNode currNode = this.nodeHead;
            AnimChannelNode currLoopStart = null;
            AnimChannelNode currLoopEnd = null;
            bool loopTansUpdatted = false;

            while(currNode != null)
            {
                bool changeOccured = false;
                AnimChannelNode nextNode = currNode.Next;
                AnimChannelNode prevNode = currNode.Prev;
                if (currNode.FrameNum >= 1)
                {
                    if (currLoopStart == null)
                    {
                        currLoopStart = currNode;
                        loopTansUpdatted = currLoopStart.tangentsUpdatted;
                    }
                    else
                    {
                        currLoopEnd = currNode;
                    }

                    // The last key treats the first key at frame 1 or later as its next key, so
                    // the loop seam is updated when the start changes.
                    if (nextNode == null)
                    {
                        nextNode = currLoopStart;
                    }
                    // Likewise the first key takes the last key as its previous key.
                    if (prevNode == null)
                    {
                        prevNode = this.nodeTail;
                    }

                    if (currNode.FrameNum == changedFrame || currNode.tangentsUpdatted == false ||
                        (nextNode != null && nextNode.FrameNum == changedFrame) ||
                        (prevNode != null && prevNode.FrameNum == changedFrame))
                    {
                        // Been changed, update tan.
                        for (int i = 0; i < (int)JointSpaceInfo.InfoType.MAX; ++i)
                        {
                            this.LevelTangent(currNode, (JointSpaceInfo.InfoType)i);
                        }

                        changeOccured = true;
                    }
                }
                float currFrame = currNode.FrameNum;
                // The flag is never cleared here, so once computed a key is only recomputed when a
                // neighbour's frame changes.
                currNode.tangentsUpdatted = ((currNode.tangentsUpdatted == true) || (changeOccured == true));

                currNode = currNode.Next;
            }
        }

        public float GetPreviousKeyframe(float frameNum)
        {
            AnimChannelNode foundNode = this.nodeHead;
            while (foundNode != null)
            {
                if (frameNum > foundNode.FrameNum)
                {
                    if (foundNode.Next == null || frameNum <= foundNode.Next.FrameNum)
                    {
                        return foundNode.FrameNum;
                    }
                }
                foundNode = foundNode.Next;
            }
            // With no earlier key this returns 1, the first usable frame, rather than frameNum.
            return 1.0f;
        }

        public float GetAdjacentKeyframe(float frameNum, AnimChannel.DIRECTION direction)
        {
            AnimChannelNode foundNode = this.nodeHead;

            if (nodeHead != null)
            {
                // If frameNum is before the first key, foundNode stays at the head, so NEXT gives
                // the head key.
                if (frameNum < nodeHead.FrameNum)
                {
                    // pass
                }
                else
                {
                    while (foundNode != null)
                    {
                        if (frameNum >= foundNode.FrameNum)
                        {
                            if (foundNode.Next == null || frameNum < foundNode.Next.FrameNum)
                            {
                                break;
                            }
                        }
                        foundNode = foundNode.Next;
                    }
                }
            }
            
            if (foundNode != null)
            {
                if (direction == AnimChannel.DIRECTION.NEXT)
                {
                    // From a key or between two keys, NEXT steps to the key that follows.
                    if (foundNode.FrameNum <= frameNum)
                    {
                        foundNode = foundNode.Next;
                    }

                    if (foundNode != null)
                    {
                        return foundNode.FrameNum;
                    }
                    // Past the last key, NEXT wraps to the first key.
                    return this.nodeHead.FrameNum;
                }
                else if (direction == AnimChannel.DIRECTION.PREVIOUS)
                {
                    // From a key, or from before the first key, PREVIOUS steps back one key.
                    if (foundNode.FrameNum >= frameNum)
                    {
                        foundNode = foundNode.Prev;
                    }

                    if (foundNode != null)
                    {
                        return foundNode.FrameNum;
                    }

                    // Wrap around in this case to last frame.
                    foundNode = nodeHead;
                    while (foundNode.Next != null)
                    {
                        foundNode = foundNode.Next;
                    }
                    return foundNode.FrameNum;

                }
            }
            return frameNum;
        }

        public void AddNode(AnimChannelNode newNode)
        {
            // Not used to update data, but will edit existing frames.
            AddNode(newNode.FrameNum, newNode.NodeInfo, newNode);
        }
        public void AddNode(float newFrameNum, JointSpaceInfo newInfo, AnimChannelNode newNode)
        {
            // Not used to update data, but will edit existing frames.

            // Search through the list for node with the right frame number.
            AnimChannelNode checkNode = this.nodeHead;
            AnimChannelNode prevNode = null;
            AnimChannelNode foundNode = null;
            AnimChannelNode nodeInBetween = null;
            while (checkNode != null)
            {
                // Checks order first, so a frame between two keys is inserted before the first
                // larger key.
                if (prevNode == null || prevNode.FrameNum < newFrameNum)
                {
                    if (newFrameNum < checkNode.FrameNum)
                    {
                        nodeInBetween = checkNode;
                        break;
                    }
                }

                if (newFrameNum == checkNode.FrameNum)
                {
                    foundNode = checkNode;
                    break;
                }
                prevNode = checkNode;
                checkNode = checkNode.Next;
            }

            // If this already contains the node, then just set info.
            if (foundNode != null)
            {
                // An existing key at this frame has its info overwritten; no duplicate frames are
                // created.
                foundNode.NodeInfo.Set(newInfo);
            }
            else
            {
                // Create a new node to add to the list if one is not supplied.
                if (newNode == null)
                {
                    newNode = new AnimChannelNode(newFrameNum);
                    newNode.NodeInfo.Set(newInfo);
                }

                if (this.nodeHead == null)// If list is empty, first add.
                {
                    this.nodeHead = newNode;
                    this.nodeTail = newNode;
                    newNode.Parent = this;
                }
                // Otherwise if list not empty, add this node to the list.
                else if (nodeInBetween != null)
                {
                    nodeInBetween.InsertNode(newNode);
                }
                else if (prevNode != null)
                {
                    prevNode.AddNodeEnd(newNode);
                }

                // Keeps nodeTail pointing at the last node after the insert.
                if (newNode.Next == null)
                {
                    this.nodeTail = newNode;
                }
            }
        }

        public AnimChannelNode DeleteFrame(float newFrameNum)
        {
            // Search through the list for node with the right frame number.
            AnimChannelNode checkNode = this.nodeHead;
            while (checkNode != null)
            {
                if (newFrameNum == checkNode.FrameNum)
                {
                    // Reset tail if deleting it.
                    if (checkNode == this.nodeTail)
                    {
                        // The tail is moved back before unlinking so it never points at a removed
                        // node.
                        this.nodeTail = this.nodeTail.Prev;
                    }
                    checkNode.Delete();
                    return checkNode;
                }
                checkNode = checkNode.Next;
            }
            return null;
        }

        public bool CopyFrame(float newFrameNum, ref AnimChannelNode destNode)
        {
            // Search through the list for node with the right frame number.
            AnimChannelNode checkNode = this.nodeHead;
            bool returnBool = false;
            while (checkNode != null && returnBool == false)
            {
                if (newFrameNum == checkNode.FrameNum)
                {
                    checkNode.Copy(ref destNode);
                    returnBool = true;
                }
                checkNode = checkNode.Next;
            }
            return returnBool;
        }

        public bool FrameExists(float newFrameNum)
        {
            // Search through the list for node with the right frame number.
            AnimChannelNode checkNode = this.nodeHead;
            while (checkNode != null)
            {
                if (newFrameNum == checkNode.FrameNum)
                {
                    return true;
                }
                checkNode = checkNode.Next;
            }
            return false;
        }


        // I want to just leave these on the channel list.

        public void TrimFrames(float newStart, float newEnd)
        {
            AnimChannelNode checkNode = this.nodeHead;

            while (checkNode != null)
            {
                if (checkNode.FrameNum < newStart)
                {
                    // Reset tail if deleting it.
                    if (checkNode == this.nodeTail)
                    {
                        this.nodeTail = this.nodeTail.Prev;
                    }
                    checkNode.Delete();
                    // Deleting breaks the walk, so it restarts from the head; this makes trimming
                    // O(n²) in the worst case.
                    checkNode = this.nodeHead;
                }
                else if (checkNode.FrameNum > newEnd)
                {
                    // Reset tail if deleting it.
                    if (checkNode == this.nodeTail)
                    {
                        this.nodeTail = this.nodeTail.Prev;
                    }
                    checkNode.Delete();
                    // A good idea is to just start at the head
                    // again if deleting so the loop isn't messed up.
                    // I did this because otherwise I would have to guess
                    // where the checknode went.
                    checkNode = this.nodeHead;
                }
                // After a restart the new head is checked before moving on.
                else if (checkNode != null)
                {
                    checkNode = checkNode.Next;
                }
            }
        }

        // I want to just leave these on the channel list.
        public void NormalizeFrameBounds(int frameDifference)
        {
            AnimChannelNode checkNode = this.nodeHead;
            while (checkNode != null)
            {
                // Shifts every key by the same amount, e.g. a difference of 4 moves frame 5 to 1.
                checkNode.FrameNum = checkNode.FrameNum - frameDifference;
                checkNode = checkNode.Next;
            }
        }

        public void Save(FileStream fs, float version)
        {
            AnimChannelNode checkNode = this.nodeHead;

            bool[] infoTypeExists = new bool[(int)(JointSpaceInfo.InfoType.MAX)];
            // set existing to false.
            for (int i = 0; i < infoTypeExists.Length; ++i)
            {
                infoTypeExists[i] = false;
            }

            int nodeCount = 0;

            // See which info types exist.
            while (checkNode != null)
            {
                for (int i = 0; i < infoTypeExists.Length; ++i)
                {
                    // A value type is only saved if some key has a non-zero value for it; when it
                    // is all zero it is written as false and skipped.
                    if (checkNode.NodeInfo.GetValue((JointSpaceInfo.InfoType)i) != 0.0f)
                    {
                        infoTypeExists[i] = true;
                    }
                }
                checkNode = checkNode.Next;
                nodeCount++;
            }
            // With every value zero the first type is still saved, so the key frames are kept.
            if (nodeCount > 0 && System.Array.IndexOf(infoTypeExists, true) == -1)
            {
                infoTypeExists[0] = true;
            }

            // Format: node count, then for each info type an exists flag followed by six lines per
            // node: frame, value, tanInX, tanInY, tanOutX, tanOutY.
            AnimNode.AddTextLine(fs, nodeCount.ToString());

            // Save it.
            for (int i = 0; i < infoTypeExists.Length; ++i)
            {
                JointSpaceInfo.InfoType currInfoType = (JointSpaceInfo.InfoType)(i);
                AnimNode.AddTextLine(fs, infoTypeExists[i].ToString());
                if (infoTypeExists[i] == true) // If we need to save this, lets save it all up!
                {
                    checkNode = this.nodeHead;
                    while (checkNode != null)
                    {
                        AnimNode.AddTextLine(fs, checkNode.FrameNum.ToString());
                        AnimNode.AddTextLine(fs, checkNode.NodeInfo.GetValue(currInfoType).ToString());
                        AnimNode.AddTextLine(fs, checkNode.tangentInX.GetValue(currInfoType).ToString());
                        AnimNode.AddTextLine(fs, checkNode.tangentInY.GetValue(currInfoType).ToString());
                        AnimNode.AddTextLine(fs, checkNode.tangentOutX.GetValue(currInfoType).ToString());
                        AnimNode.AddTextLine(fs, checkNode.tangentOutY.GetValue(currInfoType).ToString());
                        checkNode = checkNode.Next;
                    }
                }
            }
        }

        public void Load(ByteArray sr, float version, ContentManager contentMan)
        {
            int numNodes = AnimNode.ReadInt(sr);
            for (int j = 0; j < numNodes; ++j)
            {
                // Placeholder keys at frames 0..n-1 are made first so there are nodes to fill;
                // their real frames are read further down.
                JointSpaceInfo.animChannelLoad_zeroInfo.DefaultSet();

                AddNode(j, JointSpaceInfo.animChannelLoad_zeroInfo, null);
            }

            for (int i = 0; i < (int)JointSpaceInfo.InfoType.MAX; ++i)
            {
                JointSpaceInfo.InfoType currInfoType = (JointSpaceInfo.InfoType)(i);
                bool exists = AnimNode.ReadBool(sr);
                if (exists == true)
                {
                    AnimChannelNode tempNode = this.nodeHead;
                    while (tempNode != null)
                    {
                        // The frame is rewritten for each saved info type; the last one read is
                        // kept. If no type is saved, the placeholder frames stay.
                        tempNode.FrameNum = AnimNode.ReadFloat(sr);
                        float tempFloat = AnimNode.ReadFloat(sr);
                        tempNode.NodeInfo.SetValue(currInfoType, tempFloat);

                        tempFloat = AnimNode.ReadFloat(sr);
                        // Tangent X uses SetValue here, while LevelTangent uses SetValueNoScale.
                        tempNode.tangentInX.SetValue(currInfoType, tempFloat);

                        tempFloat = AnimNode.ReadFloat(sr);
                        tempNode.tangentInY.SetValue(currInfoType, tempFloat);

                        tempFloat = AnimNode.ReadFloat(sr);
                        tempNode.tangentOutX.SetValue(currInfoType, tempFloat);

                        tempFloat = AnimNode.ReadFloat(sr);
                        tempNode.tangentOutY.SetValue(currInfoType, tempFloat);

                        tempNode = tempNode.Next;
                    }
                }
            }
        }
    }
}
