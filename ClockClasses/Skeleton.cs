using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using EHelp;

//Scene will parent skeleton. Scene doesn't do much except store information like scale, angle, pos.
//Skeleton is just an offset tree of joints that draw in a 0.0 - 1.0 space. 
//The child is the start of the tree. 
//0,0 will be top left of draw area, while 1,1 bottom right.
//Joints describe sprite quads. Each joint is a quad, with its own scale, angle, pos relative to the parent.

//For now scale, angle, pos will effect children joints like with Flash. 
//They will allow the user to describe easier animations.

public class Skeleton: AnimNode
{
    /////////////////////////
    //Data
    /////////////////////////
    
    //Skeleton contains only Joints in the skeleton's 
    //directed tree. 

    //This allows for two different references
    public Joint jointStartCopy =  null;

    /// <summary>
    /// The joint tree root is whatever AnimNode.StartChild holds, cast to Joint, so anything else
    /// stored there throws on read.
    /// </summary>
    public Joint JointStart
    {
        //The start of the Joint Tree
        get 
        {
            return (Joint)StartChild; 
        }

        set
        {
            // A null value is allowed and clears the start without touching any flag.
            if (value != null)
            {
                //Set the flag so that the joint will
                //save out as the jointStart.
                value.IsJointStart = true;
            }
            // With no tree yet, the value goes through the Child setter; with a tree, only
            // startChild is replaced and the old start's siblings and children are not moved
            // across.
            if (startChild == null) //If Total destruction of tree.
            {
                Child = value;
            }
            else
            {
                startChild = value;
            }
        }
    }


    //Verlet simulation may follow the skeleton, and replace delta's.
    protected VerletNode verletNodes = null;
    public VerletNode VerletNodes
    {
        get
        {
            return verletNodes;
        }
    }


    /////////////////////////
    //Functions
    /////////////////////////
    
    public Skeleton(string nodeName): base(nodeName)
    {
        // Every new skeleton restarts the shared static id counter, so joint names made by
        // AddJoint begin again at "Joint0" for each skeleton.
        Joint.nodeIdNum = 0;
    }

    
    public void MakeJointStartCopy()
    {
        // The copy is kept apart from the tree and is never linked into it, so editing the live
        // tree leaves it unchanged.
        Joint jointStart = (Joint)startChild;
        if (jointStart != null)
        {
            jointStartCopy = new Joint(jointStart.DrawNode, jointStart.Pos,
                                       "jointStartCopy");
            jointStartCopy.Copy(jointStart);
        }
    }


    /*First joint of the tree must have its parent set.
      Can't set parentJoint of the first joint a add, 
      or can't add a parent that doesn't exist*/
    public Joint AddJoint(Scene drawNode, Vector2 startPos)
    {
        // The joint name comes from the static counter, which Load also overwrites with the value
        // saved in the file.
        Joint retJoint = new Joint(drawNode, startPos,
                                   "Joint" + Joint.nodeIdNum);

        // The first joint added becomes the start, and nothing else is searched for it.
        if (JointStart == null)
        {
            JointStart = retJoint;
            return retJoint;
        }
        
        AnimNode lastInTreeParentNode = null;

        //Find the joint in the tree that is currently
        //selected - then add this joint to it as its child.

        RecursiveFindSelected(JointStart, ref lastInTreeParentNode);

        // With no selected joint found, the new joint hangs off the start joint, so adding never
        // fails once a start exists.
        if (lastInTreeParentNode != null)
        {
            lastInTreeParentNode.Child = retJoint;
        }
        else
        {
            JointStart.Child = retJoint;
        }

        return retJoint;
    }


    
    public VerletNode AddVerletNode()
    {
        // New nodes always go at the end of the list, so the save order and load order of verlet
        // nodes stay the same.
        VerletNode v =  new VerletNode("vNode", this);
        if (verletNodes == null)
        {
            verletNodes = v;
            verletNodes.Parent = this;
        }
        else
        {
            // Only the head node gets its Parent set, while later nodes are linked through
            // SetNextDirect.
            AnimNode v_endNode = RecursiveFindNextEnd(verletNodes);
            v_endNode.SetNextDirect(v);
        }

        return v;
    }


    private static string assertBadJointId = "Can't find joint of id: ";
    private static string assertBadJointNode = "vNode not found for joint, id: ";
    private static string assertJointNotNull = "joint was null.";




    /////////////
    //Copy Data
    //////////////

