/*
 * Holds playback state for one animation clip on a game object. StartPlay or StartPlayLayered sets
 * the clip and speed and connects the object's skeleton channels, either plainly or as a layer.
 * Update then advances the fractional frame each step, and at the clip ends it either clamps and
 * stops or wraps around.
 */
using EHelp;

namespace ClockClasses
{
    public class GameAnimData
    {
        public bool playing;
        //     Frame Is Interpolated
        public float oldFrameNum;    //     So, We Could Have  37.5  And  38.75, for Example.  And These Aren't Just Indexes
        public float frameNum;
        public float playSpeed;
        public AnimClip animClip;

        protected void StartPlayBasic( GameObj gameObj, AnimClip newClip, float newSpeed )
        {
            playing = true;
            playSpeed = newSpeed;
            animClip = newClip;

            // A negative speed plays backward, so playback starts from the last frame.
            if ( newSpeed < 0 )
            {
                frameNum = animClip.FrameEnd;
            }
            else
            {
                frameNum = animClip.FrameStart;
            }
        }

        public void StartPlay( GameObj gameObj, AnimClip newClip, float newSpeed )
        {
            StartPlayBasic( gameObj, newClip, newSpeed );
            gameObj.DrawNode.Skel.ConnectToRefChannels( gameObj.RefPose, animClip.ChannelList );
        }

        public void StartPlayLayered( GameObj gameObj, AnimClip newClip, float newSpeed )
        {
            StartPlayBasic( gameObj, newClip, newSpeed );
            gameObj.DrawNode.Skel.ConnectLayeredToRefChannels( gameObj.RefPose, animClip.ChannelList );
        }

        public void StopPlay()
        {
            playing = false;
        }

        public void Update( float timeStep )
        {
            if ( playing )
            {
                oldFrameNum = frameNum;

                // AnimClip.playSpeedMult scales every clip on top of this clip's own speed.
                frameNum += AnimClip.playSpeedMult * playSpeed * timeStep;

                // A looping clip wraps by the clip length: with FrameStart 0 and FrameEnd 30,
                // frame 31.5 becomes 1.5, and going backward -2 becomes 28. A non-looping clip
                // clamps to the end it passed and stops.
                if ( frameNum > animClip.FrameEnd )
                {
                    if ( !animClip.Looping )
                    {
                        frameNum = animClip.FrameEnd;

                        StopPlay();
                    }
                    else
                    {
                        frameNum -= ( animClip.FrameEnd - animClip.FrameStart );
                    }
                }
                else if ( frameNum < animClip.FrameStart )
                {
                    if ( !animClip.Looping )
                    {
                        frameNum = animClip.FrameStart;

                        StopPlay();
                    }
                    else
                    {
                        frameNum += ( animClip.FrameEnd - animClip.FrameStart );
                    }
                }
            }
        }
    }
}
