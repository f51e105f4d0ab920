using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Rules;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Rules
{
    /// <summary>
    /// Base eventarguments for asynchronous requests for a rule
    /// </summary>
    public class RuleReceivedEventArgs : AsyncCompletedEventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the rule
        /// </summary>
        public Rule Rule { get; internal set; }
        #endregion
        #region Constructor(s)
        /// <summary>
        /// IncompleteConstructor
        /// </summary>
        public RuleReceivedEventArgs()
            : base(null, false, null)
        {
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="rule">The rule</param>
        /// <param name="error"></param>
        /// <param name="cancelled"></param>
        /// <param name="userState"></param>
        public RuleReceivedEventArgs(Rule rule, Exception error = null, bool cancelled = false, object userState = null)
            : base(error, cancelled, userState)
        {
            // Rule may be null when error or cancelled is set. Check the completion state from the
            // base class before using it.
            Rule = rule;
        }
        #endregion
    }
}
