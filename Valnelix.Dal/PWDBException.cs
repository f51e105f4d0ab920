/*
 * Subclasses PWException, forwarding a message and an optional causing exception to its base.
 */
using System;
using Valnelix.Util;

namespace Valnelix.Dal {
    public class PWDBException : PWException {
        public PWDBException(string message) : base(message) {

        }

        /// <summary>
        /// Passes e to the base constructor as the underlying cause.
        /// </summary>
        public PWDBException(string message, Exception e) : base(message, e) {

        }
    }
}
