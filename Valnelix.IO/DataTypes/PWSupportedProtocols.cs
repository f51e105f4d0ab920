/*
 * A list of supported protocol versions with a default that must already be one of its members.
 */
using System.Collections.Generic;

namespace Valnelix.IO.DataTypes
{
    public class PWSupportedProtocols : List<PWComplexVersion>
    {
        private PWComplexVersion _defaultVersion;

        public PWComplexVersion DefaultVersion
        {
            get { return this._defaultVersion; }
            set
            {
                // Setting a default not yet in the list throws, but removing that version from the
                // list later does not clear DefaultVersion.
                if (!Contains(value)) throw new System.ArgumentException("The given PWVersion is not yet member of the current list");
                this._defaultVersion = value;
            }
        }
    }
}
