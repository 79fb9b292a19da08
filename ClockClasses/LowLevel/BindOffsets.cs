using Microsoft.Xna.Framework;

namespace LowLevel
{
    public class BindOffsets
    {
        /// <summary>
        /// These are offsets from the bound joint, not world values.
        /// </summary>
        public Vector2 pos; // Used for knowing offset in IK.
        public float angle;
        public Vector2 scale;
        public float depth;

        public Vector3 tint;
        public float alpha;
    }
}
