using System;
using System.Reflection;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Helper class to get current Valnelix.IO API version number.
    /// </summary>
    public static class APIVersion
    {
        /// <summary>
        /// Gets the current Valnelix.IO API version number.
        /// </summary>
        public static Version CurrentVersion
        {
            get
            {
                // This is the version of the assembly containing this class, not of the calling
                // application.
                var assemblyName = Assembly.GetExecutingAssembly().GetName();
                return assemblyName.Version;
            }
        }
    }
}
