/*
 * Holds no state; its only member is an empty constructor.
 */
using System.Timers;

namespace Valnelix.Util
{
	public class PWPerfCounter
	{
		public PWPerfCounter()
		{}
	}
}
