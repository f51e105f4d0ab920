namespace Valnelix.Rest.Core.ValnelixEventArgs.Licenses
{
    using System;
    using DataModel.DirectObjects.Licenses;

    /// <summary>
    /// The <b>LicenseEventArgs</b>
    /// </summary>
    public class LicenseEventArgs : EventArgs
    {

        /// <summary>
        /// The license
        /// </summary>
        public License License { get; internal set; }


        /// <summary>
        /// Initializes a new instance of the LicenseEventArgs class.
        /// </summary>
        public LicenseEventArgs()
            : base()
        { }


        /// <summary>
        /// Initializes a new instance of the LicenseEventArgs class.
        /// </summary>
        public LicenseEventArgs(License license)
            : base()
        {
            // May be null; the constructor does not check its argument.
            this.License = license;
        }

    }
}