    //Copies just the skeleton.
    private void RecursiveCopyJoint(ref Joint startJoint,
                                    Joint sourceJoint, Joint addTo, Joint oldJoint,
                                    bool parentStartChild)
    {
        // Each copied joint belongs to this skeleton's scene, not the source's, and keeps the
        // source id so GetJoint still finds it by id.
        Joint tempJoint = new Joint(ParentScene, Vector2.Zero, string.Empty);

        tempJoint.Copy(sourceJoint);
        tempJoint.id = sourceJoint.id;

        //Check before going below
        Joint child = (Joint)sourceJoint.StartChild;
        // Child and next are read before recursing, because the copy calls below attach to the new
        // tree and not the source.
        Joint next = (Joint)sourceJoint.Next;


        bool startSet = false;

        if (startJoint == null)
        {
            startSet = true;

            //First joint just becomes start.
            startJoint = tempJoint;

            //The parent might not get assigned yet, so call it add to.
            addTo = tempJoint;
        }
        else
        {
            // For the first child of a joint, oldJoint is the copied parent, so the child attaches
            // there and not to the running addTo.
            if (parentStartChild && oldJoint != null)
            {
                //If my parent is a start child, then use the old joint.
                addTo = oldJoint;
            }

            // Siblings pass the same addTo down, so a later sibling is attached as another child
            // of the same parent.
            addTo.SetChildDirect(tempJoint);
        }

        // The start joint's siblings are never copied, so only the start and its descendants are
        // cloned.
        if (!startSet)
        {
            if (next != null)
            {
                oldJoint = tempJoint;
                RecursiveCopyJoint(ref startJoint, (Joint)sourceJoint.Next,
                                   addTo, oldJoint, false);
            }
        }

        //Its child might draw behind it.
        if (child != null)
        {
            oldJoint = tempJoint;
            RecursiveCopyJoint(ref startJoint, (Joint)sourceJoint.StartChild, 
                               addTo, oldJoint, true);
        }

    }


    /// <summary>
    /// This rebuilds the joint tree from sourceSkel and then poses it at frame 0 using the given
    /// static index.
    /// </summary>
    public void CopySkel(Skeleton sourceSkel, int jointStaticIndex)
    {
        Joint myStart = null;

        //We need to add a dummy, as we can't add the first one yet.
        Joint addToDummy = null;

        // An empty source leaves myStart null, and the JointStart setter then clears this tree.
        if (sourceSkel.JointStart != null)
        {
            RecursiveCopyJoint(ref myStart, sourceSkel.JointStart,
                               addToDummy, null, false);
        }

        //Proper skeletal joint tables are made, but none of the info. in them.

        //So, now I can set:
        //*the skeleton's JointStart.
        JointStart = myStart;

        //the main joint structure should be regenerated
        //as if it was the first time loading.
        //Start on pose 0.
        UpdateTreeEditor(0, 0, jointStaticIndex);

    }

    /// <summary>
    /// Each node is appended through AddVerletNode, so any nodes already on this skeleton stay at
    /// the front of the list.
    /// </summary>
    public void CopyVerlet(Skeleton sourceSkel)
    {
        VerletNode v = sourceSkel.verletNodes;
        while (v != null)
        {
            VerletNode newNode = AddVerletNode();
            newNode.Copy(ParentScene, v);
            v = (VerletNode)v.Next;
        }
    }


    /// <summary>
    /// The reference joint, channel list and skeleton joint trees are walked in step, so they must
    /// have the same shape; a branch missing in refJoint or clist throws on the cast or member
    /// access.
    /// </summary>
    public void RecursiveConnectToRefChannels(Joint refJoint, AnimChannelList clist,
                                              Joint skelJoint)
    {
        skelJoint.refPoseJoint = refJoint;

        // The current list is kept as the previous one before it is replaced, so one older channel
        // list is still available.
        skelJoint.PrevChannelList = skelJoint.ChannelList; 
        skelJoint.ChannelList = clist; 

        if (skelJoint.Next != null)
        {
            RecursiveConnectToRefChannels((Joint)refJoint.Next, clist.Next, (Joint)skelJoint.Next);
        }

        if (skelJoint.StartChild != null)
        {
            RecursiveConnectToRefChannels((Joint)refJoint.StartChild, clist.StartChild, (Joint)skelJoint.StartChild);
        }
    }


    /// <summary>
    /// The check is on refPose, and this skeleton's JointStart is then assumed to be non-null.
    /// </summary>
    public void ConnectToRefChannels(Skeleton refPose, AnimChannelList clist)
    {
        if (refPose.JointStart != null)
        {
            RecursiveConnectToRefChannels(refPose.JointStart, clist, JointStart);
        }
    }


    /// <summary>
    /// refJoint only guides the walk here, and just the layered list is set on each joint.
    /// </summary>
    public void RecursiveConnectLayeredToRefChannels(Joint refJoint, AnimChannelList clist,
                                                     Joint skelJoint)
    {
        skelJoint.LayeredChannelList = clist;

        if (skelJoint.Next != null)
        {
            RecursiveConnectLayeredToRefChannels((Joint)refJoint.Next, clist.Next, (Joint)skelJoint.Next);
        }

        if (skelJoint.StartChild != null)
        {
            RecursiveConnectLayeredToRefChannels((Joint)refJoint.StartChild, clist.StartChild, (Joint)skelJoint.StartChild);
        }
    }


    public void ConnectLayeredToRefChannels(Skeleton refPose, AnimChannelList clist)
    {
        if (refPose.JointStart != null)
        {
            RecursiveConnectLayeredToRefChannels(refPose.JointStart, clist, JointStart);
        }
    }


