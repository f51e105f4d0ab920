/*
 * Holds items in insertion order in a linked list, with an optional size limit and an optional MAC
 * filter. Peek, Dequeue and HasItems all go through GetFirst, which walks from the head and
 * returns the first node that DoSkipByMac does not skip. Skipped items therefore stay queued in
 * place while later ones are served. DoSkipByMac asks the SkipMacOnDequeue delegate about the
 * sender MAC of sendable commands, and items of other types are never skipped. GetItemByHandler
 * and Size take the lock; the other members do not.
 */
using System;
using System.Collections.Generic;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Queue
{
    internal class PWGenericQueue<T> where T:IPWQueueable
    {
        private LinkedList<T> queue;
        protected object locker = new object();
        private int _maxSize;

        /// <summary>
        /// Tests for an item that would be served, not for any item: when every queued command is
        /// skipped, HasItems is false while Size is above zero.
        /// </summary>
        public bool HasItems
        {
            get
            {
                return GetFirst() != null;
            }
        }

        public PWGenericQueue(int pvMaxSize)
        {
            _maxSize = pvMaxSize;
            queue = new LinkedList<T>();
        }

        public void Clear()
        {
            queue.Clear();
        }

        public SkipMacOnDequeueTestDelegate SkipMacOnDequeue
        {
            private get;
            set;
        }

        public bool Contains(T obj)
        {
            return queue.Contains(obj);
        }

        public T Dequeue()
        {
            LinkedListNode<T> first = GetFirst();

            if (first != null)
            {
                queue.Remove(first);
                return first.Value;
            }
            else
            {
                // Returns default(T) both when the queue is empty and when every item is skipped,
                // so the result alone cannot tell these cases apart.
                return default(T);
            }
        }

        public virtual bool Enqueue(T obj)
        {
            // A limit of 0 means unbounded; otherwise an item is refused once Count reaches the
            // limit. For example, with a limit of 3 the fourth Enqueue returns false.
            if (_maxSize == 0 || queue.Count < _maxSize)
            {
                queue.AddLast(obj);
                return true;
            }
            return false;
        }

        private LinkedListNode<T> GetFirst()
        {
            LinkedListNode<T> nextItem;
            for (nextItem = queue.First; nextItem != null; nextItem = nextItem.Next)
            {
                if (!DoSkipByMac(nextItem))
                    break;
            }
            return nextItem;
        }

        private bool DoSkipByMac(LinkedListNode<T> pvNode)
        {
            // With no delegate set nothing is skipped, and the queue serves items in plain
            // insertion order.
            if (SkipMacOnDequeue == null) return false;
            if (pvNode != null)
            {
                if ((object)pvNode.Value != null)
                {
                    // we can't use a generic cast to an ISendableCommand :( can be ISendableCommand or IResponseProtocol (which can be sended)
                    object objectToTest = (object)pvNode.Value;
                    if (objectToTest is ISendableCommand)
                    {
                        // A command without a RequestProtocol or Sender is tested with MAC 0
                        // instead of failing.
                        ulong testMacId = ((ISendableCommand)objectToTest).RequestProtocol == null ? 0 :
                            ((ISendableCommand)objectToTest).RequestProtocol.Sender == null ? 0 :
                            ((ISendableCommand)objectToTest).RequestProtocol.Sender.MacId;
                        if (SkipMacOnDequeue(testMacId))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public T Peek()
        {
            LinkedListNode<T> first = GetFirst();
            if (first != null)
            {
                return first.Value;
            }
            else
            {
                return default(T);
            }
        }

        public T GetItemByHandler(UInt64 Handler)
        {
            lock (locker)
            {
                foreach (T queueCommand in queue)
                {
                    if (queueCommand.GetHandle() == Handler)
                    {
                        return queueCommand;
                    }
                }
                return default(T);
            }
        }

        public int Size()
        {
            int retSize = 0;
            lock (locker)
            {
                retSize = queue.Count;
            }
            return retSize;
        }

        // removes the first Item
        public T RemoveItemByHandler(ulong pvHandler)
        {
            // Removes only the first item whose handle matches and returns it; the loop ends right
            // after the removal. Without a match it returns default(T).
            foreach (T queueCommand in queue)
            {
                if (queueCommand.GetHandle() == pvHandler)
                {
                    queue.Remove(queueCommand);
                    return queueCommand;
                }
            }
            return default(T);
        }
    }
}
