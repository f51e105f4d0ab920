/*
 * Exception for script errors: constructors given a script add it once to a static list, so each
 * failing script is recorded, without duplicates, across all throws.
 */
using System;
using System.Collections.Generic;
using Valnelix.Net.PTE.Parser;


namespace Valnelix.Net.PTE
{
	public class PteException : Exception
	{
		/// <summary>
		/// Static, so shared by every instance; nothing here removes entries.
		/// </summary>
		public static List<PteScript> TraceBack=new List<PteScript>(0);

		public PteException(PteScript prog, string err) : base(err)
		{
			if (!TraceBack.Contains(prog))
			{
				TraceBack.Add(prog);
			}
		}

		/// <summary>
		/// The message is the script's string form, a CRLF, then err formatted with list.
		/// </summary>
		public PteException(PteScript prog, string err, params object[] list) : base(prog + "\r\n" + string.Format(err, list))
		{
			if (!TraceBack.Contains(prog))
			{
				TraceBack.Add(prog);
			}
		}


		public PteException(string err) : base(err)
		{
		}

		public PteException(string err, params object[] list) : base(string.Format(err, list))
		{
		}
	}
}
