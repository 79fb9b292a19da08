using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EHelp;

public class JointStatics
{
    public static string JointStaticThreadString = "JointStatic data is being used while in use by another thread.";
    private bool finishedRecursion = true;

    /// <summary>
    /// Fixed size of the scratch array; nesting deeper than this overruns it.
    /// </summary>
    public static int recursiveInfoMax = 70;//These need to be updated whenever a funct is found that uses more.
    public JointSpaceInfo addAnimData_addInfo; //maximum of two of these used recursively at any onetime
    public JointSpaceInfo addAnimData_prevInfo;
    public JointSpaceInfo addAnimData_layeredAddInfo;
    public JointSpaceInfo updateInfoFromAnimRefPose_baseInfo;
    public JointSpaceInfo posUpdateRefPose_nInfo; //maximum of 55 of these being used recursively.
    public JointSpaceInfo updateInfoFromAnim_baseInfo;
    public JointSpaceInfo posUpdateAnim_nInfo; //max of 55 used recursively.
    public JointSpaceInfo reprocessJoint_jInfo;
    public JointSpaceInfo reprocessJointSmall_jInfo;
    public JointSpaceInfo updateTreeRefPose_jInfo;
    public JointSpaceInfo refreshSkel_jInfo;
    public JointSpaceInfo updateTree_jInfo;//max of 55 used recursively(same route as other recursives).
    public JointSpaceInfo updateTreeEditor_jInfo;
    private int recursiveInfoIndex; //Where the current recursive index it's supposed to go through
    public int threadIndex;  //just so we can make sure we're using the proper static data.
    public int checkThreadIndex;
    public JointSpaceInfo[] recursivePosUpdate_nInfo_array;
    /// <summary>
    /// Starts one recursion. The assert catches a second start before FinishedRecursion, which
    /// would mean two users of the same per-thread data.
    /// </summary>
    public void RecursiveInfoIndex(int newInfoIndex, int newCheckThread)
    {
        LowObj.ASSERT_LOW(this.finishedRecursion, JointStaticThreadString);
        if (!finishedRecursion)
            finishedRecursion = false;
        finishedRecursion = false;

        //Just to be safe in debug build.
        if (threadIndex != checkThreadIndex || threadIndex != newCheckThread || checkThreadIndex != newCheckThread)
            checkThreadIndex = newCheckThread;

        // The check index is always overwritten with the caller's, whatever the comparison above
        // finds.
        checkThreadIndex = newCheckThread;
        recursiveInfoIndex = newInfoIndex;
    }
    public void FinishedRecursion(int newCheckThread)
    {
        finishedRecursion = true;
        if (threadIndex != checkThreadIndex || threadIndex != newCheckThread || checkThreadIndex != newCheckThread)
            checkThreadIndex = newCheckThread;
    }

    public int ThreadIndex
    {
        get { return threadIndex; }
        set { threadIndex = value;
            checkThreadIndex = value;
        }
    }

    /// <summary>
    /// One instance per worker thread; all scratch objects are built here once and reused, so
    /// recursion creates no new allocations.
    /// </summary>
    public JointStatics(int newThreadIndex)
    {
        //Some Statics are used associated with the thread, mainly recursive stuff, and using tools 
        //over and over again, instead of reusing neccesarry.
        ThreadIndex = newThreadIndex;
        this.addAnimData_addInfo = new JointSpaceInfo((Joint)null);
        this.addAnimData_prevInfo = new JointSpaceInfo((Joint)null);
        this.addAnimData_layeredAddInfo = new JointSpaceInfo((Joint)null);
        this.updateInfoFromAnimRefPose_baseInfo = new JointSpaceInfo((Joint)null);
        this.posUpdateRefPose_nInfo = new JointSpaceInfo((Joint)null);
        this.updateInfoFromAnim_baseInfo = new JointSpaceInfo((Joint)null);
        this.posUpdateAnim_nInfo = new JointSpaceInfo((Joint)null);
        this.reprocessJoint_jInfo = new JointSpaceInfo((Joint)null);
        this.reprocessJointSmall_jInfo = new JointSpaceInfo((Joint)null);
        this.updateTreeRefPose_jInfo = new JointSpaceInfo((Joint)null);
        this.refreshSkel_jInfo = new JointSpaceInfo((Joint)null);
        this.updateTree_jInfo = new JointSpaceInfo((Joint)null);
        this.updateTreeEditor_jInfo = new JointSpaceInfo((Joint)null); //Here since this only is updated in the editors.

        this.recursivePosUpdate_nInfo_array = new JointSpaceInfo[JointStatics.recursiveInfoMax];
        for (int i = 0; i < recursivePosUpdate_nInfo_array.Length; i++)
        {
            recursivePosUpdate_nInfo_array[i] = new JointSpaceInfo((Joint)null);
        }
    }
    /// <summary>
    /// Each call takes the next slot and copies jInfo into it. The index only grows until
    /// RecursiveInfoIndex resets it, so a call past recursiveInfoMax slots throws
    /// IndexOutOfRangeException.
    /// </summary>
    public JointSpaceInfo AllocateRecursivePosUpdateInfoArray(JointSpaceInfo jInfo, int newCheckThreadIndex)
    {
        recursiveInfoIndex++;
        //save for debug build.
        int holdBy = recursiveInfoIndex;
        int holdCheck = newCheckThreadIndex;
        recursivePosUpdate_nInfo_array[recursiveInfoIndex - 1].Set(jInfo);
        if (checkThreadIndex != threadIndex || newCheckThreadIndex != threadIndex || checkThreadIndex != newCheckThreadIndex
            || newCheckThreadIndex != holdCheck || holdBy != recursiveInfoIndex)
        {
            holdBy = recursiveInfoIndex;
        }

        // The returned object is owned by the array and is overwritten the next time this slot is
        // handed out.
        return recursivePosUpdate_nInfo_array[recursiveInfoIndex - 1];
    }

}
