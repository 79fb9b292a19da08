/*
 * Holds one joint's local transform and appearance (position, rotation in radians, scale, tint,
 * alpha, depth) and combines such states to build animated poses. Values come from nodes or other
 * infos and are accumulated either parent-to-child with rotation and scale (AddInfoNew, AddJoint)
 * or by plain summing (the NoTransform methods), and blended by linear or Hermite interpolation.
 * AddAnimDataNoTransform samples a joint's channel lists into static scratch infos chosen by
 * index, may cross-fade with the previous channel list, and adds the result onto this instance.
 * InitStatics must run first because those scratch buffers start null. Save and Load handle the
 * same ten values in one fixed order, followed by a joint id.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;


namespace EHelp
{
    public class JointSpaceInfo
    {
        /// <summary>
        /// Guards InitStatics so a repeated call does not replace the scratch array or the shared
        /// zero info.
        /// </summary>
        private static bool staticsInitted = false;
        /// <summary>
        /// Shared instance built through the Joint constructor with a null joint; it stays null
        /// until InitStatics runs.
        /// </summary>
        public static JointSpaceInfo animChannelLoad_zeroInfo = null;

        /// <summary>
        /// Scratch slots indexed by the jointStaticIndex passed to AddAnimDataNoTransform. A slot's
        /// infos are reset and overwritten on every call, so two callers that run at the same time
        /// need different indices.
        /// </summary>
        public static JointStatics[] jointStatics = null;
        /// <summary>
        /// One slot more than LowGame.maxThreads, so valid indices run from 0 to maxThreads
        /// inclusive.
        /// </summary>
        private static int jointStaticsMax = LowGame.maxThreads + 1;

        public Vector2 pos = Vector2.Zero;
        /// <summary>
        /// Stored in radians: GetValue converts to degrees and SetValue converts back.
        /// </summary>
        public float angle = 0;
        /// <summary>
        /// Starts at (1,1) because the accumulating methods multiply scale, and 1 leaves a product
        /// unchanged.
        /// </summary>
        public Vector2 scale = new Vector2(1, 1);
        public Vector3 tint = Vector3.Zero;
        public float alpha = 0;
        public float depth = 0;
        public Joint joint = null;
        /// <summary>
        /// Joint id read by Load, or -1 when nothing has been loaded. Set and Copy leave it
        /// unchanged.
        /// </summary>
        public int loadedJointId = -1;

        /// <summary>
        /// Scale, tint, alpha and depth are stored at this factor of their external value. For
        /// example, SetValue(SCALEX, 150) stores 1.5, and GetValue(SCALEX) turns 1.5 back into 150.
        /// </summary>
        public static float UnityScale = .01f;
        public static float UnityScaleInverse = 100f;

        /// <summary>
        /// Channel selector for the Get/Set value methods; values 0 to 9 name channels. MAX equals
        /// the channel count (10) and names no channel, so getters return 0 for it and setters
        /// ignore it.
        /// </summary>
        public enum InfoType
        {
            POSX = 0,
            POSY,
            ANGLE,
            SCALEX,
            SCALEY,
            RED,
            GREEN,
            BLUE,
            ALPHA,
            DEPTH,
            MAX,
        }

        /// <summary>
        /// Must run before AddAnimDataNoTransform, which indexes jointStatics without a null check.
        /// </summary>
        public static void InitStatics()
        {
            if (!staticsInitted)
            {
                staticsInitted = true;

                jointStatics = new JointStatics[jointStaticsMax];
                for (int i = 0; i < jointStatics.Length; i++)
                    jointStatics[i] = new JointStatics(i);

                // The cast picks the Joint constructor overload; a bare null would be ambiguous
                // among the three reference-type constructors.
                animChannelLoad_zeroInfo = new JointSpaceInfo((Joint)null);
            }
        }

        public JointSpaceInfo(Joint pJoint) { Set(pJoint); }
        public JointSpaceInfo(JointSpaceInfo info) { Set(info); }
        public JointSpaceInfo(AnimNode info) { Set(info); }

        /// <summary>
        /// Returns a channel in external units: degrees for angle and values times 100 for scale,
        /// tint, alpha and depth. Position passes through unchanged. SetValue is its inverse.
        /// </summary>
        public float GetValue(JointSpaceInfo.InfoType iType)
        {
            switch (iType)
            {
                case JointSpaceInfo.InfoType.POSX: return pos.X;
                case JointSpaceInfo.InfoType.POSY: return pos.Y;
                case JointSpaceInfo.InfoType.ANGLE: return MathHelper.ToDegrees(angle);
                case JointSpaceInfo.InfoType.SCALEX: return scale.X * UnityScaleInverse;
                case JointSpaceInfo.InfoType.SCALEY: return scale.Y * UnityScaleInverse;
                case JointSpaceInfo.InfoType.RED: return tint.X * UnityScaleInverse;
                case JointSpaceInfo.InfoType.GREEN: return tint.Y * UnityScaleInverse;
                case JointSpaceInfo.InfoType.BLUE: return tint.Z * UnityScaleInverse;
                case JointSpaceInfo.InfoType.ALPHA: return alpha * UnityScaleInverse;
                case JointSpaceInfo.InfoType.DEPTH: return depth * UnityScaleInverse;
                default: return 0;
            }
        }
        /// <summary>
        /// Raw stored value with no unit conversion, matching SetValueNoScale.
        /// </summary>
        public float GetValueNoScale(JointSpaceInfo.InfoType iType)
        {
            switch (iType)
            {
                case JointSpaceInfo.InfoType.POSX: return pos.X;
                case JointSpaceInfo.InfoType.POSY: return pos.Y;
                case JointSpaceInfo.InfoType.ANGLE: return angle;
                case JointSpaceInfo.InfoType.SCALEX: return scale.X;
                case JointSpaceInfo.InfoType.SCALEY: return scale.Y;
                case JointSpaceInfo.InfoType.RED: return tint.X;
                case JointSpaceInfo.InfoType.GREEN: return tint.Y;
                case JointSpaceInfo.InfoType.BLUE: return tint.Z;
                case JointSpaceInfo.InfoType.ALPHA: return alpha;
                case JointSpaceInfo.InfoType.DEPTH: return depth;
                default: return 0;
            }
        }

        /// <summary>
        /// Converts from external units before storing. For example, ANGLE 90 stores about 1.5708
        /// radians and ALPHA 50 stores 0.5.
        /// </summary>
        public void SetValue(JointSpaceInfo.InfoType iType, float newValue)
        {
            switch (iType)
            {
                case JointSpaceInfo.InfoType.POSX: pos.X = newValue; break;
                case JointSpaceInfo.InfoType.POSY: pos.Y = newValue; break;
                case JointSpaceInfo.InfoType.ANGLE: angle = MathHelper.ToRadians(newValue); break;
                case JointSpaceInfo.InfoType.SCALEX: scale.X = newValue * UnityScale; break;
                case JointSpaceInfo.InfoType.SCALEY: scale.Y = newValue * UnityScale; break;
                case JointSpaceInfo.InfoType.RED: tint.X = newValue * UnityScale; break;
                case JointSpaceInfo.InfoType.GREEN: tint.Y = newValue * UnityScale; break;
                case JointSpaceInfo.InfoType.BLUE: tint.Z = newValue * UnityScale; break;
                case JointSpaceInfo.InfoType.ALPHA: alpha = newValue * UnityScale; break;
                case JointSpaceInfo.InfoType.DEPTH: depth = newValue * UnityScale; break;
                default: break;
            }
        }

        public void SetValueNoScale(JointSpaceInfo.InfoType iType, float newValue)
        {
            switch (iType)
            {
                case JointSpaceInfo.InfoType.POSX: pos.X = newValue; break;
                case JointSpaceInfo.InfoType.POSY: pos.Y = newValue; break;
                case JointSpaceInfo.InfoType.ANGLE: angle = newValue; break;
                case JointSpaceInfo.InfoType.SCALEX: scale.X = newValue; break;
                case JointSpaceInfo.InfoType.SCALEY: scale.Y = newValue; break;
                case JointSpaceInfo.InfoType.RED: tint.X = newValue; break;
                case JointSpaceInfo.InfoType.GREEN: tint.Y = newValue; break;
                case JointSpaceInfo.InfoType.BLUE: tint.Z = newValue; break;
                case JointSpaceInfo.InfoType.ALPHA: alpha = newValue; break;
                case JointSpaceInfo.InfoType.DEPTH: depth = newValue; break;
                default: break;
            }
        }

        /// <summary>
        /// Resets to the identity pose used before accumulation: zero offsets, unit scale, and zero
        /// tint and alpha. Adding or multiplying by these values changes nothing. It also clears
        /// the joint link and loaded id.
        /// </summary>
        public void DefaultSet()
        {
            loadedJointId = -1;
            joint = null;
            pos = Vector2.Zero; angle = 0; scale = Vector2.One; tint = Vector3.Zero; depth = 0; alpha = 0;
        }


        /// <summary>
        /// Copies the node's values but leaves joint and loadedJointId as they were; a null node
        /// resets everything through DefaultSet.
        /// </summary>
        public void Set(AnimNode pNode)
        {
            if (pNode != null)
            {
                pos = pNode.Pos;
                angle = pNode.Angle;
                scale = pNode.Scale;
                tint = pNode.Tint;
                depth = pNode.Depth;
                alpha = pNode.Alpha;
                return;
            }
            DefaultSet();
        }
        /// <summary>
        /// Copies the joint link as well as the values, but not loadedJointId; a null source resets
        /// through DefaultSet.
        /// </summary>
        public void Set(JointSpaceInfo newInfo)
        {
            if (newInfo != null)
            {
                pos = newInfo.pos;
                angle = newInfo.angle;
                scale = newInfo.scale;
                tint = newInfo.tint;
                depth = newInfo.depth;
                alpha = newInfo.alpha;
                joint = newInfo.joint;
                return ;
            }
            DefaultSet();
        }


        /// <summary>
        /// Moves each channel toward destInfo by lerpValue: 0 keeps this value, 1 takes destInfo's,
        /// and 0.25 goes a quarter of the way. destInfo must not be null.
        /// </summary>
        public void Lerp(JointSpaceInfo destInfo, float lerpValue)
        {
            pos.X = MathHelper.Lerp(pos.X, destInfo.pos.X, lerpValue);
            pos.Y = MathHelper.Lerp(pos.Y, destInfo.pos.Y, lerpValue);
            angle = MathHelper.Lerp(angle, destInfo.angle, lerpValue);
            scale.X = MathHelper.Lerp(scale.X, destInfo.scale.X, lerpValue);
            scale.Y = MathHelper.Lerp(scale.Y, destInfo.scale.Y, lerpValue);
            tint.X = MathHelper.Lerp(tint.X, destInfo.tint.X, lerpValue);
            tint.Y = MathHelper.Lerp(tint.Y, destInfo.tint.Y, lerpValue);
            tint.Z = MathHelper.Lerp(tint.Z, destInfo.tint.Z, lerpValue);
            depth = MathHelper.Lerp(depth, destInfo.depth, lerpValue);
            alpha = MathHelper.Lerp(alpha, destInfo.alpha, lerpValue);
        }

        /// <summary>
        /// Composes in the joint's space without rotating its offset: position, angle, tint, depth
        /// and alpha are summed and scale is multiplied.
        /// </summary>
        public void AddJointNoTransform(Joint pJoint)
        {
            pos.X += pJoint.Pos.X;
            pos.Y += pJoint.Pos.Y;
            angle += pJoint.Angle;
            scale.X *= pJoint.Scale.X;
            scale.Y *= pJoint.Scale.Y;
            tint.X += pJoint.Tint.X;
            tint.Y += pJoint.Tint.Y;
            tint.Z += pJoint.Tint.Z;
            depth += pJoint.Depth;
            alpha += pJoint.Alpha;
        }

        /// <summary>
        /// Composes a child offset into this parent state. The child position is rotated by the
        /// parent angle and, unless pJoint is a start joint, scaled by the parent scale. The
        /// rotation and scale are read before this state changes. Example with angle 0 and scale
        /// (2, 0.5): a child pos of (3,4) adds (6,2), or (3,4) for a start joint.
        /// </summary>
        public void AddInfoNew(Joint pJoint, JointSpaceInfo newInfo)
        {
            Vector2 tempPos = MathHelp.RotateVector(newInfo.pos, angle);
            if (!pJoint.IsJointStart)
            {
                tempPos.X *= this.scale.X;
                tempPos.Y *= this.scale.Y;
                pos.X += tempPos.X;
                pos.Y += tempPos.Y;
            }
            else
            {
                pos.X += tempPos.X;
                pos.Y += tempPos.Y;
            }

            angle += newInfo.angle;
            scale.X *= newInfo.scale.X;
            scale.Y *= newInfo.scale.Y;
            tint.X += newInfo.tint.X;
            tint.Y += newInfo.tint.Y;
            tint.Z += newInfo.tint.Z;
            depth += newInfo.depth;
            alpha += newInfo.alpha;
        }

        /// <summary>
        /// Like AddInfoNew but reads the offset from the joint itself, and here scale is summed
        /// like tint rather than multiplied. A null joint leaves the state unchanged. The scale *
        /// tempPos product is component-wise.
        /// </summary>
        public void AddJoint(Joint pJoint)
        {
            if (pJoint != null)
            {
                Vector2 tempPos = MathHelp.RotateVector(pJoint.Pos, angle);
                if (!pJoint.IsJointStart)
                {
                    pos = scale * tempPos + pos;
                }
                else
                {
                    pos = tempPos + pos;
                }

                angle += pJoint.Angle;
                scale += pJoint.Scale;
                tint += pJoint.Tint;
                depth += pJoint.Depth;
                alpha += pJoint.Alpha;
            }
        }

        /// <summary>
        /// Subtracts every field directly, including scale, with no rotation of the position.
        /// </summary>
        public void SubInfo(JointSpaceInfo jInfo)
        {
            pos -= jInfo.pos;
            angle -= jInfo.angle;
            scale -= jInfo.scale;
            tint -= jInfo.tint;
            depth -= jInfo.depth;
            alpha -= jInfo.alpha;
        }

        /// <summary>
        /// Does nothing unless the joint has a reference pose. The main channel is sampled at
        /// frameNum into a scratch info reset to identity, so any field GetInfo leaves alone adds
        /// or multiplies as a no-op. The layered channel is then sampled at layeredFrameNum and
        /// added on top without cross-fading.
        /// </summary>
        public void AddAnimDataNoTransform(Joint pJoint, float frameNum, float layeredFrameNum, AnimBlend animBlend, int jointStaticIndex)
        {
            if (pJoint.refPoseJoint != null)
            {
                if (pJoint.ChannelList != null)
                {
                    jointStatics[jointStaticIndex].addAnimData_addInfo.DefaultSet();

                    pJoint.ChannelList.GetInfo(frameNum, ref jointStatics[jointStaticIndex].addAnimData_addInfo);

                    if (animBlend != null && !animBlend.finished)
                    {
                        if (pJoint.PrevChannelList != null)
                        {
                            jointStatics[jointStaticIndex].addAnimData_prevInfo.DefaultSet();
                            pJoint.PrevChannelList.GetInfo(animBlend.blendFrame, ref jointStatics[jointStaticIndex].addAnimData_prevInfo);

                            // Lerps toward the previous clip by 1 - BlendAmount. At a blend amount
                            // of 0.25 the scratch becomes 75% previous clip and 25% current, and
                            // at 1 it is purely the current clip.
                            jointStatics[jointStaticIndex].addAnimData_addInfo.Lerp(jointStatics[jointStaticIndex].addAnimData_prevInfo, 1 - animBlend.BlendAmount());
                        }
                    }

                    // When the joint has a Verlet chain and useAnimData is off, the sample is
                    // computed but not applied.
                    if (pJoint.VerletChain == null || pJoint.useAnimData)
                    {
                        AddInfoNoTransform(jointStatics[jointStaticIndex].addAnimData_addInfo);
                    }
                }
                if (pJoint.LayeredChannelList != null)
                {
                    jointStatics[jointStaticIndex].addAnimData_layeredAddInfo.DefaultSet();

                    pJoint.LayeredChannelList.GetInfo(layeredFrameNum, ref jointStatics[jointStaticIndex].addAnimData_layeredAddInfo);

                    if (pJoint.VerletChain == null || pJoint.useAnimData)
                    {
                        AddInfoNoTransform(jointStatics[jointStaticIndex].addAnimData_layeredAddInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Adds another info without rotation, multiplying scale, the same way the joint is
        /// composed in AddJointNoTransform.
        /// </summary>
        public void AddInfoNoTransform(JointSpaceInfo newInfo)
        {
            pos.X += newInfo.pos.X;
            pos.Y += newInfo.pos.Y;
            angle += newInfo.angle;
            scale.X *= newInfo.scale.X;
            scale.Y *= newInfo.scale.Y;
            tint.X += newInfo.tint.X;
            tint.Y += newInfo.tint.Y;
            tint.Z += newInfo.tint.Z;
            depth += newInfo.depth;
            alpha += newInfo.alpha;
        }

        /// <summary>
        /// Same as Set(JointSpaceInfo) but with no null check, so a null source throws instead of
        /// resetting.
        /// </summary>
        public void Copy(JointSpaceInfo newInfo)
        {
            pos = newInfo.pos;
            angle = newInfo.angle;
            scale = newInfo.scale;
            tint = newInfo.tint;
            depth = newInfo.depth;
            alpha = newInfo.alpha;
            joint = newInfo.joint;
        }

        /// <summary>
        /// Same per-channel linear blend as Lerp, written with the vector Lerp helpers.
        /// </summary>
        public void BlendLerp(JointSpaceInfo jInfo, float blendAmount)
        {
            pos = Vector2.Lerp(pos, jInfo.pos, blendAmount);
            angle = MathHelper.Lerp(angle, jInfo.angle, blendAmount);
            scale = Vector2.Lerp(scale, jInfo.scale, blendAmount);
            tint = Vector3.Lerp(tint, jInfo.tint, blendAmount);
            depth = MathHelper.Lerp(depth, jInfo.depth, blendAmount);
            alpha = MathHelper.Lerp(alpha, jInfo.alpha, blendAmount);
        }

        /// <summary>
        /// Treats a channel as a 2D curve of (frame, value), so each tangent has a frame part and a
        /// value part. The start point uses tanOut and the end point uses tanIn. Only the Y of the
        /// result is kept, evaluated at parameter blendAmount: 0 gives val and 1 gives nextVal.
        /// </summary>
        private void SetHermiteBlend(ref float val, float nextVal, float currFrame, float nextFrame, Vector2 tanIn, Vector2 tanOut, float blendAmount)
        {
            Vector2 ptAV = new Vector2(currFrame, val);
            Vector2 ptBV = new Vector2(nextFrame, nextVal);
            Vector2 ptResult;
            Vector2.Hermite(ref ptAV, ref tanOut, ref ptBV, ref tanIn, blendAmount, out ptResult);
            val = ptResult.Y;
        }
        /// <summary>
        /// Each tangent is split across two infos: the X infos hold the frame components and the Y
        /// infos hold the value components, channel by channel. All four tangent infos must be
        /// non-null.
        /// </summary>
        public void BlendHermite(JointSpaceInfo jInfo, float blendAmount, float currFrame, float nextFrame, JointSpaceInfo tanInX, JointSpaceInfo tanInY, JointSpaceInfo tanOutX, JointSpaceInfo tanOutY)
        {
            SetHermiteBlend(ref pos.X, jInfo.pos.X, currFrame, nextFrame, new Vector2(tanInX.pos.X, tanInY.pos.X), new Vector2(tanOutX.pos.X, tanOutY.pos.X), blendAmount);
            SetHermiteBlend(ref pos.Y, jInfo.pos.Y, currFrame, nextFrame, new Vector2(tanInX.pos.Y, tanInY.pos.Y), new Vector2(tanOutX.pos.Y, tanOutY.pos.Y), blendAmount);
            SetHermiteBlend(ref angle, jInfo.angle, currFrame, nextFrame, new Vector2(tanInX.angle, tanInY.angle), new Vector2(tanOutX.angle, tanOutY.angle), blendAmount);
            SetHermiteBlend(ref scale.X, jInfo.scale.X, currFrame, nextFrame, new Vector2(tanInX.scale.X, tanInY.scale.X), new Vector2(tanOutX.scale.X, tanOutY.scale.X), blendAmount);
            SetHermiteBlend(ref scale.Y, jInfo.scale.Y, currFrame, nextFrame, new Vector2(tanInX.scale.Y, tanInY.scale.Y), new Vector2(tanOutX.scale.Y, tanOutY.scale.Y), blendAmount);
            SetHermiteBlend(ref tint.X, jInfo.tint.X, currFrame, nextFrame, new Vector2(tanInX.tint.X, tanInY.tint.X), new Vector2(tanOutX.tint.X, tanOutY.tint.X), blendAmount);
            SetHermiteBlend(ref tint.Y, jInfo.tint.Y, currFrame, nextFrame, new Vector2(tanInX.tint.Y, tanInY.tint.Y), new Vector2(tanOutX.tint.Y, tanOutY.tint.Y), blendAmount);
            SetHermiteBlend(ref tint.Z, jInfo.tint.Z, currFrame, nextFrame, new Vector2(tanInX.tint.Z, tanInY.tint.Z), new Vector2(tanOutX.tint.Z, tanOutY.tint.Z), blendAmount);
            SetHermiteBlend(ref alpha, jInfo.alpha, currFrame, nextFrame, new Vector2(tanInX.alpha, tanInY.alpha), new Vector2(tanOutX.alpha, tanOutY.alpha), blendAmount);
            SetHermiteBlend(ref depth, jInfo.depth, currFrame, nextFrame, new Vector2(tanInX.depth, tanInY.depth), new Vector2(tanOutX.depth, tanOutY.depth), blendAmount);

        }

        /// <summary>
        /// Writes one text line per value in the order angle, pos, scale, tint, depth, alpha, then
        /// the joint id. Load depends on this exact order.
        /// </summary>
        public void Save(FileStream fs, float version)
        {
            AnimNode.AddTextLine(fs, angle.ToString());
            AnimNode.AddTextLine(fs, pos.X.ToString());
            AnimNode.AddTextLine(fs, pos.Y.ToString());
            AnimNode.AddTextLine(fs, scale.X.ToString());
            AnimNode.AddTextLine(fs, scale.Y.ToString());
            AnimNode.AddTextLine(fs, tint.X.ToString());
            AnimNode.AddTextLine(fs, tint.Y.ToString());
            AnimNode.AddTextLine(fs, tint.Z.ToString());
            AnimNode.AddTextLine(fs, depth.ToString());
            AnimNode.AddTextLine(fs, alpha.ToString());
            Joint.SaveId(fs, joint, version);
        }

        /// <summary>
        /// Reads back the Save order: angle, pos X and Y, scale X and Y, tint RGB, depth and alpha.
        /// Reordering either side shifts every later value.
        /// </summary>
        public void Load(ByteArray sr, float version, ContentManager contentMan)
        {

            angle = AnimNode.ReadFloat(sr);

            float vx, vy, vz;
            
            vx = AnimNode.ReadFloat(sr);
            vy = AnimNode.ReadFloat(sr);
            pos = new Vector2(vx, vy);

            vx = AnimNode.ReadFloat(sr);
            vy = AnimNode.ReadFloat(sr);
            scale = new Vector2(vx,vy);

            vx = AnimNode.ReadFloat(sr);
            vy = AnimNode.ReadFloat(sr);
            vz = AnimNode.ReadFloat(sr);
            tint = new Vector3(vx, vy, vz);

            depth = AnimNode.ReadFloat(sr);
            alpha = AnimNode.ReadFloat(sr);

            

            // Only the id is stored here; joint itself is not set by this method.
            loadedJointId = AnimNode.ReadInt(sr);
        }
    }
}