    /// <summary>
    /// All three links are cleared together, so PrevChannelList does not survive a disconnect.
    /// </summary>
    public void RecursiveDisconnectRefChannels(Joint refJoint, Joint skelJoint)
    {
        skelJoint.refPoseJoint = null;
        skelJoint.PrevChannelList = null; 
        skelJoint.ChannelList = null; 

        if (skelJoint.Next != null)
        {
            RecursiveDisconnectRefChannels((Joint)refJoint.Next, (Joint)skelJoint.Next);
        }

        if (skelJoint.StartChild != null)
        {
            RecursiveDisconnectRefChannels((Joint)refJoint.StartChild, (Joint)skelJoint.StartChild);
        }
    }


    public void DisconnectRefChannels(Skeleton refPose) 
    {
        if (refPose.JointStart != null)
        {
            RecursiveDisconnectRefChannels(refPose.JointStart, JointStart);
        }
    }


    public void RecursiveDisconnectLayeredToRefChannels(Joint refJoint, Joint skelJoint)
    {
        skelJoint.LayeredChannelList = null;

        if (skelJoint.Next != null)
        {
            RecursiveDisconnectLayeredToRefChannels((Joint)refJoint.Next, (Joint)skelJoint.Next);
        }

        if (skelJoint.StartChild != null)
        {
            RecursiveDisconnectLayeredToRefChannels((Joint)refJoint.StartChild, (Joint)skelJoint.StartChild);
        }
    }


    public void DisconnectLayeredToRefChannels(Skeleton refPose) 
    {
        if (refPose.JointStart != null)
        {
            RecursiveDisconnectLayeredToRefChannels(refPose.JointStart, JointStart);
        }
    }


    public void CallbackZeroSkel(AnimNode node)
    {
        Joint j = (Joint)node;
        j.ZeroOut();
    }


    /// <summary>
    /// Every joint in the tree is zeroed through the RecursiveCall callback.
    /// </summary>
    public void CopyZeroSkel()
    {
        RecursiveCall(JointStart, new RecurseCallback(CallbackZeroSkel));
    }


    

    /// <summary>
    /// This asserts when no joint has the id, and then returns null.
    /// </summary>
    public Joint GetJoint(int findId)
    {
        AnimNode findNode = null;
        RecursiveFindNodeById(JointStart, findId, ref findNode);

        //This  mean the joint's data didn't.
        //contain joint ids
        ASSERT(findNode != null, 
               assertBadJointId);

        return (Joint)findNode;
    }


    //VERLET SPECIFIC


    //Never unique all to when loading skeleton,
    //not used for running loaded skel, only for editing.
    //So no need to have duplicate verlet nodes of the same bind-anchor.
    private VerletNode FindVerletChain(Joint involvedJoint)
    {
        // A joint's own VerletChain wins; otherwise the first node anchored at either end is
        // returned, so later nodes sharing an anchor are never found.
        ASSERT(involvedJoint != null, assertJointNotNull);

        //For simulation, should always return a valid verlet node.
        if (involvedJoint.VerletChain != null)
        {
            return involvedJoint.VerletChain;
        }

        VerletNode v = verletNodes;

        //First try to find it as the start ancestor node
        while (v != null)
        {
            if (v.StartJointAnchor == involvedJoint)
            {
                return v;
            }

            if (v.EndJointAnchor == involvedJoint)
            {
                return v;
            }

            v = (VerletNode)v.Next;
        }

        return null;
    }


    //Used when modifying the skeleton at run-time. 
    public void ReprocessJoint(Joint joint, float timeStep, float lengthCap, int jointStaticIndex)
    {
        //If verlet lets a delta get off from the through-put line, then
        //we should rewind the simulation to keep the skeleton from being broken.

        //If is verlet node is the node controlling.
        VerletNode v = FindVerletChain(joint);

        //All simulation lines should have a bind-source
        ASSERT(v != null, assertBadJointNode);


        //Cap length of joint that bends to verlet simulation
        if (lengthCap > 0)
        {
            // The cap is a multiple of the chain's total length. For example, lengthCap 1.5 on a
            // chain 40 long pulls the joint back to 60 from the bind joint.
            float totalLength = lengthCap * v.GetTotalLength();

            Vector2 lengthVec = joint.drawInfo.pos - v.BindJoint.drawInfo.pos;

            float dist = lengthVec.Length();

            //If the length of this joint goes too far, cap them.
            if (dist > totalLength)
            {
                dist = totalLength;
                // The direction is normalized only when dist is over the cap, and the cap is above
                // zero, so a zero-length vector never reaches Normalize.
                lengthVec.Normalize();
                lengthVec *= dist;

                //just set - assuming the editor skeleton and the game side skeleton
                //are identical.
                joint.drawInfo.pos = lengthVec + v.BindJoint.drawInfo.pos;
            }
        }

        //Possible the editor side skeleton didn't have the proper
        //animation data for this bind joint - set it now.
        JointSpaceInfo.jointStatics[jointStaticIndex].reprocessJoint_jInfo.Set(joint.drawInfo);

        // Animation data is turned off while the children are re-posed from the joint's current
        // drawInfo, and turned back on at the end.
        joint.useAnimData = false;

        //If has children, need to update the parent branches.
        if (joint.StartChild != null)
        {
            // Every RecursiveInfoIndex(0, ...) is matched by FinishedRecursion on the same static
            // index, and the pose scratch space is per index.
            JointSpaceInfo.jointStatics[jointStaticIndex].RecursiveInfoIndex(0, jointStaticIndex);


            // Only the children are re-posed, using the last frame numbers UpdateTree stored, and
            // the joint itself is not touched.
            RecursivePosUpdateAnim((Joint)joint.StartChild,
                                   JointSpaceInfo.jointStatics[jointStaticIndex].reprocessJoint_jInfo,
                                   this.lastUpdateTreeFrameNum,
                                   this.lastUpdateTreeLayeredFrameNum,
                                   null,
                                   jointStaticIndex);
            JointSpaceInfo.jointStatics[jointStaticIndex].FinishedRecursion(jointStaticIndex);

        }

        if (v != null)
        {
            v.Update(timeStep);
            // After its forced step, the chain is marked so its normal update is skipped.
            v.NormalUpdate = false;
        }

        joint.useAnimData = true;
    }


