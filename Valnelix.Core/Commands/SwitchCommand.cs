/*
 * Builds a high-priority relay-setting request for one module that carries the wanted on/off
 * state.
 */
using System;
using Valnelix.IO.DataTypes;
using Valnelix.IO;
using Valnelix.Dal;
using Valnelix.Settings;

namespace Valnelix.Core.Commands
{
	class SwitchCommand : ApiCommand
	{
		internal bool SwitchOn;
		internal bool PostPowerQuery;
		/// <summary>
		/// Switch Module
		/// </summary>
		internal SwitchCommand(PWModule mod, bool switchon)
			: base(APICOMMAND.SET_RELAY, mod)
		{
			SwitchOn = switchon;
			PostPowerQuery = false;
			Priority = PWRequestPriority.High;
			// The display name is set here only when module or error tracing is on; otherwise it
			// is left untouched.
			if ((PWSettings.TraceModules) || (PWSettings.TraceErrors))
			{
				// Module.Appliance.Name is read only when ApplianceId is positive.
				if (mod.ApplianceId > 0)
				{
					Name = String.Format("Switch {0} '[{1}] {2}'", switchon?"On":"Off", Module.Name, Module.Appliance.Name);
				}
				else
				{
					Name = String.Format("Switch {0} '[{1}]'", switchon ? "On" : "Off", Module.Name);
				}
			}	
		}
	}
}
