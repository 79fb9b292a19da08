/*
 * Carries one damage event: who caused it, how much, which style, where and along which normal it
 * hit, and which collision node it hit. Setup overwrites every field at once, so one instance can
 * be reused for each hit.
 */
using Microsoft.Xna.Framework;
using EHelp;

namespace ClockClasses
{
    public class DamageInfo
    {
        public enum Style : byte
        {
            CONTACT = 0,
            BULLET = 1,
            EXPLOSION = 2,
        }

        public GameObj damager;
        public float amount;
        public Style style;
        public Vector2 hitPos;
        public Vector2 hitNormal;
        public CollNode hitColl;

        public DamageInfo()
        {

        }

        public void Setup( float newAmount, Vector2 newHitPos, Vector2 newHitNormal, CollNode newHitColl, Style newStyle, GameObj newDamager )
        {
            amount = newAmount;
            style = newStyle;
            damager = newDamager;
            hitPos = newHitPos;
            hitNormal = newHitNormal;
            hitColl = newHitColl;
        }
    }
}