    /// <summary>
    /// This lighter form has no verlet step and no length cap, and it uses its own scratch info so
    /// it does not clash with the full form.
    /// </summary>
    public void ReprocessJoint(Joint joint, int jointStaticIndex)
    {
        //Just set - assuming the editor skeleton and the game side skeleton
        //are identical.
        JointSpaceInfo.jointStatics[jointStaticIndex].reprocessJointSmall_jInfo.Set(joint.drawInfo);

        joint.useAnimData = false;

        //If has children, need to update the parent branches.
        if (joint.StartChild != null)
        {
            JointSpaceInfo.jointStatics[jointStaticIndex].RecursiveInfoIndex(0, jointStaticIndex);


            RecursivePosUpdateAnim((Joint)joint.StartChild,
                                   JointSpaceInfo.jointStatics[jointStaticIndex].reprocessJointSmall_jInfo,
                                   this.lastUpdateTreeFrameNum,
                                   this.lastUpdateTreeLayeredFrameNum,
                                   null,
                                   jointStaticIndex);

            JointSpaceInfo.jointStatics[jointStaticIndex].FinishedRecursion(jointStaticIndex);
        }

        joint.useAnimData = true;
    }


    //////////////
    //Update Data
    //////////////

    //RefPose only joints are just skipped over if #frame's == 0
    private static void RecursivePosUpdateRefPose(Joint drawNode, JointSpaceInfo jInfo,
                                                  float frameNum,
                                                  int jointStaticIndex)
    {
        // A leaf skips straight to its own pose update, and children and siblings are posed before
        // the joint itself.
        if (drawNode.StartChild != null || drawNode.Next != null)
        {
            //We don't want to update the next list with a newly calced startJointInfoAuto,
            //we want to update it with the old parent one.
            if (drawNode.StartChild != null)
            {
                //Hold onto the old info
                JointSpaceInfo startJInfoAuto = JointSpaceInfo.jointStatics[jointStaticIndex].AllocateRecursivePosUpdateInfoArray(jInfo, jointStaticIndex);

                //Do startChild
                if (drawNode.refPoseJoint != null)
                {
                    // Only joints with a reference pose read pose frames, and others just add
                    // their own transform into the child info.
                    drawNode.UpdateInfoFromAnimRefPose(startJInfoAuto,
                                                       frameNum, jointStaticIndex);
                }
                else
                {
                    startJInfoAuto.AddJoint(drawNode);
                }

                RecursivePosUpdateRefPose((Joint)drawNode.StartChild, startJInfoAuto, frameNum, jointStaticIndex);

            }

            if (drawNode.Next != null)
            {
                RecursivePosUpdateRefPose((Joint)drawNode.Next, jInfo, frameNum, jointStaticIndex);
            }
        }

        drawNode.PosUpdateRefPose(jInfo, frameNum, jointStaticIndex);

    }


    /// <summary>
    /// The reference pose starts from a default info and not from the scene, so the scene's
    /// transform is not applied.
    /// </summary>
    public void UpdateTreeRefPose(float frameNum, float timeStep, int jointStaticIndex)
    {
        if (JointStart != null)
        {
            //Set the first parent joints as Scene's info
            JointSpaceInfo.jointStatics[jointStaticIndex].updateTreeRefPose_jInfo.DefaultSet();
            JointSpaceInfo.jointStatics[jointStaticIndex].RecursiveInfoIndex(0, jointStaticIndex);

            RecursivePosUpdateRefPose(JointStart,
                                      JointSpaceInfo.jointStatics[jointStaticIndex].updateTreeRefPose_jInfo,
                                      frameNum,
                                      jointStaticIndex);

            JointSpaceInfo.jointStatics[jointStaticIndex].FinishedRecursion(jointStaticIndex);
        }
    }


