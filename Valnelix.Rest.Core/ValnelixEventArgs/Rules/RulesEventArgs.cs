/*
 * Event data carrying a rule collection that only this assembly can replace after construction.
 */
using System;
using Valnelix.Rest.Core.DataModel.Rules;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Rules
{
	public class RulesEventArgs : EventArgs
	{
		public RuleCollection Rules { get; internal set; }

		public RulesEventArgs()
		{
		}

		public RulesEventArgs(RuleCollection rules)
		{
			Rules = rules;
		}
	}
}
