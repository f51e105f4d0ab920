namespace Valnelix.IO.Results
#region header regions

{
    using System;
    using Valnelix.IO.Data;
    using Valnelix.IO.Utilities;

    #region imports

    #endregion

    #endregion

    /// <summary>
    /// Base for all command results; ToString lists its public properties through reflection.
    /// </summary>
    public class PWCommandResult: PWToStringObject
    {
        public DateTime? Moment
        {
            get;
            private set;
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="PWCommandResult" /> class.
        /// </summary>
        internal PWCommandResult()
        {
            // The local time is recorded when the result is built, not when the response arrives.
            Moment = DateTime.Now;
        }


    }
}