    private static void RecursivePosUpdateAnim(Joint drawNode, JointSpaceInfo jInfo,
                                               float frameNum,
                                               float layeredFrameNum,
                                               AnimBlend animBlend,
                                               int jointStaticIndex)
    {
        if (drawNode.StartChild != null || drawNode.Next != null)
        {
            //We don't want to update the next list with a newly calced startJointInfoAuto,
            //we want to update it with the old parent one.
            if (drawNode.StartChild != null)
            {
                //Hold onto the old info
                JointSpaceInfo startJInfoAuto =
                    JointSpaceInfo.jointStatics[jointStaticIndex].AllocateRecursivePosUpdateInfoArray(jInfo, jointStaticIndex);

                //Do startChild

                drawNode.UpdateInfoFromAnim(startJInfoAuto, frameNum, layeredFrameNum,
                                            animBlend, jointStaticIndex);

                // A verlet chain overrides the animated position and angle passed to the children,
                // so the children follow the simulation.
                if (drawNode.VerletChain != null)
                {
                    //Take over - over-ride the animation data.
                    drawNode.VerletChain.UpdateDrawInfo(drawNode);
                    startJInfoAuto.pos = drawNode.DrawPos;
                    startJInfoAuto.angle = drawNode.Angle;
                }


                RecursivePosUpdateAnim((Joint)drawNode.StartChild, startJInfoAuto, frameNum,
                                       layeredFrameNum,
                                       animBlend,
                                       jointStaticIndex);

            }

            if (drawNode.Next != null)
            {
                RecursivePosUpdateAnim((Joint)drawNode.Next, jInfo, frameNum,
                                       layeredFrameNum,
                                       animBlend,
                                       jointStaticIndex);
            }
        }

        drawNode.PosUpdateAnim(jInfo, frameNum, layeredFrameNum, animBlend, jointStaticIndex);
    }


    /// <summary>
    /// Unbinding runs over the deleted joint and all its descendants and siblings below it.
    /// </summary>
    public void CheckVerletParentDelete(Joint delJoint)
    {
        //Checks left after always.
        CheckVerletUnbind(delJoint);

        if (delJoint.StartChild != null)
        {
            CheckVerletParentDelete((Joint)delJoint.StartChild);
        }

        if (delJoint.Next != null)
        {
            CheckVerletParentDelete((Joint)delJoint.Next);
        }
    }

    public void CheckVerletUnbind(Joint delJoint)
    {
        VerletNode v = verletNodes;

        if (v != null)
        {
            // next_v tracks the node after v, so the head can be moved forward when the head node
            // itself unbinds.
            VerletNode next_v = (VerletNode)v.Next;
            bool deleted = false;

            // At most one node unbinds per call, and the loop stops at the first CheckUnbind that
            // returns true.
            while (v != null && deleted == false)
            {
                deleted |= v.CheckUnbind(delJoint);

                if (!deleted)
                {
                    v = (VerletNode)v.Next;
                    if (v != null)
                    {
                        next_v = (VerletNode)v.Next;
                    }
                }
            }

            //Special case, if the first node, delete it
            if (deleted && v == verletNodes)
            {
                if (next_v != null)
                {
                    verletNodes = next_v;
                }
                else
                {
                    verletNodes = null;
                }
            }
        }
    }


    public void UpdateVerlet(float timeStep)
    {
        VerletNode v = verletNodes;
        while (v != null)
        {
            v.Update(timeStep);
            v = (VerletNode)v.Next;
        }
    }



    public void SnapVerletToBindJoints()
    {
        VerletNode v = verletNodes;
        while (v != null)
        {
            // Each chain snaps to its own bind joint, so BindJoint must be set on every node.
            v.Snap(v.BindJoint.DrawPos);
            v = (VerletNode)v.Next;
        }
    }

    public void SnapVerlet(Vector2 newPos)
    {
        VerletNode v = verletNodes;
        while (v != null)
        {
            v.Snap(newPos);
            v = (VerletNode)v.Next;
        }
    }

    public void VerletRemoveVelocity()
    {
        VerletNode v = verletNodes;
        while (v != null)
        {
            v.RemoveVelocity();
            v = (VerletNode)v.Next;
        }
    }

    public void VerletForceUpdate(int updateNum, float timeStep)
    {
        VerletNode v = verletNodes;
        while (v != null)
        {
            v.ForceUpdate(updateNum, timeStep);
            v = (VerletNode)v.Next;
        }
    }



    /// <summary>
    /// These hold the last frames passed to UpdateTree and default to 1; RefreshSkel and
    /// ReprocessJoint replay them.
    /// </summary>
    float lastUpdateTreeFrameNum = 1;
    float lastUpdateTreeLayeredFrameNum = 1;

    public void ForceBendFixup(int bigBendloopNum, int recoverLoopNum, float timeStep)
    {
        VerletNode v = verletNodes;
        while (v != null)
        {
            v.ForceBendFixup(bigBendloopNum, recoverLoopNum, timeStep);
            v = (VerletNode)v.Next;
        }
    }


