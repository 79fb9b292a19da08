/*
 * A list node that links a GameObj to its neighbours through prev and next, with num as spare
 * per-node data; the constructor leaves it unlinked with num at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EHelp;

namespace ClockClasses
{
    public class GameObjLinkNode
    {
        public GameObj obj;
        public GameObjLinkNode prev;
        public GameObjLinkNode next;
        public int num;     //     A general purpose int for any purpose needed

        public GameObjLinkNode( GameObj newObj )
        {
            obj = newObj;
            num = 0;
            prev = null;
            next = null;
        }
    }
}
