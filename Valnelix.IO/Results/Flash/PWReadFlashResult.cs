/*
 * Provides base result types that collect parsed flash entries. Each raw entry goes through
 * ParseAndAddData, which by default stores it as-is. Log results override that method to split and
 * parse entries before calling the protected AddEntry overload.
 */
using System.Collections.Generic;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands;

namespace Valnelix.IO.Results.Flash
{
    public abstract class PWAbstractReadFlashResult : PWCommandResult
    {
        internal abstract void ParseAndAddData(PWFlashEntry pvEntry);
    }

    public abstract class PWReadFlashResult<T> : PWAbstractReadFlashResult
        where T : PWFlashEntry
    {
        /// <summary>
        /// This returns the backing list itself, not a copy. Callers therefore see later additions
        /// and can modify it.
        /// </summary>
        public IList<T> LogData
        {
            get { return _RawData; }
        }

        protected List<T> _RawData = new List<T>();

        internal PWReadFlashResult()
        {

        }

        internal void AddEntry(T pvEntry)
        {
            _RawData.Add(pvEntry);
        }

        /// <summary>
        /// Adds several entries at once
        /// </summary>
        protected void AddEntry(T[] pvEntries)
        {
            _RawData.AddRange(pvEntries);
        }

        internal override void ParseAndAddData(PWFlashEntry pvEntry)
        {
            // An entry that is not a T becomes null through the as cast and is added as a null
            // element.
            AddEntry(pvEntry as T);
        }


    }
}
