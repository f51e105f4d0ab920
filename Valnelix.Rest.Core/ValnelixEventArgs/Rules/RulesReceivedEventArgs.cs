/*
 * Completion data for an asynchronous operation that yields a RuleCollection, added to the error,
 * cancelled flag and user state of AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using Valnelix.Rest.Core.DataModel.Rules;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Rules
{
	public class RulesReceivedEventArgs : AsyncCompletedEventArgs
	{
		public RuleCollection Rules { get; internal set; }

		public RulesReceivedEventArgs() : base(null, false, null)
		{
		}

		public RulesReceivedEventArgs(RuleCollection rules, Exception error = null, bool cancelled = false, object userState = null) : base(error, cancelled, userState)
		{
			Rules = rules;
		}
	}
}
