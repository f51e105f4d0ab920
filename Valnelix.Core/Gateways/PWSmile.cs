/*
 * Declares an empty class with only a parameterless constructor.
 */
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Util;

namespace Valnelix.Core.Gateways
{
	public class PWSmile
	{
		public PWSmile()
		{
		}
	}
}
