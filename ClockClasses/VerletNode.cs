/*
 * Simulates a chain of skeleton joints as Verlet points, where each point keeps its current and
 * previous position and velocity is their difference. Bind walks StartChild links from BindJoint
 * to BindJointTwo, sizes every per-point array to that count and registers each joint with its
 * point index. Each Update runs heading pulls, distance relaxation, integration with gravity,
 * damping and anchor motion, then angle limits, and finally pins the first point to the start
 * anchor and, when active, the last point to the end anchor. UpdateDrawInfo turns point positions
 * back into joint positions and angles. Save and Load write and read joint ids, tuning values and
 * three angle-limit values per point in one shared order.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Low;
using EHelp;

/// <summary>
/// The point arrays exist only after Bind runs, so point accessors, Update, DebugDraw and the
/// angle-limit setters need a prior Bind, Copy, Duplicate or Load.
/// </summary>
public class VerletNode : AnimNode
{
   // Node variables
   public bool NormalUpdate // specifies that node will apply constraints and update on it's turn
   {
      get { return normalUpdate; }
      set { normalUpdate = value; }
   }

   /// <summary>
   /// InitializePointList copies this into gravVec, so gravity is zero until a caller, Duplicate,
   /// Copy or Load sets gravVec.
   /// </summary>
   static Vector2 defaultGravVec = new Vector2( 0, 0 );
   protected Skeleton parentSkel;
   /// <summary>
   /// When false, the next Update does nothing except set it back to true, so clearing it skips
   /// exactly one step.
   /// </summary>
   protected bool normalUpdate = true;

   // constraint variables
   protected Joint bindJointTwo;
   protected Joint startJointAnchor;   // points to anchor the start of the chain
   protected Joint endJointAnchor;   // points to anchor the end of the chain
   protected Joint startJointHeading;  // points to node used to determine the first heading
   protected Joint endJointHeading;    // points to node used to determine the last heading
   
   static Vector3 drawColor = new Vector3( 1, 1, 0 );
   static Vector3 pointDrawColor = new Vector3( 1, 1, 1 );
   static Vector3 arcDrawColor = new Vector3( 0, 1, 0 );
   static float arcDrawRadius = 20f;
   static Vector3 drawHeadingColor = new Vector3( 1f, 0.5f, 0.5f );
   /// <summary>
   /// InitializePointList sets every limit range to [0.4, π − 0.4], about [0.4, 2.74] radians.
   /// </summary>
   static float angleStartFuzz = 0.4f;
   /// <summary>
   /// Caps the per-call correction in HandleAngleConstraintEndAnchor to ±3 radians.
   /// </summary>
   static float maxAngleMotion = 3.0f;
   /// <summary>
   /// ForceBendFixup temporarily replaces bendFactor with plus or minus this value, keeping only
   /// its sign.
   /// </summary>
   static float bendFixupMult = 1f;

   // Physics calculation variables
   public Skeleton PublicSkel 
   {
      get { return parentSkel; }
      set { parentSkel = value; }
   }

   /// <summary>
   /// Anchor positions from the previous UpdatePoints; the current position minus these gives the
   /// anchor velocity that is added to every point.
   /// </summary>
   public Vector2 startOldPos;
   public Vector2 endOldPos;
   /// <summary>
   /// One entry per chain joint, with index 0 at BindJoint; pointList minus oldPointList is the
   /// implied velocity, so writing the same value to both zeroes a point's velocity.
   /// </summary>
   protected Vector2[] pointList;
   protected Vector2[] oldPointList;
   /// <summary>
   /// The angle between each outgoing segment and the joint's own draw angle at bind time;
   /// UpdateDrawInfo subtracts it so a joint keeps its bind-time orientation relative to its
   /// segment.
   /// </summary>
   public float[] angleOffset;
   /// <summary>
   /// The unscaled rest length from point i to point i+1; it is multiplied by chainScale and a
   /// joint's average absolute scale wherever it is used.
   /// </summary>
   private float[] segmentLength;
   public float[] angleLimitMax;
   public float[] angleLimitMin;
   /// <summary>
   /// A sign of 0 turns the limit off for that point; a nonzero sign, multiplied with
   /// facingDirTotal and the joint flip, picks the side the bend angle is measured from.
   /// </summary>
   public float[] angleLimitSign;
   private float oldStartAnchorAngle;
   public Vector2 gravVec;
   /// <summary>
   /// Holds ±1 and multiplies every angle-limit sign, so changing facing mirrors which side of the
   /// chain the limits bend toward.
   /// </summary>
   public float facingDirTotal = 1.0f;

   //first copy lists for duplicate functionality
   public VerletNode copyJustMade;

   // BEHAVIOR VARIABLES
   public bool skipAngleConstraints = true;
   /// <summary>
   /// Before Bind this caps how many StartChild links InitializePointList walks, and afterwards it
   /// holds the real point count.
   /// </summary>
   public int pointMax = 100; // the number of points this node should have
   /// <summary>
   /// Each point is held to the next pointLookForward points, each at the summed rest length of the
   /// segments between them.
   /// </summary>
   public int pointLookForward = 1; // how many points the nodes look ahead when constraining
   public float startSegmentLength = 5f;
   public float segmentAdd = .25f;
   public float minSegmentLength = 1f;
   /// <summary>
   /// The number of distance-relaxation passes in each HandleConstraints call.
   /// </summary>
   private int totalIterations = 1;
   /// <summary>
   /// Scales the implied velocity each step; 0.8 keeps 80% of the previous motion.
   /// </summary>
   public float damping = .8f; // velocity reducer
   public bool imposeAngleConstraints = true;
   protected int startHeadingNum = 0;
   protected int endHeadingNum = 0;
   /// <summary>
   /// Scales a push perpendicular to the line between the two anchors; it has effect only while an
   /// end anchor is active.
   /// </summary>
   protected float bendFactor = 0f;
   protected bool endAnchorActive = true;
   /// <summary>
   /// The fraction of anchor motion added to every point each step: 1 carries the whole chain with
   /// the anchor, and 0 leaves points to trail behind.
   /// </summary>
   protected float startAttach = 1.0f;
   protected float chainScale = 1.0f;
   protected int loadedBindJointTwoId = -1;

   public VerletNode( string nodeName, Skeleton newParentSkel ) : base( nodeName )
   {
      parentSkel = newParentSkel;
   }

   /// <summary>
   /// Walks the same pointMax joints that InitializePointList registered and clears each
   /// registration with index −1 before dropping the anchors.
   /// </summary>
   public override void Delete()
   {
      Joint moveJoint = this.BindJoint;

      // Remove this script from the owning joint's list
      for ( int i = 0; i < pointMax; ++i )
      {
         moveJoint.SetVerletChain( null, -1 );
         moveJoint = (Joint)moveJoint.StartChild;
      }

      startJointAnchor = null;
      endJointAnchor = null;

      base.Delete();
   }

   /// <summary>
   /// The anchors and BindJointTwo must be set before InitializePointList, because it reads the
   /// start anchor's position, so the start anchor must be non-null, and it stops its walk at
   /// BindJointTwo.
   /// </summary>
   public void Bind( Joint newJoint, Joint newStartAnchor, Joint newStartHeading, 
                     Joint newJointTwo,
                     Joint newEndAnchor, Joint newEndHeading )
   {
      BindJoint = newJoint;
      StartJointAnchor = newStartAnchor;
      StartJointHeading = newStartHeading;

      BindJointTwo = newJointTwo;
      EndJointAnchor = newEndAnchor;
      EndJointHeading = newEndHeading;

      // A heading count of 1 gives no pull yet, since HeadingConstraints only adjusts points 1 to
      // count−1; callers raise it through StartHeading and EndHeading.
      if ( newStartHeading != null ) startHeadingNum = 1;
      if ( newEndHeading != null )     endHeadingNum = 1;

      InitializePointList();
   }

   public override void DuplicateBind( AnimNode source, Joint newJoint, Joint newJointTwo )
   {
   }

public override void Unbind()
{
Delete();
}

   public override Joint BindJointTwo
   {
      get { return bindJointTwo; }
      set { bindJointTwo = value; }
   }

   /// <summary>
   /// −1 stands for no second joint, the same value LoadJoint treats as no joint.
   /// </summary>
   public override int BindJointTwoId
   {
      get
      {
         if ( bindJointTwo != null )
         {
            return bindJointTwo.id;
         }
         return -1;
      }
   }

   public override int LoadedBindJointTwoId
   {
      get { return loadedBindJointTwoId; }
   }


   public Joint StartJointAnchor
   {
      get { return startJointAnchor; }
      set { startJointAnchor = value; }
   }

   public Joint EndJointAnchor
   {
      get { return endJointAnchor; }
      set { endJointAnchor = value; }
   }

   public bool EndAnchorActive
   {
      get { return endAnchorActive; }
      set { endAnchorActive = value; }
   }

   public Joint StartJointHeading
   {
      get { return startJointHeading; }
      set { startJointHeading = value; }
   }

   public Joint EndJointHeading
   {
      get { return endJointHeading; }
      set { endJointHeading = value; }
   }

   public float StartAttach
   {
      get { return startAttach; }
      set { startAttach = value; }
   }
   public float ChainScale
   {
      get { return chainScale; }
      set { chainScale = value; }
   }

   /// <summary>
   /// Writes are ignored while no start heading joint is set; Load, Duplicate and Copy assign the
   /// field directly and bypass this check.
   /// </summary>
   public int StartHeading
   {
      get { return startHeadingNum; }
      set 
      { 
         if ( startJointHeading != null )
         {
            startHeadingNum = value; 
         }
      }
   }

   public int EndHeading
   {
      get { return endHeadingNum; }
      set
      {
         if ( endJointHeading != null )
         {
            endHeadingNum = value;
         }
      }
   }

   public float BendFactor
   {
      get { return bendFactor; }
      set { bendFactor = value; }
   }

   /// <summary>
   /// Walks the chain joints in the same order as the point indices and sets whether each one takes
   /// animation data.
   /// </summary>
   public void SetAnimUpdate( bool animUpdate )
   {
      Joint moveJoint = this.BindJoint;

      for ( int i = 0; i < pointMax; ++i )
      { 
         moveJoint.useAnimData = animUpdate;
         moveJoint = (Joint)moveJoint.StartChild;
      }
   }

   /// <summary>
   /// Places the joint on its point, then sets its angle from the direction of its outgoing segment
   /// minus the bind-time offset, relative to its parent; the last point has no outgoing segment,
   /// so it gets only a position.
   /// </summary>
   public void UpdateDrawInfo( Joint vJoint )
   {
      //set base joint position
      if ( vJoint.VerletPointIndex >= 0 )
      {
         vJoint.ExplicitSetDrawPos( pointList[ vJoint.VerletPointIndex ] );
      }


      //calculate angle and horizontal flip from the normal of the segment length
      //need to make the normal always use the earliest point number to prevent flipping on angle
      if ( vJoint.VerletPointIndex >= 0 && vJoint.VerletPointIndex < (pointMax-1) )
      {
         // For example, dir (0,10) gives atan2 = π/2; with offset 0 and an unflipped parent drawn
         // at π/4, the joint's Angle becomes π/4.
         Vector2 dir = pointList[ vJoint.VerletPointIndex + 1 ] - pointList[ vJoint.VerletPointIndex ];
         float totalAngle = (float)Math.Atan2( dir.Y, dir.X );
         float angOff = totalAngle - angleOffset[ vJoint.VerletPointIndex ];

         if ( vJoint.Parent is Joint )
         {
            Joint parJoint = (Joint)vJoint.Parent;
            //if first joint, need to know the angle to set offset to
            if ( vJoint.VerletPointIndex == 0 )
            {
               // get relative flip from parent joint
               if ( vJoint.drawInfo.scale.X < 0 && vJoint.drawInfo.scale.Y < 0 )
               {
                  if ( Math.Abs( angleOffset[ vJoint.VerletPointIndex ] ) > MathHelper.PiOver4 )
                  {
                     vJoint.Angle = angOff - parJoint.drawInfo.angle - ( 2.0f * angleOffset[ vJoint.VerletPointIndex ] );
                  }
                  else
                  {
                     vJoint.Angle = angOff - parJoint.drawInfo.angle + MathHelper.Pi - ( 2.0f * angleOffset[ vJoint.VerletPointIndex ] );
                  }
               }
               else if ( vJoint.drawInfo.scale.Y < 0 )
               {
                  vJoint.Angle = angOff - parJoint.drawInfo.angle + ( 2.0f * angleOffset[ vJoint.VerletPointIndex ] );
               }
               else if ( vJoint.drawInfo.scale.X < 0 )
               {
                  vJoint.Angle = angOff - parJoint.drawInfo.angle + MathHelper.Pi - ( 2.0f * angleOffset[ vJoint.VerletPointIndex ] );
               }
               else
               {
                  vJoint.Angle = angOff - parJoint.drawInfo.angle;
               }
            }
            else
            {
               // get relative flip from parent joint
               if ( vJoint.drawInfo.scale.X < 0 && vJoint.drawInfo.scale.Y < 0 )
               {
                  if ( Math.Abs( angleOffset[ vJoint.VerletPointIndex ] ) > MathHelper.PiOver4 )
                  {
                     vJoint.Angle = angOff - parJoint.Angle - ( 2.0f * angleOffset[ vJoint.VerletPointIndex ] );
                  }
                  else
                  {
                     vJoint.Angle = angOff - parJoint.Angle + MathHelper.Pi - ( 2.0f * angleOffset[ vJoint.VerletPointIndex ] );
                  }
               }
               else if ( vJoint.drawInfo.scale.Y < 0 )
               {
                  vJoint.Angle = angOff - parJoint.Angle + ( 2.0f * angleOffset[ vJoint.VerletPointIndex ] );
               }
               else if ( vJoint.drawInfo.scale.X < 0 )
               {
                  vJoint.Angle = angOff - parJoint.Angle + MathHelper.Pi - ( 2.0f * angleOffset[ vJoint.VerletPointIndex ] );
               }
               else
               {
                  vJoint.Angle = angOff - parJoint.Angle;
               }
            }
         }
         else
         {
            vJoint.Angle = angOff;
         }

      }
   }

   /// <summary>
   /// Valid indices run from 0 to pointMax−1, and the arrays exist only after binding.
   /// </summary>
   public void SetAngleLimitMin( int index, float newMin )
   {
      angleLimitMin[ index ] = newMin;
   }

   public float GetAngleLimitMin( int index )
   {
      return angleLimitMin[ index ];
   }

   public void SetAngleLimitMax( int index, float newMax )
   {
      angleLimitMax[ index ] = newMax;
   }

   public float GetAngleLimitMax( int index )
   {
      return angleLimitMax[ index ];
   }

   public void SetAngleLimitSign( int index, float newSign )
   {
      angleLimitSign[ index ] = newSign;
   }

   public float GetAngleLimitSign( int index )
   {
      return angleLimitSign[ index ];
   }

   /// <summary>
   /// Makes the implied velocity zero for the next UpdatePoints, though gravity and anchor motion
   /// still apply.
   /// </summary>
   public void RemoveVelocity()
   {
      for ( int i = 0; i < pointMax; ++i )
      {
         oldPointList[ i ] = pointList[ i ];
      }
   }

   /// <summary>
   /// Resetting the anchors' old positions makes the next UpdatePoints see no anchor velocity, so
   /// the jump is not passed to the points as motion; every point is shifted by the same amount, so
   /// point 0 lands at newPos, and velocity is cleared.
   /// </summary>
   public void Snap( Vector2 newPos )
   {
      if ( startJointAnchor != null )
      {
         startOldPos = startJointAnchor.drawInfo.pos;
      }
      if ( endJointAnchor != null )
      {
         endOldPos = endJointAnchor.drawInfo.pos;
      }
      Vector2 moveDif = newPos - pointList[ 0 ];
      for ( int i = 0; i < pointMax; ++i )
      {

         pointList[ i ] += moveDif;
         oldPointList[ i ] = pointList[ i ];
      }
   }

   public Vector2 GetPointPos( int index )
   {
      return pointList[ index ];
   }

   public Vector2 GetOldPointPos( int index )
   {
      return oldPointList[ index ];
   }

   /// <summary>
   /// Moves one point with zero velocity and leaves its neighbours for the constraints to correct.
   /// </summary>
   public void SetPointPosAbs( Vector2 setVec, int index )
   {
      pointList[ index ] = setVec;
      oldPointList[ index ] = setVec;
   }


   /// <summary>
   /// Shifts point index and every later point by the same delta, then runs a zero-length Update so
   /// the constraints and anchor pins settle the move, and clears velocity again afterwards; if
   /// normalUpdate is false, that Update only resets the flag.
   /// </summary>
   public void SetPointPos( Vector2 setVec, int index )
   {
      Vector2 difVec = setVec - pointList[ index ];
      for ( int i = index; i < pointMax; ++i )
      {
         pointList[ i ] += difVec;
         oldPointList[ i ] = pointList[ i ];
      }

      Update( 0 );  // regular update
      for ( int i = 0; i < pointMax; ++i ) 
      {
         oldPointList[ i ] = pointList[ i ];
      }
   }

   /// <summary>
   /// Clearing velocity after every step lets the chain relax toward its constraints without
   /// building momentum.
   /// </summary>
   public void ForceUpdate( int updateNum, float timeStep )
   {
      for ( int j = 0; j < updateNum; j++ )
      {
         Update( timeStep );
         for ( int i = 0; i < pointMax; ++i ) 
         {
            oldPointList[ i ] = pointList[ i ];
         }
      }
   }

   /// <summary>
   /// With removeVelocity false the shift shows up as velocity on the next integration, so the
   /// points keep moving that way.
   /// </summary>
   public void AddPointPos( Vector2 addVec, int index, bool removeVelocity )
   {
      for ( int i = index; i < pointMax; ++i )
      {
         pointList[ i ] += addVec;
         if ( removeVelocity )
            oldPointList[ i ] = pointList[i];
      }
   }

   public void AddPointPosSingle( Vector2 addVec, int index )
   {
      pointList[ index ] += addVec;
      oldPointList[ index ] = pointList[index];
   }

   /// <summary>
   /// Moves the point and its old position together, so its velocity is kept; for index &gt; 0, the
   /// part of the move along the old segment direction changes that segment's rest length, and
   /// later points are shifted by the same amount.
   /// </summary>
   public void PermaMovePoint( Vector2 addVec, int index )
   {
      pointList[ index ] += addVec;
      oldPointList[ index ] += addVec;


      if ( index > 0 )
      {
         Vector2 oldSegment = pointList[ index ] - addVec - pointList[ index - 1 ];
         Vector2 newSegment = addVec;
         if ( oldSegment != Vector2.Zero && newSegment != Vector2.Zero )
         {
            oldSegment.Normalize();
            newSegment.Normalize();

            float dot = Vector2.Dot( oldSegment, newSegment );
            // For example, segment (0,0)→(10,0) moved by (2,0) gives dot 1 and rest length 12,
            // while a move of (0,2) gives dot 0 and leaves the length unchanged.
            segmentLength[ index - 1 ] += dot * addVec.Length();

            for ( int i = index + 1; i < pointMax; ++i )
            {
               pointList[ i ] += addVec;
               oldPointList[ i ] += addVec;
            }
         }
      }
   }

   //**debug draw**
   public override void DebugDraw( DebugDraw ddraw )
   {
      // Draws an arc at each joint with a nonzero limit sign, from sign·min to sign·max, offset by
      // the joint's draw angle minus π/2, plus lines to any heading joints.
      Joint moveJoint = this.BindJoint;

      for ( int i = 0; i < pointMax-1; ++i )
      {
         if ( angleLimitSign[ i ] != 0 )
         {
            ddraw.DrawArc( moveJoint.DrawPos, angleLimitSign[ i ] * angleLimitMin[ i ] + moveJoint.drawInfo.angle - Math.PI * 0.5, angleLimitSign[ i ] * angleLimitMax[ i ] + moveJoint.drawInfo.angle - Math.PI * 0.5, arcDrawRadius, arcDrawColor );
         }
         moveJoint = (Joint)moveJoint.StartChild;
      }

      if ( startJointHeading != null )
      {
         ddraw.DrawLine( BindJoint.DrawPos, StartJointHeading.DrawPos, drawHeadingColor );
      }
      if ( endJointHeading != null )
      {
         ddraw.DrawLine( BindJointTwo.DrawPos, EndJointHeading.DrawPos, drawHeadingColor );
      }
   }

   public override void DebugDrawSelected( DebugDraw ddraw )
   {
   }

   public override bool MouseTouching( GameMouse gameMouse, CamInfo camInfo )
   {
      return false;
   }

   /// <summary>
   /// Requires a non-null end anchor and BindJointTwo, and leaves the last point with zero
   /// velocity.
   /// </summary>
   public void SetEndPointToAnchor ()
   {
      pointList[ pointMax-1 ] = endJointAnchor.DrawPos;
      oldPointList[ pointMax-1 ] = pointList[ pointMax-1 ];
      BindJointTwo.ExplicitSetDrawPos( endJointAnchor.DrawPos );
   }

   /// <summary>
   /// The anchor's Pos becomes the offset from point 0 to the last point; for example, points at
   /// (0,0) and (30,40) give Pos (30,40), with the angle reset to 0.
   /// </summary>
   public void SetAnchorFromEndPoint ()
   {
      if ( pointMax > 1 )
      {
         Vector2 diffVec = pointList[ pointMax-1 ] - pointList[ 0 ];
         endJointAnchor.Pos = diffVec;
         endJointAnchor.Angle = 0;
         endJointAnchor.ExplicitSetDrawPos( pointList[ pointMax-1 ] );
      }
   }

   /// <summary>
   /// When the deleted joint lies anywhere in the chain the whole node unbinds, and true tells the
   /// caller this happened.
   /// </summary>
   public bool CheckUnbind( Joint delJoint )
   {
      Joint moveJoint = this.BindJoint;

      for ( int i = 0; i < pointMax; ++i )
      {
         if ( moveJoint == delJoint )
         {
            Unbind();
            return true;
         }
         moveJoint = (Joint)moveJoint.StartChild;
      }
      return false;
   }

   /// <summary>
   /// Counts links from BindJoint until it reaches BindJointTwo, runs out of children, or reaches
   /// the old pointMax; for example, A→B→C with C as BindJointTwo steps to B and then C, giving
   /// count 2 and pointMax 3.
   /// </summary>
   private void InitializePointList()
   {
      Joint moveJoint = this.BindJoint;
      startOldPos = startJointAnchor.DrawPos;
      if ( endJointAnchor != null )
      {
         endOldPos = endJointAnchor.DrawPos;
      }

      int count = 0;
      while ( count < pointMax && moveJoint != BindJointTwo && moveJoint != null )
      {
         moveJoint = (Joint)moveJoint.StartChild;
         if ( moveJoint != null )
         {
            ++count;
         }
      }

      pointMax = count + 1;
      //initialize all point lists to be the size of the point number
      pointList = new Vector2[ pointMax ];
      oldPointList = new Vector2[ pointMax ];
      angleOffset = new float[ pointMax ];
      angleLimitMax = new float[ pointMax ];
      angleLimitMin = new float[ pointMax ];
      angleLimitSign = new float[ pointMax ];
      segmentLength = new float[ pointMax ];
      gravVec = defaultGravVec;

      //now set points from those joints up to the max point number
      moveJoint = this.BindJoint;
      if ( moveJoint != null )
      {
         for ( int i = 0; i < pointMax; ++i )
         {
            pointList[ i ] = new Vector2( moveJoint.DrawPos.X, moveJoint.DrawPos.Y );
            oldPointList[ i ] = pointList[ i ];
            // Tells the joint which point index it owns, which UpdateDrawInfo later reads back.
            moveJoint.SetVerletChain( this, i );

            //Need to set the angle offset and the segment length from the joint list
            Joint fromJoint = moveJoint;
            moveJoint = (Joint)moveJoint.StartChild;
            if ( moveJoint != null )
            {
               Vector2 diffVec = moveJoint.DrawPos - fromJoint.DrawPos;
               float angle = (float)Math.Atan2( diffVec.Y, diffVec.X );
               // For example, a joint drawn at angle 0 with its child straight below at (0,+10)
               // gets atan2 = π/2, so the offset is π/2.
               angleOffset[ i ] = angle - fromJoint.drawInfo.angle;
               // The last point's entry, set only when BindJointTwo has a child, is no segment
               // of the chain, and GetTotalLength leaves it out.
               segmentLength[ i ] = diffVec.Length();
            }

            angleLimitMax[ i ] = MathHelper.Pi - angleStartFuzz;
            angleLimitMin[ i ] = angleStartFuzz;
            // Every limit starts disabled until a sign is set, even though its range is already
            // filled in.
            angleLimitSign[ i ] = 0;
         }
      }
   }

   /// <summary>
   /// Each segment is scaled by the average absolute draw scale of its start joint and by
   /// chainScale; for example, two segments of 10 with scales (1,1) and (−2,2) give 10 + 20 = 30.
   /// </summary>
   public float GetTotalLength()
   {
      Joint moveJoint = this.BindJoint;
      float totalLength = 0;
      for ( int i = 0; i < pointMax - 1; ++i )
      {
         Vector2 drawScale = moveJoint.DrawScale;
         float avgScale = .5f * ( Math.Abs( drawScale.X ) + Math.Abs( drawScale.Y ) );
         totalLength += segmentLength[ i ] * avgScale * chainScale;
         moveJoint = (Joint)moveJoint.StartChild;
      }
      return totalLength;
   }

   /// <summary>
   /// Fills every entry, including the last, which is not a segment; chainScale and joint scale are
   /// still applied when the lengths are used.
   /// </summary>
   public void SetSegmentLengths( float newLength )
   {
      for ( int i = 0; i < pointMax; ++i )
      {
         segmentLength[ i ] = newLength;
      }
   }

   /// <summary>
   /// Has effect only with an end anchor: it first runs bigBendloopNum steps with bendFactor forced
   /// to ±1 to push the chain onto the bend side, then restores bendFactor and runs recoverLoopNum
   /// steps, clearing velocity after every step.
   /// </summary>
   public void ForceBendFixup( int bigBendloopNum, int recoverLoopNum, float timeStep )
   {
       // Without this, a cleared flag would make the first Update only reset it.
       normalUpdate = true;
       if ( EndJointAnchor != null )
       {
          if ( bendFactor != 0 )
          {
             float tempBendFactor = bendFactor;

             if ( bendFactor > 0 )
             {
                bendFactor = bendFixupMult;
             }
             else
             {
                bendFactor = -bendFixupMult;
             }

             for ( int j = 0; j < bigBendloopNum; j++ )
             {
                Update( timeStep );  // regular update
                for ( int i = 0; i < pointMax; ++i )
                {
                   oldPointList[ i ] = pointList[ i ];
                }
             }

             bendFactor = tempBendFactor;
          }

          for ( int j = 0; j < recoverLoopNum; j++ )
          {
             Update( timeStep );  // regular update
             for ( int i = 0; i < pointMax; ++i )
             {
                oldPointList[ i ] = pointList[ i ];
             }
          }
       }
   }

   /// <summary>
   /// Mirrors point index across the line through its neighbours; for example, neighbours (0,0) and
   /// (10,0) with the point at (5,3) give fraction 0.5, projection (5,0), and a new point at
   /// (5,−3), with velocity cleared.
   /// </summary>
   private void FlipPoint( int index, float dir )
   {
      //I need to find nearest point on infinite line from (P3 - P1) to point (P2)

      Vector2 lineVec = pointList[ index + 1 ] - pointList[ index - 1 ];
      float lineVecLength = lineVec.Length();

      Vector2 checkVec = pointList[ index ] - pointList[ index - 1 ];
      float checkVecLength = checkVec.Length();

      //project checkVec onto lineVec
      float dot = Vector2.Dot( checkVec, lineVec );
      dot /= lineVecLength * lineVecLength; // fraction of lineVec
      Vector2 projVec = new Vector2( lineVec.X * dot + pointList[index - 1].X, lineVec.Y * dot + pointList[index - 1].Y );

      Vector2 flipVec = projVec - pointList[ index ];

      pointList[index] = flipVec + projVec;
      oldPointList[ index ] = pointList[ index ]; 
   }

   /// <summary>
   /// Mirrors the point across the line through point 0 along axis; the fixed axisLen of 1 means
   /// axis is treated as unit length.
   /// </summary>
   private void FlipPointAxis( int index, float dir, Vector2 axis )
   {
      //I need to find nearest point on infinite line the axis to point
      
      float axisLen = 1;
      Vector2 checkVec = pointList[ index ] - pointList[ 0 ];
      float checkVecLength = checkVec.Length();

      //project checkVec onto lineVec
      float dot = Vector2.Dot( checkVec, axis );
      dot /= axisLen * axisLen; // fraction of axis
      Vector2 projVec = new Vector2( axis.X * dot + pointList[0].X, axis.Y * dot + pointList[0].Y );
      Vector2 flipVec = projVec - pointList[ index ];

      pointList[index] = flipVec + projVec;
      oldPointList[ index ] = pointList[ index ];
   }


   /// <summary>
   /// Only the interior points are mirrored, one after another, so each uses its already-flipped
   /// predecessor; both ends stay where they are.
   /// </summary>
   public void SetFacingDir( int newDir )
   {
      if ( newDir != facingDirTotal )
      {
         facingDirTotal = newDir;

         for ( int i = 1; i < pointMax-1; ++i )
         {
            FlipPoint( i, facingDirTotal );
         }
         skipAngleConstraints = true;
      }
   }

   /// <summary>
   /// Steps run in a fixed order: heading pulls, distance relaxation, integration, then angle
   /// limits; point 0 is pinned last because each of those steps can move it.
   /// </summary>
   public void Update( float timeStep )
   {
      if ( normalUpdate )
      {
         bool changedLastPoint = false;
         bool allMinLimitsHit = false;

         HeadingConstraints();
         HandleConstraints();
         UpdatePoints( timeStep );
         HandleAllAngleConstraints( ref changedLastPoint, ref allMinLimitsHit );

         // keep the first point on the start anchor
         pointList[ 0 ] = startJointAnchor.DrawPos;
         oldPointList[ 0 ] = pointList[ 0 ];
         BindJoint.ExplicitSetDrawPos( startJointAnchor.DrawPos );

         if ( endJointAnchor != null && endAnchorActive )
         {
            SetEndPointToAnchor();
         }
         skipAngleConstraints = false;
      }
      else
      {
         normalUpdate = true;
      }
   }

   /// <summary>
   /// Builds a straight line from each anchor along its facing, one rest length per step, and pulls
   /// the first startHeadingNum−1 points, or the last endHeadingNum−1 points, halfway toward that
   /// line with their velocity cleared.
   /// </summary>
   public void HeadingConstraints()
   {
      Vector2 currentPos;
      Vector2 unitLook;

      if ( startJointAnchor != null )
      {
         currentPos = pointList[0];
         unitLook =  ( MathHelp.AngToVector( startJointAnchor.drawInfo.angle ) );
         // An X-flipped start anchor faces the other way, so the direction is reversed.
         if ( startJointAnchor.drawInfo.scale.X < 0 )
         {
            unitLook = -unitLook;
         }

         for ( int i = 1; i < startHeadingNum; ++i )
         {
            currentPos += segmentLength[ i - 1 ] * unitLook;
            pointList[ i ] = Vector2.Lerp( currentPos, pointList[ i ], .5f );
            oldPointList[ i ] = pointList[ i ];
         }
      }

      if ( endJointAnchor != null )
      {
         currentPos = pointList[ pointList.Length - 1 ];

         float endAngle = endJointAnchor.drawInfo.angle;
         if ( endJointAnchor.drawInfo.scale.X < 0 )
         {
            // An X-flipped end anchor mirrors its angle horizontally; for example, π/6 becomes
            // 5π/6.
            endAngle = -endAngle + MathHelper.Pi;
         }

         unitLook =  ( MathHelp.AngToVector( endAngle ) );

         int lastIndex = pointList.Length - 1;
         for ( int i = 1; i < endHeadingNum; ++i )
         {
            currentPos += segmentLength[ lastIndex - i ] * unitLook;
            pointList[ lastIndex - i ] = Vector2.Lerp( currentPos, pointList[ lastIndex - i ], .5f );
            oldPointList[ lastIndex - i ] = pointList[ lastIndex - i ];
         }
      }

   }

   /// <summary>
   /// Each pair is moved toward or away from each other by half the error; for example, a rest
   /// length of 10 with points 12 apart gives diffFactor 2/12, and each point moves 1 unit, ending
   /// 10 apart.
   /// </summary>
   public void HandleConstraints()
   {
      // constrain all points' distances
      for ( int j = 0; j < totalIterations; ++j )
      {
         Joint moveJoint = this.BindJoint;
         for ( int i = 0; i < pointMax; ++i )
         {
            Joint nextJoint = (Joint)moveJoint.StartChild;
            float requireLength = 0;
            for ( int k = 1; k < ( pointLookForward + 1 ); ++k )
            {
               int other = i + k;
               if ( other < pointMax )
               {
                  Vector2 drawScale = nextJoint.DrawScale;
                  float avgScale = .5f * ( Math.Abs( drawScale.X ) + Math.Abs( drawScale.Y ) );
                  // For look-ahead k, the target is the running sum of the segments from i to
                  // other−1, each scaled by the average absolute scale of the joint at its end.
                  requireLength += segmentLength[ other-1 ] * chainScale * avgScale;
                  Vector2 diff = pointList[ i ] - pointList[ other ];
                  float diffLen = diff.Length();

                  // A zero distance has no direction, so the pair is left alone.
                  if ( diffLen > 0 )
                  {
                     float diffFactor = ( diffLen - requireLength ) / diffLen;
                     pointList[ i ] -= diff * .5f * diffFactor;
                     pointList[ other ] += diff * .5f * diffFactor;
                  }
                  nextJoint = (Joint)nextJoint.StartChild;
               }
               else
               {
                  other = pointMax;
               }
            }
            moveJoint = (Joint)moveJoint.StartChild;
         }
      }
   }

   /// <summary>
   /// Only interior points 1 to pointMax−2 are limited; the joint passed for point i is the chain
   /// joint one step earlier, BindJoint for i = 1.
   /// </summary>
   public void HandleAllAngleConstraints( ref bool changedLastPoint, ref bool allMinLimitsHit )
   {
      if ( skipAngleConstraints == false )
      {
         if ( EndJointAnchor != null && endAnchorActive )
         {
            // Last point not constrained
            Joint moveJoint = this.BindJoint;
            for ( int i = 1; i < pointMax - 1; ++i )
            {
               if ( HandleAngleConstraintEndAnchor( i, moveJoint, ref changedLastPoint ) == 1 )
                  allMinLimitsHit = true;
               moveJoint = (Joint)moveJoint.StartChild;
            }
         }
         else
         {
            Joint moveJoint = this.BindJoint;
            for ( int i = 1; i < pointMax - 1; ++i )
            {
               if ( HandleAngleConstraint( i, moveJoint, ref changedLastPoint ) == 1 )
                  allMinLimitsHit = true;
               moveJoint = (Joint)moveJoint.StartChild;
            }
         }

         // The start anchor's own limit on the first segment applies only when the chain has no
         // end anchor.
         if ( endJointAnchor == null )
         {
            HandleJointAngleConstraint( 0, startJointAnchor, ref oldStartAnchorAngle );
         }
      }
   }



   /// <summary>
   /// Measures segment 0's direction against the anchor's draw angle minus π, and if it falls
   /// outside the limits, rebuilds point 1 at its scaled rest length along the chosen limit; the
   /// stored absolute raw angle decides on the next call whether to snap to the max or the min
   /// side.
   /// </summary>
   private void HandleJointAngleConstraint( int index, Joint joint, ref float oldJointAngle )
   {
      if ( angleLimitSign[ index ] != 0 )
      {
         Vector2 segmentDir = pointList[ index + 1 ] - pointList[ index ];
         double totalMaxAngMiddle = .5 * ( angleLimitMin[ index ] + angleLimitMax[ index ] );
         double absSegAngle = Math.Atan2( segmentDir.Y, segmentDir.X );
         double absSegAngleCon = MathHelp.ConvertAngle( absSegAngle );
         double jointAng = joint.drawInfo.angle - Math.PI;
         jointAng = MathHelp.ConvertAngle( jointAng );

         double jointSign = 1; //joint flip adjustment

         double totalAngRaw;
         double totalAngPart1 = angleLimitSign[ index ] * facingDirTotal * jointSign;
         double totalAngPart2 = jointAng;
         totalAngRaw = totalAngPart1 * absSegAngleCon - totalAngPart2;

         double totalAng = totalAngRaw;
         if ( totalAng < angleLimitMin[ index ] || totalAng > angleLimitMax[ index ] )
         {
            double newTotalAng = 0;
            if ( totalAng > angleLimitMax[ index ] && oldJointAngle > totalMaxAngMiddle )
            {
               newTotalAng = totalAngPart1 * angleLimitMax[ index ] + totalAngPart2;
            }
            else if ( oldJointAngle > totalMaxAngMiddle ) //old behavior still for large angles?
            {
               newTotalAng = totalAngPart1 * angleLimitMax[ index ] + totalAngPart2;
            }
            else
            {
               newTotalAng = angleLimitMin[ index ] + totalAngPart2;
            }

            Vector2 localVec;
            Vector2 aVec = Vector2.Zero;
            localVec.X = segmentLength[ index ] * chainScale * (float)Math.Cos( newTotalAng );
            localVec.Y = segmentLength[ index ] * chainScale * (float)Math.Sin( newTotalAng );

            aVec.X = localVec.X + pointList[ index ].X;
            aVec.Y = localVec.Y + pointList[ index ].Y;

            pointList[ index + 1 ] = aVec;
            oldPointList[ index + 1 ] = aVec;
         }

         oldJointAngle = (float)( Math.Abs( totalAngRaw ) );

      }
   }

   /// <summary>
   /// Handles angle constraints for joint with complimentary endpoints. return 1 if newpoint on min angle, 2 if on max angle, -1 if not on either
   /// </summary>
   /// <param name="i"></param>
   /// <param name="joint"></param>
   /// <returns></returns>
   private int HandleAngleConstraintEndAnchor( int i, Joint joint, ref bool changedLastPoint )
   {
      if ( imposeAngleConstraints && i > 0 && i < ( pointMax - 1 ) &&
           pointMax > 2 && angleLimitSign[ i ] != 0 )
      {

         Vector2 endEffectorDir = pointList[ i + 1 ];
         if ( i + 1 == pointMax - 1 )
         {
            endEffectorDir = endJointAnchor.DrawPos;
         }

         //	Get the arm segment's relative angle
         Vector2 chainDir = pointList[ i - 1 ] - pointList[ i ];
         double chainAngle = Math.Atan2( chainDir.Y, chainDir.X );
         double chainAngleAbs = MathHelp.ConvertAngle( chainAngle );

         //	Get the end effector's relative angle
         Vector2 endDir = endEffectorDir - pointList[ i ];
         double endAngle = Math.Atan2( endDir.Y, endDir.X );
         double endAngleAbs = MathHelp.ConvertAngle( endAngle );


         //figure out joint's final flip to adjust which flip IK should use
         double jointSign = 1; //joint flip adjustment
         // Figured if either DrawScale is <= 0, then use flip IK
         if ( joint.DrawScale.X > 0 && joint.DrawScale.Y > 0 )
         {
            jointSign = 1.0f;
         }
         else
         {
            jointSign = -1.0f;
         }

         //	Get the current angle between both segments
         double totalAngleRaw;
         double part1 = angleLimitSign[ i ] * facingDirTotal * jointSign;

         if ( part1 * endAngleAbs > part1 * chainAngleAbs )
         {
            totalAngleRaw = Math.PI * 2 + part1 * ( chainAngleAbs - endAngleAbs );
         }
         else
         {
            totalAngleRaw = part1 * ( chainAngleAbs - endAngleAbs );
         } 

         double totalAngle = totalAngleRaw;

         if ( totalAngle < angleLimitMin[ i ] || totalAngle > angleLimitMax[ i ] )
         {
            double dif = 0;
            if ( totalAngle > angleLimitMax[ i ] )
               dif = part1 * ( angleLimitMax[ i ] - totalAngle );
            else
               dif = angleLimitMin[ i ] - totalAngle;

            // For example, part1 = 1, chain angle π and end angle 0.2 give π − 0.2 ≈ 2.94 > 2.74,
            // so dif ≈ −0.2, and point i moves to a direction from point i−1 of π − 0.2 − π.
            if ( dif > maxAngleMotion )
               dif = maxAngleMotion;
            else if ( dif < -maxAngleMotion )
               dif = -maxAngleMotion;

            Vector2 localVec;
            localVec.X = segmentLength[ i - 1 ] * chainScale * (float)Math.Cos( dif + chainAngleAbs - Math.PI );
            localVec.Y = segmentLength[ i - 1 ] * chainScale * (float)Math.Sin( dif + chainAngleAbs - Math.PI );
            Vector2 aVec = Vector2.Zero;
            aVec.X = localVec.X + pointList[ i - 1 ].X;
            aVec.Y = localVec.Y + pointList[ i - 1 ].Y;

            pointList[ i ] = aVec;
            oldPointList[ i ] = pointList[ i ];

            if ( i + 1 == pointMax - 1 )
               changedLastPoint = true;

            chainDir = pointList[ i - 1 ] - pointList[ i ];
            chainAngle = Math.Atan2( chainDir.Y, chainDir.X );
            chainAngleAbs = MathHelp.ConvertAngle( chainAngle );

            if ( totalAngle > angleLimitMax[ i ] )
               return 2;
            else
               return 1;
         }
      }
      return -1;
   }

   //Test angle constraints
   //-1 not constrained, 1 -> meeting min , 2-> meeting max
   private int HandleAngleConstraint( int i, Joint joint, ref bool changedLastPoint )
   {
      if ( imposeAngleConstraints && i > 0 && i < ( pointMax - 1 ) &&
           pointMax > 2 && angleLimitSign[ i ] != 0 )
      {

         //	Get the arm segment's relative angle and store it in zeroRefVec
         Vector2 zeroRefVec = pointList[ i - 1 ] - pointList[ i ];
         double zeroAngle = Math.Atan2( zeroRefVec.Y, zeroRefVec.X );
         double zeroAngleAbs = MathHelp.ConvertAngle( zeroAngle );

         //	Get the next segment's relative angle and store it in rotCounterVec
         Vector2 rotCounterVec = pointList[ i + 1 ] - pointList[ i ];
         double rotCounterAngle = Math.Atan2( rotCounterVec.Y, rotCounterVec.X );
         double rotCounterAngleAbs = MathHelp.ConvertAngle( rotCounterAngle );


         //figure out joint's final flip to adjust which flip IK should use
         double jointSign = 1; //joint flip adjustment
         // Figured if either DrawScale is < 0, then use flip IK
         if ( joint.DrawScale.X < 0 || joint.DrawScale.Y < 0 )
         {
            jointSign = -1.0f;
         }
         else
         {
            jointSign = 1.0f;
         }

         //	Get the current angle between both segments
         double totalAngleRaw;
         if ( angleLimitSign[ i ] * facingDirTotal * jointSign * rotCounterAngleAbs
            > angleLimitSign[ i ] * facingDirTotal * jointSign * zeroAngleAbs )
         {
            totalAngleRaw = Math.PI * 2 + angleLimitSign[ i ] * facingDirTotal * jointSign *
                         ( zeroAngleAbs - rotCounterAngleAbs );
         }
         else
         {
            totalAngleRaw = angleLimitSign[ i ] * facingDirTotal * jointSign *
                         ( zeroAngleAbs - rotCounterAngleAbs );
         }

         double totalAngle = totalAngleRaw;

         if ( totalAngle < angleLimitMin[ i ] || totalAngle > angleLimitMax[ i ] )
         {
            double newTotalAngle = 0;
            if ( totalAngle > angleLimitMax[ i ] )
            {
               // For example, with all signs at +1, a zero angle of π and a counter angle of 0.2
               // give 2.94 > 2.74, so the new direction is π − 2.74 = 0.4, which makes the bend
               // exactly 2.74.
               newTotalAngle = zeroAngleAbs - angleLimitSign[ i ] * facingDirTotal * jointSign * angleLimitMax[ i ];
            }
            else
            {
               newTotalAngle = zeroAngleAbs - angleLimitSign[ i ] * facingDirTotal * jointSign * angleLimitMin[ i ];
            }

            Vector2 localVec;
            Vector2 aVec = Vector2.Zero;
            localVec.X = segmentLength[ i ] * chainScale * (float)Math.Cos( newTotalAngle );
            localVec.Y = segmentLength[ i ] * chainScale * (float)Math.Sin( newTotalAngle );

            aVec.X = localVec.X + pointList[ i ].X;
            aVec.Y = localVec.Y + pointList[ i ].Y;

            pointList[ i + 1 ] = aVec;
            oldPointList[ i + 1 ] = pointList[ i + 1 ];

            if ( i + 1 == pointMax - 1 )
               changedLastPoint = true;

            if ( totalAngle > angleLimitMax[ i ] )
               return 2;
            else
               return 1;

         }
      }
      return -1;
   }

   /// <summary>
   /// Takes milliseconds, and gravity is scaled by seconds squared; for example, 16 ms gives
   /// 0.000256, so gravVec (0,1000) adds (0,0.256) per step.
   /// </summary>
   public void UpdatePoints( float milliseconds )
   {
      //add man's gravity to his velocity
      float secs = milliseconds * 0.001f;

      Vector2 velocityGrav = gravVec * secs * secs;

      //this is the current joint in traversing the points
      Joint moveJoint = this.BindJoint;

      Vector2 stretchVec;
      Vector2 anchorVel;
      float bendAmount = 0;
      Vector2 bendOffset = Vector2.Zero;

      if ( EndJointAnchor != null && endAnchorActive )
      {
         Vector2 endStartVec = startJointAnchor.DrawPos - EndJointAnchor.DrawPos;

         Vector2 startAnchorScale = startJointAnchor.DrawScale;
         // This is the average absolute start-anchor scale, negated once per flipped axis, so
         // flipping both axes leaves the bend side unchanged.
         float ratio = .5f * ( Math.Abs( startAnchorScale.X ) + Math.Abs( startAnchorScale.Y ) );
         if ( startAnchorScale.X < 0 ) ratio *= -1;
         if ( startAnchorScale.Y < 0 ) ratio *= -1;

         bendAmount = bendFactor * ratio;
         // The perpendicular to the anchor-to-anchor line, so the bend push grows with the
         // anchors' separation.
         stretchVec = MathHelp.RotateVector( endStartVec, -MathHelper.PiOver2 );

         bendOffset = bendAmount * stretchVec;

         Vector2 startVel = startJointAnchor.DrawPos - startOldPos;
         Vector2 endVel = endJointAnchor.DrawPos - endOldPos;

         // With an end anchor, the points follow the average motion of both anchors.
         anchorVel = startAttach * .5f * ( startVel + endVel );
      }
      else
      {
         anchorVel = startAttach * ( startJointAnchor.DrawPos - startOldPos );
      }

      for ( int i = 0; i < pointMax; ++i )
      {

         Vector2 prevPoint = pointList[ i ];
         Vector2 velocity = pointList[ i ] - oldPointList[ i ] + velocityGrav;

         bool handleCollision = true;

         if ( handleCollision )
         {
            pointList[ i ] += velocity * damping;
         }

         pointList[ i ] += anchorVel + bendOffset;
         // Adding anchorVel to the old position as well keeps anchor motion out of the next step's
         // velocity, while bendOffset is left in and so carries on as velocity.
         oldPointList[ i ] = prevPoint + anchorVel;

         // BindJoint is not moved here; Update places it on the start anchor afterwards.
         if ( moveJoint != BindJoint )
         {
            moveJoint.ExplicitSetDrawPos( pointList[ i ] );
         }

         moveJoint = (Joint)moveJoint.StartChild;
      }

      // These become the old positions for the next step's anchor velocity.
      startOldPos = startJointAnchor.DrawPos;
      if ( endJointAnchor != null )
      {
         endOldPos = endJointAnchor.DrawPos;
      }
   }

   //Gets the duplicate made from the given Joint.
   private Joint GetJointDup( Joint pjoint )
   {
      // Returns the duplicate recorded on the joint, or null for a null joint.
      if ( pjoint != null )
         return pjoint.copyJustMade;
      return null;
   }

   //Gets the joint in the given scene with the same id as the given Joint.
   private Joint GetJointCopy( Joint pjoint, Scene parentScene )
   {
      // Finds the joint with the same id in the given scene, or returns null for a null source
      // joint.
      if ( pjoint != null )
      {
         AnimNode foundNode = null;
         parentScene.FindJoint( pjoint.id, ref foundNode );
         return (Joint)foundNode;
      }
      return null;
   }

   //Uses dulicate Joints to bind the new node.
   public void Duplicate( AnimNode node )
   {
      VerletNode oldNode = (VerletNode)node;

      // Binding first sizes the arrays to the new chain, so the limit copy below reads the old
      // node's arrays at the new indices, which requires the old chain to be at least as long.
      Bind( GetJointDup( oldNode.BindJoint ), GetJointDup( oldNode.StartJointAnchor ), GetJointDup( oldNode.StartJointHeading ), GetJointDup( oldNode.BindJointTwo ), GetJointDup( oldNode.EndJointAnchor ), GetJointDup( oldNode.EndJointHeading ) );

      bendFactor = oldNode.bendFactor;
      damping = oldNode.damping;
      gravVec = oldNode.gravVec;
      imposeAngleConstraints = oldNode.imposeAngleConstraints;
      pointLookForward = oldNode.pointLookForward;
      scale = oldNode.scale;
      startAttach = oldNode.startAttach;
      startHeadingNum = oldNode.startHeadingNum;
      endHeadingNum = oldNode.endHeadingNum;

      for ( int i = 0; i < pointMax; ++i )
      {
         angleLimitMin[ i ] = oldNode.angleLimitMin[ i ];
         angleLimitMax[ i ] = oldNode.angleLimitMax[ i ];
         angleLimitSign[ i ] = oldNode.angleLimitSign[ i ];
      }
   }

   //Uses copy Joints to bind the new node.
   public void Copy( Scene parentScene, AnimNode node )
   {
      VerletNode oldNode = (VerletNode)node;

      // As in Duplicate, the limit copy below assumes the old chain is at least as long as the new
      // one.
      Bind( GetJointCopy( oldNode.BindJoint, parentScene ), GetJointCopy( oldNode.StartJointAnchor, parentScene ), GetJointCopy( oldNode.StartJointHeading, parentScene ), GetJointCopy( oldNode.BindJointTwo, parentScene ), GetJointCopy( oldNode.EndJointAnchor, parentScene ), GetJointCopy( oldNode.EndJointHeading, parentScene ) );

      bendFactor = oldNode.bendFactor;
      damping = oldNode.damping;
      gravVec = oldNode.gravVec;
      imposeAngleConstraints = oldNode.imposeAngleConstraints;
      pointLookForward = oldNode.pointLookForward;
      scale = oldNode.scale;
      startAttach = oldNode.startAttach;
      startHeadingNum = oldNode.startHeadingNum;
      endHeadingNum = oldNode.endHeadingNum;

      for ( int i = 0; i < pointMax; ++i )
      {
         angleLimitMin[ i ] = oldNode.angleLimitMin[ i ];
         angleLimitMax[ i ] = oldNode.angleLimitMax[ i ];
         angleLimitSign[ i ] = oldNode.angleLimitSign[ i ];
      }
   }

   public override void Save( FileStream fs, float version )
   {
      // save the tagalong node
       Joint.SaveId(fs, BindJoint, version);
       Joint.SaveId(fs, BindJointTwo, version);
       Joint.SaveId(fs, StartJointAnchor, version);
       Joint.SaveId(fs, EndJointAnchor, version);
       Joint.SaveId(fs, StartJointHeading, version);
       Joint.SaveId(fs, EndJointHeading, version);

       AnimNode.AddTextLine(fs, gravVec.X + "");
       AnimNode.AddTextLine(fs, gravVec.Y + "");
       AnimNode.AddTextLine(fs, pointLookForward + "");
       AnimNode.AddTextLine(fs, damping + "");
       AnimNode.AddTextLine(fs, startAttach.ToString());
       AnimNode.AddTextLine(fs, startHeadingNum.ToString());
       AnimNode.AddTextLine(fs, endHeadingNum.ToString());
       AnimNode.AddTextLine(fs, bendFactor.ToString());

       for (int i = 0; i < pointMax; ++i)
      {
       AddTextLine(fs, angleLimitMin[i].ToString());
       AddTextLine(fs, angleLimitMax[i].ToString());
       AddTextLine(fs, angleLimitSign[i].ToString());
      }
   }

   private AnimNode LoadJoint( int jointNum, Scene parentScene )
   {
      AnimNode foundNode = null;
      // An id of −1 or lower means no joint, and the result is null.
      if ( jointNum > -1 )
      {
         parentScene.FindJoint( jointNum, ref foundNode );
      }
      return foundNode;
   }

   public void Load( ByteArray sr, float version, Scene parentScene, ContentManager contentMan )
   {
      int bindJointId = ReadInt (sr);
      AnimNode bindJointNode = LoadJoint(bindJointId, parentScene);
      int bindJointTwoId = ReadInt(sr);
      AnimNode bindJointTwoNode = LoadJoint(bindJointTwoId, parentScene);
      int startAnchorId = ReadInt(sr);
      AnimNode startAnchorNode = LoadJoint(startAnchorId, parentScene);
      int endAnchorId = ReadInt(sr);
      AnimNode endAnchorNode = LoadJoint(endAnchorId, parentScene);
      int startHeadingId = ReadInt(sr);
      AnimNode startHeadingNode = LoadJoint(startHeadingId, parentScene);
      int endHeadingId = ReadInt(sr);
      AnimNode endHeadingNode = LoadJoint(endHeadingId, parentScene);

      // Binding happens before the tuning values are read so the arrays are sized; the per-point
      // loop then uses the new pointMax, which matches what Save wrote only when the scene's chain
      // has the same length, and the start anchor id must resolve.
      this.Bind( (Joint)bindJointNode, (Joint)startAnchorNode, (Joint)startHeadingNode,
                 (Joint)bindJointTwoNode, (Joint)endAnchorNode, (Joint)endHeadingNode );


      gravVec = ReadVector2 (sr);
      pointLookForward = ReadInt(sr);
      damping = ReadFloat(sr);
      startAttach = ReadFloat(sr);
      // These overwrite the heading counts of 1 that Bind set.
      startHeadingNum = ReadInt(sr);
      endHeadingNum = ReadInt(sr);
      bendFactor = ReadFloat(sr);

      for (int i = 0; i < pointMax; ++i)
      {
       angleLimitMin[i] = ReadFloat(sr);
       angleLimitMax[i] = ReadFloat(sr);
       angleLimitSign[i] = ReadFloat(sr);
      }
   }
}
