/*
 * A result that carries a module's factory and user overload thresholds, each as a notice value
 * and a fire value. Notice values are 16-bit and fire values are 32-bit.
 */
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Results
{
	public class PWCircleGetSetUserOverloadProtectionResult : PWCommandResult
	{
		public PWModuleInterface Module { get; private set; }

		public ushort FactoryNoticeThreshold { get; private set; }
		public uint FactoryFireThreshold { get; private set; }
		public ushort UserNoticeThreshold { get; private set; }
		public uint UserFireThreshold { get; private set; }


		/// <summary>
		/// Only this assembly can create it, and the values are stored as given with no range
		/// checks.
		/// </summary>
		internal PWCircleGetSetUserOverloadProtectionResult(PWModuleInterface pvModule, ushort pvFactoryNoticeThreshold, uint pvFactoryFireThreshold, ushort pvUserNoticeThreshold, uint pvUserFireThreshold)
		{
			Module = pvModule;
			FactoryNoticeThreshold = pvFactoryNoticeThreshold;
			FactoryFireThreshold = pvFactoryFireThreshold;
			UserNoticeThreshold = pvUserNoticeThreshold;
			UserFireThreshold = pvUserFireThreshold;
		}
	}
}