    //Default pos 0 for editor
    //Scene matters, has its offset.
    public void UpdateTreeEditor(float frameNum, float timeStep, int jointStaticIndex)
    {
        if (JointStart != null)
        {
            //Set the first parent joints as Scene's info
            JointSpaceInfo.jointStatics[jointStaticIndex].updateTreeEditor_jInfo.DefaultSet();

            // Without a scene, the editor pose starts from the default info.
            if (ParentScene != null)
            {
                JointSpaceInfo.jointStatics[jointStaticIndex].updateTreeEditor_jInfo.pos = ParentScene.Pos;
                JointSpaceInfo.jointStatics[jointStaticIndex].updateTreeEditor_jInfo.angle = ParentScene.Angle;
                JointSpaceInfo.jointStatics[jointStaticIndex].updateTreeEditor_jInfo.scale = ParentScene.Scale;
                JointSpaceInfo.jointStatics[jointStaticIndex].updateTreeEditor_jInfo.depth = ParentScene.Depth;
            }
            JointSpaceInfo.jointStatics[jointStaticIndex].RecursiveInfoIndex(0, jointStaticIndex);

            RecursivePosUpdateAnim(JointStart,
                                   JointSpaceInfo.jointStatics[jointStaticIndex].updateTreeEditor_jInfo,
                                   frameNum, 0, null,
                                   jointStaticIndex);
            JointSpaceInfo.jointStatics[jointStaticIndex].FinishedRecursion(jointStaticIndex);
            // Verlet steps after the tree is posed, so the chains read this frame's bind
            // positions.
            UpdateVerlet(timeStep);

        }
    }

    //Used when modifying the skeleton at run-time.
    public void RefreshSkel(int jointStaticIndex)
    {
        if (JointStart != null)
        {
            // RefreshSkel only replays stored frames, so it does not update the last frame numbers
            // itself.
            JointSpaceInfo.jointStatics[jointStaticIndex].refreshSkel_jInfo.Set(ParentScene);

            //Start digging all the WAY down the tree recursively.
            JointSpaceInfo.jointStatics[jointStaticIndex].RecursiveInfoIndex(0, jointStaticIndex);

            //Note: only bones that were made with bendRad/bendAngle/bendInc will get their bends updated.
            //as a result of this function. If you want joints with rotation animntion, you will need to 
            //update the skeleton with the proper frame-set.
            RecursivePosUpdateAnim(JointStart,
                                   JointSpaceInfo.jointStatics[jointStaticIndex].refreshSkel_jInfo,
                                   this.lastUpdateTreeFrameNum,
                                   this.lastUpdateTreeLayeredFrameNum,
                                   null,
                                   jointStaticIndex);

            JointSpaceInfo.jointStatics[jointStaticIndex].FinishedRecursion(jointStaticIndex);
        }
    }

    public void UpdateTree(float frameNum, float layeredFrameNum, 
                           float timeStep, AnimBlend animBlend, 
                           int jointStaticIndex)
    {
        if (JointStart != null)
        {
            // The frame numbers are stored before posing, so later refreshes use the same frames.
            lastUpdateTreeFrameNum = frameNum;
            lastUpdateTreeLayeredFrameNum = layeredFrameNum;

            //Set the first parent joints as Scene's info
            JointSpaceInfo.jointStatics[jointStaticIndex].updateTree_jInfo.Set(ParentScene);

            
            //Start digging all the WAY down the tree recursively.
            JointSpaceInfo.jointStatics[jointStaticIndex].RecursiveInfoIndex(0, jointStaticIndex);

            RecursivePosUpdateAnim(JointStart,
                                   JointSpaceInfo.jointStatics[jointStaticIndex].updateTree_jInfo,
                                   frameNum, 
                                   layeredFrameNum,
                                   animBlend,
                                   jointStaticIndex);

            JointSpaceInfo.jointStatics[jointStaticIndex].FinishedRecursion(jointStaticIndex);
            UpdateVerlet(timeStep);

        }
    }


    //////////////
    //Draw Data
    //////////////

    //Non xna draw (basic primitive lines, circles, etc).
    public static void RecurseDebugDraw(Joint drawNode, DebugDraw ddraw, 
                                        Vector3 useColor, bool drawShadow, bool drawSelected)
    {
        bool attachOrAttachedPoseBone;

        if (drawNode.StartChild != null || drawNode.Next != null)
        {
            //Don't draw any attached bones if the verlet sim occurs at the end.
            attachOrAttachedPoseBone = (drawNode.VerletChain == null || !drawShadow);

            // Children are drawn only when their parent's DrawOn is set, while siblings are always
            // visited.
            if (drawNode.StartChild != null && drawNode.DrawOn)
            {

                //If the joint is a verlet shadow - there's no need to draw any children.
                if (attachOrAttachedPoseBone)
                {
                    RecurseDebugDraw((Joint)drawNode.StartChild, ddraw, useColor, drawShadow, drawSelected);
                }
            }

            if (drawNode.Next != null)
            {
                RecurseDebugDraw((Joint)drawNode.Next, ddraw, useColor, drawShadow, drawSelected);
            }
        }

        //Don't draw a bone if (part of attached bone (VerletChain != null), AND is shadow draw).
        bool drawBone = (drawNode.VerletChain == null || !drawShadow);

        // Children and siblings draw first and the joint last, so the joint is drawn on top.
        drawNode.DebugDraw(ddraw, useColor, drawSelected, drawBone);

    }

