/*
 * Tracks one joint on another game object and reports how far that joint moved since the previous
 * Update, so a caller can carry something along with it. NewAttachJointId chooses the object and
 * joint and records the joint's current position as the baseline. Each Update then returns the
 * joint's movement and moves the baseline forward.
 */
using Microsoft.Xna.Framework;
using EHelp;


namespace ClockClasses
{
    public class AttachInfo
    {
        private int attachJointId = -1;
        private Vector2 oldAttachPos = Vector2.Zero;
        public GameObj attachObj = null;

        public bool UseAttachPos()
        {
            if ( attachObj != null && !attachObj.AttachOverride )
            {
                return true;
            }
            return false;
        }

        public void NewAttachJointId( int newJointId, GameObj newObj )
        {
            bool attachObjChanged = false;

            if ( newObj != attachObj )
            {
                attachObj = newObj;

                attachObjChanged = true;
            }

            // Re-basing on any change means the first Update after switching returns the new
            // joint's motion from now on, not the distance between the old and new joints.
            if ( newJointId != attachJointId || attachObjChanged )
            {
                attachJointId = newJointId;

                if ( attachJointId == -1 || attachObj == null )
                {
                    oldAttachPos = Vector2.Zero;
                }
                else
                {
                    if ( attachObj != null )
                    {
                        oldAttachPos = attachObj.GetJoint( attachJointId ).DrawPos;
                    }
                }
            }
        }

        public Vector2 Update( FrameTime frameTime )
        {
            if ( attachJointId > -1 && attachObj != null )
            {
                // A deleted object drops the attachment and reports no movement.
                if ( attachObj.Deleted )
                {
                    attachJointId = -1;
                    attachObj = null;
                    return Vector2.Zero;
                }

                Vector2 jointMove = attachObj.GetJoint( attachJointId ).DrawPos - oldAttachPos;

                oldAttachPos = attachObj.GetJoint( attachJointId ).DrawPos;

                return jointMove;
            }

            return Vector2.Zero;
        }
    }
}
