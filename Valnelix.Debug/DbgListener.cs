using System.Collections.Generic;
using System.Diagnostics;

namespace Valnelix.Debug
{
    /// <summary>
    /// Keeps only the latest 500 trace entries. Write and WriteLine both enqueue one entry and add
    /// no newline.
    /// </summary>
    public class DbgListener : TraceListener
    {
        public override void Write(string message)
        {
            lock (Entries)
            {
                Entries.Enqueue(message);

                while (Entries.Count > _maxList)
                {
                    // keep list at a max length
                    Entries.Dequeue();
                }
            }
        }

        public override void WriteLine(string message)
        {
            lock (Entries)
            {
                Entries.Enqueue(message);

                while (Entries.Count > _maxList)
                {
                    // keep list at a max length
                    Entries.Dequeue();
                }
            }
        }

        /// <summary>
        /// Readers must lock Entries, as the writers do. The extra 10 slots cover the brief overshoot
        /// before trimming.
        /// </summary>
        public Queue<string> Entries = new Queue<string>(_maxList + 10);

        private static int _maxList = 500;
    }
}