    //used for debugging in the game.
    public static void RecurseDebugDrawGame(Joint drawNode, DebugDraw ddraw,
                                        Vector3 useColor)
    {
        bool attachOrAttachedPoseBone;

        if (drawNode.StartChild != null || drawNode.Next != null)
        {
            //Don't draw any attached bones if the verlet sim occurs at the end.
            attachOrAttachedPoseBone = true;

            if (drawNode.StartChild != null && drawNode.DrawOn)
            {

                //If the joint is a verlet shadow - there's no need to draw any children.
                if (attachOrAttachedPoseBone)
                {
                    RecurseDebugDrawGame((Joint)drawNode.StartChild, ddraw, useColor);
                }
            }

            if (drawNode.Next != null)
            {
                RecurseDebugDrawGame((Joint)drawNode.Next, ddraw, useColor);
            }
        }

        //Don't draw a bone if (part of attached bone (VerletChain != null), AND is shadow draw).
        bool drawBone = true;

        drawNode.DebugDrawGame(ddraw, useColor, true, drawBone);
    }


    public void DebugDrawVerlet(DebugDraw ddraw)
    {
        VerletNode v = verletNodes;
        while (v != null)
        {
            v.DebugDraw(ddraw);

            v = (VerletNode)v.Next;
        }
    }


    public void DebugDraw(DebugDraw ddraw, Vector3 useColor, bool drawShadow, bool drawSelected)
    {
        if (JointStart != null)
        {
            RecurseDebugDraw(JointStart, ddraw, useColor, drawShadow, drawSelected);
            
            //Draw circle around parent joint.
            ddraw.DrawCircle(JointStart.Pos,
                             JointStart.Scale.X + 
                             Joint.debugRad + 2, JointStart.Tint);

            // Verlet nodes are drawn only in a non-shadow draw.
            if (!drawShadow)
            {
                DebugDrawVerlet(ddraw);
            }
        }
    }

    //used for debugging in the game.
    public void DebugDrawGame(DebugDraw ddraw, Vector3 useColor)
    {
        if (JointStart != null)
        {
            RecurseDebugDrawGame(JointStart, ddraw, useColor);

            DebugDrawVerlet(ddraw);
        }
    }


    ///////////
    //Save Load
    ///////////

    //Scene info will be saved seperately, as it maybe occurs outside of the skeleton tree, or not - 
    //that is for the parent BonyBody class to determine.


    //Saved with a depth first structure.
    //The FIRST joint is always skeleton's start joint.
    //(So, the game could be controlling, or the editor, and the load restores it properly.).
    private void RecursiveSaveJoint(FileStream fs, float fileVersion, 
                       Joint copyFrom, ref Joint startJoint, 
                       Joint addTo, Joint oldJoint,
                       bool parentStartChild)
    {
        // The file order is the joint data, then the child and next flags, then the next sibling,
        // then the first child. Load must read in exactly this order.
        copyFrom.Save(fs, fileVersion);

        Joint tempJoint = copyFrom;

        bool startSet = false;
        bool childExists;
        bool nextExists;

        if (startJoint == null)
        {
            startSet = true;

            //First joint just becomes start.
            startJoint = tempJoint;

            //The parent might not get assigned yet, so call it add to.
            addTo = tempJoint;
        }
        else if (parentStartChild && oldJoint != null)
        {
            //If my parent is a start child, then use the old joint.
            addTo = oldJoint;
        }

        childExists = (copyFrom.StartChild != null);
        nextExists = (copyFrom.Next != null);

        AddTextLine(fs, childExists.ToString());
        AddTextLine(fs, nextExists.ToString());

        // The start joint's siblings are never written, and Load likewise never reads them.
        if (!startSet)
        {
            if (nextExists)
            {
                oldJoint = tempJoint;
                // childExists is passed here as parentStartChild, unlike the copy and load code,
                // but it only changes addTo, which Save does not use.
                RecursiveSaveJoint(fs, fileVersion,
                    (Joint)copyFrom.Next,
                                   ref startJoint, addTo, 
                                   oldJoint, childExists);
            }
        }

        //Its child might draw behind it.
        if (childExists)
        {
            oldJoint = tempJoint;
            RecursiveSaveJoint(fs, fileVersion,
                        (Joint)copyFrom.StartChild, 
                               ref startJoint, 
                               addTo, oldJoint, childExists);
        }
    }

