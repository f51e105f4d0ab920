/*
 * Event data carrying one string that only this assembly can replace.
 */
using System;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Strings
{
	public class StringEventArgs : EventArgs
	{
		public string String { get; internal set; }

		public StringEventArgs()
		{
		}

		public StringEventArgs(string str)
		{
			String = str;
		}
	}
}
