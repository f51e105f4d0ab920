/*
 * Describes a request to switch relay broadcast on or off for a module at a given MAC and port.
 * Find looks for a pending command with the same module, MAC and port in a shared command list.
 * The constructor stores an uppercase MAC, always gives the command immediate priority, and builds
 * a readable name only when tracing is enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Valnelix.IO;
using Valnelix.IO.Network;
using Valnelix.IO.Remote;
using Valnelix.IO.DataTypes;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Core.Commands
{
    internal class SwitchBroadcastCommand : ApiCommand
    {
        internal bool SwitchOn;
        internal string BroadcastMac;
        internal uint BroadcastPort;
        /// <summary>
        /// Holds the lock on the list during the scan so other threads locking it cannot add or
        /// remove commands mid-loop. The MAC is compared exactly, and the constructor stores it
        /// uppercased, so a lowercase mac argument never matches. Returns null when nothing
        /// matches.
        /// </summary>
        internal static SwitchBroadcastCommand Find( List<ApiCommand> list, PWModule mod, string mac, uint port )
        {
            lock( list )
            {
                foreach( ApiCommand apic in list )
                    if( (apic is SwitchBroadcastCommand) && (apic.Module == mod) &&
                        (((SwitchBroadcastCommand)apic).BroadcastMac == mac) && ((SwitchBroadcastCommand)apic).BroadcastPort == port )
                        return ((SwitchBroadcastCommand)apic);
            }

            return null;
        }

        internal SwitchBroadcastCommand( PWModule mod, string grpmac, uint port, bool switchon)
            : base(APICOMMAND.SET_RELAY_BROADCAST, mod )
        {
            SwitchOn = switchon;
            BroadcastMac = grpmac.ToUpper();
            BroadcastPort = port;

            // highest priority
            this.Priority = PWRequestPriority.Immediately;

            // The name is built only for tracing. Example for a module with an appliance,
            // switching on, with MAC AABB and port 2: "SwitchBroadcast On:AABB:2 '[module]
            // appliance'".
            if (PWSettings.TraceModules || PWSettings.TraceErrors)
            {
                if( mod.ApplianceId > 0 )
                    Name = string.Format("SwitchBroadcast {0}:{3}:{4} '[{1}] {2}'",
                        (switchon ? "On" : "Off"), Module.Name, Module.Appliance.Name,BroadcastMac,port);
                else
                    Name = string.Format("Switch {0}:{2}:{3} '[{1}]'",
                        (switchon ? "On" : "Off"), Module.Name,BroadcastMac,port);
            }
        }
    }
}
