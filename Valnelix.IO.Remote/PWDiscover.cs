/*
 * Declares an empty class with only a parameterless constructor.
 */
using System.Net.Sockets;

namespace Valnelix.IO.Remote
{
	public class PWDiscover
	{
		public PWDiscover()
		{
		}
	}
}
