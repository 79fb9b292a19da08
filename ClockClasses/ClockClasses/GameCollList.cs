/*
 * An intrusive doubly linked list of collision nodes, where each GameCollNode carries its own prev
 * and next links and the GameObj it belongs to. AddNode appends at the tail, and RemoveNode
 * unlinks a node from the head, tail or middle while keeping nodeCount in step. Because the links
 * live on the node, a node can sit in only one list at a time.
 */
using System;

namespace ClockClasses
{
    public class GameCollList
    {
        private static string assertTailNullStr = "Tail not null in GameCollList.AddNode.";
        private static string assertNodeCountStr = "NodeCount < 0 in GameCollList.RemoveNode.";
        private static string assertHeadStr = "Head null in GameCollList.RemoveNode.";
        private static string assertTailStr = "Tail null in GameCollList.RemoveNode.";

        public GameCollNode head;
        public GameCollNode tail;
        public int nodeCount;


        public GameCollList()
        {
            this.head = null;
            this.tail = null;
            this.nodeCount = 0;
        }

        /// <summary>
        /// An empty list must also have a null tail, which the assert checks; the new node becomes
        /// both head and tail.
        /// </summary>
        public void AddNode( GameCollNode newNode )
        {
            if ( head == null )
            {
                newNode.gameObj.ASSERT( tail == null, assertTailNullStr );

                head = newNode;
                tail = newNode;

                newNode.prev = null;
                newNode.next = null;
            }
            else
            {
                newNode.prev = tail;

                tail.next = newNode;

                tail = newNode;
            }

            ++nodeCount;
        }

        public void RemoveNode( GameCollNode node )
        {
            // The asserts report through the node's GameObj, so node.gameObj must be set.
            node.gameObj.ASSERT( nodeCount > 0, assertNodeCountStr );
            node.gameObj.ASSERT( head != null, assertHeadStr );
            node.gameObj.ASSERT( tail != null, assertTailStr );

            // Removing the only node sets both head and tail to null, because head.next is null.
            if ( node == head )
            {
                if ( tail == head )
                {
                    tail = head.next;
                }

                head = head.next;

                if ( head != null )
                {
                    head.prev = null;
                }
            }
            else if ( node == tail )
            {
                tail = tail.prev;

                if ( tail != null )
                {
                    tail.next = null;
                }
            }
            else if ( node.prev != null && node.next != null )
            {
                node.prev.next = node.next;
                node.next.prev = node.prev;
            }

            // The removed node's links are cleared so it can be added again.
            node.next = null;
            node.prev = null;

            --nodeCount;
        }

    }

    public class GameCollNode
    {
        public GameCollNode prev;     // To Help With Deletion When Needed
        public GameCollNode next;

        public GameObj gameObj;      // So Each Node Knows Which Game Object Its Associated With

        public GameCollNode( GameObj newObj )
        {
            this.prev = null;
            this.next = null;
            this.gameObj = newObj;
        }
    }
}
