/*
 * Specialized wrapper around a module for a powered switch, built through the module factory. It
 * adds no members beyond its constructor, and both saving and loading module data throw
 * NotSupportedException.
 */
using System;
using Valnelix.IO.Data;
using Valnelix.IO.Results;
using Valnelix.IO.Queue;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Network
{
    public class PWPoweredSwitchInterface : PWAbstractSpecialized
    {
        //May only be called by the PWModuleInterface factory
        internal PWPoweredSwitchInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {

        }

        internal override void SaveData(PWModuleData pvModuleData)
        {
            throw new NotSupportedException();
        }

        internal override void LoadData(PWModuleData pvModuleData)
        {
            throw new NotSupportedException();
        }
    }
}
