/*
 * Collects public network info entries for one command result.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valnelix.IO.Results {
    public class PWPublicNetworkInfoResult : PWCommandResult {

        public IList<PWPublicNetworkInfo> NetworkInfo {
            // Returns a new array each time, so callers can't change the internal list; adding
            // through the returned IList throws NotSupportedException.
            get { return _Result.ToArray(); }
        }

        internal void AddInfo(PWPublicNetworkInfo pvNfo) {
            // Null entries are skipped without error.
            if (pvNfo == null)
                return;
            _Result.Add(pvNfo);
        }

        private List<PWPublicNetworkInfo> _Result = new List<PWPublicNetworkInfo>();

        internal PWPublicNetworkInfoResult() { }

    }
}
