/*
 * Plain event data carrying a license collection; its setter is internal, so only this assembly
 * can replace it after construction.
 */
using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Licenses
{
    public class LicensesEventArgs : EventArgs
    {
        public LicensesEventArgs()
        {
        }

        public LicensesEventArgs(LicenseCollection licenses)
        {
            Licenses = licenses;
        }

        public LicenseCollection Licenses { get; internal set; }
    }
}
