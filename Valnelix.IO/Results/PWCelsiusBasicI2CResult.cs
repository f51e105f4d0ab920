/*
 * An I2C data result that does no parsing of its own. The direct constructor passes null as the
 * first base argument.
 */
using Valnelix.IO.Network;

namespace Valnelix.IO.Results
{
	internal class PWCelsiusBasicI2CResult : PWBaseI2CDataResult
	{
		internal PWCelsiusBasicI2CResult(PWModuleInterface pvModule, byte pvMspResult, string pvI2CResponse) : base(null, pvModule, pvMspResult, pvI2CResponse)
		{ }

		internal PWCelsiusBasicI2CResult(PWCommandResultHandler pvResultHandler) : base(pvResultHandler)
		{ }

        protected override void ParseResultData()
        {}
    }
}
