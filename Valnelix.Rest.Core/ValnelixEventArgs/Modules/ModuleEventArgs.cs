/*
 * Wraps one module for an event. The setter is internal, and the parameterless constructor leaves
 * Module null.
 */
using System;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Modules
{
    public class ModuleEventArgs : EventArgs
    {
        public DataModel.DirectObjects.Modules.Module Module { get; internal set; }

        public ModuleEventArgs()
            : base()
        {
            //no-op
        }

        public ModuleEventArgs(DataModel.DirectObjects.Modules.Module module)
        {
            Module = module;
        }
    }
}
