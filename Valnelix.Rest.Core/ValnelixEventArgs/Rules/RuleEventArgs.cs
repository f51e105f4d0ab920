/*
 * Passes one Rule to event handlers.
 */
using System;
using Valnelix.Rest.Core.DataModel.Rules;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Rules
{
    /// <summary>
    /// Derives from plain EventArgs, so unlike the received-event arguments it carries no error,
    /// cancellation or user state. The parameterless constructor leaves Rule null.
    /// </summary>
    public class RuleEventArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// 
        /// </summary>
        public Rule Rule { get; internal set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// 
        /// </summary>
        public RuleEventArgs()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="rule">Rule</param>
        public RuleEventArgs(Rule rule)
        {
            // The setter is internal, so only this assembly can assign Rule.
            Rule = rule;
        }

        #endregion Constructors
    }
}
