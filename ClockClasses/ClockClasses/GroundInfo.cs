/*
 * Records what an object stands on: the ground object, whether the object is grounded, the hit
 * flags of that contact, and a timer.
 */
namespace ClockClasses
{
    public class GroundInfo
    {
        private const int ledgeFlag = (int)CollNode.HitFlagsEnum.JUMP_THROUGH;

        protected float groundTimer;
        public float oldGroundTimer;

        public GameObj groundObj;
        public bool onGround;
        public int groundHitFlags;

        public float GroundTimer
        {
            get { return groundTimer; }
            set
            {
                // Setting the timer to zero first saves its previous value in oldGroundTimer, so
                // the time before the reset can still be read.
                if ( value == 0 )
                {
                    oldGroundTimer = groundTimer;
                }

                groundTimer = value;
            }
        }

        public bool OnJumpThrough()
        {
            return ( onGround && ( groundHitFlags & ledgeFlag ) != 0 );
        }

        public GroundInfo()
        {
            this.groundObj = null;
            this.onGround = false;
            this.groundTimer = 0;
            this.oldGroundTimer = 0;
            this.groundHitFlags = 0;
        }
    }
}