    private void RecursiveLoadJoint(ByteArray sr, float fileVersion,
                           ref Joint startJoint, Joint addTo, 
                           Joint oldJoint,
                           bool parentStartChild, 
                           TBox.ONCallback setONCallback,
                           ContentManager contentMan)
    {
        //Empty read, older file veresion had extra id saved, so previous exporter
        //version is only non-zero.
        ReadInt(sr); //joint.id

        Joint tempJoint = new Joint(ParentScene, Vector2.Zero, string.Empty);

        // The callback is attached only when TBoxes are allowed.
        if (LowGame.allowTBoxes)
        {
            tempJoint.nodeBox.onCallback = setONCallback;
        }

        tempJoint.Load(sr, fileVersion, contentMan);


        bool startSet = false;

        //First new child is all ways the startJoint.
        if (startJoint == null)
        {
            //Explicitly set to true. (Just in case the exporter
            //calls it out of order.
            startSet = true;

            //First joint just becomes start.
            startJoint = tempJoint;

            //The parent might not get assigned yet, so call it add to.
            addTo = tempJoint;
        }
        else
        {
            if (parentStartChild && oldJoint != null)
            {
                //If my parent is a start child, then use the old joint.
                addTo = oldJoint;
            }

            addTo.SetChildDirect(tempJoint);
        }

        // The two flags follow the joint data and must be read in the same order Save wrote them.
        bool childExists = ReadBool(sr);
        bool nextExists = ReadBool(sr);

        if (!startSet)
        {
            if (nextExists)
            {
                oldJoint = tempJoint;
                RecursiveLoadJoint(sr, fileVersion, 
                                   ref startJoint, addTo, 
                                   oldJoint, false, 
                                   setONCallback,
                                   contentMan);
            }
        }

        //Its child might draw behind it.
        if (childExists)
        {
            oldJoint = tempJoint;

            RecursiveLoadJoint(sr, fileVersion,
                               ref startJoint, addTo, 
                               oldJoint, true, 
                               setONCallback,
                               contentMan);
        }
    }

    
    public void SaveVerlet(FileStream fs, float version)
    {
        //Get how many verlet nodes there are.
        int vCount = 0;
        AnimNode v = verletNodes;
        while (v != null)
        {
            vCount++;
            v = v.Next;
        }

        // The count is written first so LoadVerlet knows how many nodes to read.
        AddTextLine(fs, vCount.ToString());

        //Save each node
        v = verletNodes;
        while (v != null)
        {
            v.Save(fs, version);
            v = v.Next;
        }
    }


    public void LoadVerlet(ByteArray sr, float version, ContentManager contentMan)
    {
        int vCount = ReadInt(sr);

        // Loaded nodes are appended after any that already exist.
        for (int i = 0; i < vCount; i++)
        {
            VerletNode v = AddVerletNode();
            v.Load(sr, version, ParentScene, contentMan);
        }
    }



    public override void Save(FileStream fs, float version)
    {
        bool jointStartExists = (JointStart != null);

        // A flag is written before the id counter, so an empty skeleton saves as a single line.
        AddTextLine(fs, jointStartExists.ToString());

        if (JointStart != null)
        {
            AddTextLine(fs, Joint.nodeIdNum.ToString());
            Joint myStart = null;
            Joint addToDummy = null;
            RecursiveSaveJoint(fs, version, JointStart, ref myStart,
                               addToDummy, null, false); 
        }
    }


    public void Load(ByteArray sr, float version, TBox.ONCallback setONCallback,
                     ContentManager contentMan)
    {
        Console.WriteLine("Skeleton load. GCMem: " + GC.GetTotalMemory(false) + "\n");

        Joint myStart = null;

        //We need to add a dummy, as we can't add the first one yet.
        Joint addToDummy = null;

        bool jointStartExists = ReadBool(sr);

        if (jointStartExists)
        {
            // Restoring the counter keeps the names of joints added later from clashing with
            // loaded ones.
            Joint.nodeIdNum = ReadInt(sr);


            RecursiveLoadJoint(sr, version,
                               ref myStart, addToDummy, null, false,
                               setONCallback,
                               contentMan);
            // The loaded start joint has its selection toggled, so AddJoint's search for a
            // selected joint has somewhere to begin.
            myStart.ToggleSelect();
        }
        
        //Proper skeletal joint tables are made, but none of the info. in them.

        //So, now I can set:
        //*the skeleton's JointStart.
        JointStart = myStart;

        //the main joint structure should be regenerated
        //as if it was the first time loading.
        //Start on pose 0.
        UpdateTreeEditor(0, 0, LowGame.loadingThreadIndex);
    }


    /// <summary>
    /// The animation order is pre-order, joint then child then siblings, and it must match
    /// RecursiveLoadAnim.
    /// </summary>
    public static void RecursiveSaveAnim(Joint joint, FileStream fs, float version)
    {
        if (joint != null)
        {
            joint.SaveAnim(fs, version);

            if (joint.StartChild != null)
            {
                RecursiveSaveAnim((Joint)joint.StartChild, fs, version);
            }

            if (joint.Next != null)
            {
                RecursiveSaveAnim((Joint)joint.Next, fs, version);
            }
        }
    }


    public void SaveAnim(FileStream fs, float version)
    {
        RecursiveSaveAnim(JointStart, fs, version);
    }


    public static void RecursiveLoadAnim(Joint joint, ByteArray sr, float version, ContentManager contentMan)
    {
        // Reading stops when the data group ends, so joints past that point keep their current
        // animation.
        if (joint != null && sr.arrayIndex < sr.arrayGroupEnd)
        {
            joint.LoadAnim(sr, version, contentMan);

            if (joint.StartChild != null)
            {
                RecursiveLoadAnim((Joint)joint.StartChild, sr, version, contentMan);
            }

            if (joint.Next != null)
            {
                RecursiveLoadAnim((Joint)joint.Next, sr, version, contentMan);
            }
        }
    }


    public void LoadAnim(ByteArray sr, float version, ContentManager contentMan)
    {
        RecursiveLoadAnim(JointStart, sr, version, contentMan);
    }
}
