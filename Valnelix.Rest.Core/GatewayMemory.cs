/*
 * Holds five memory counters reported for a gateway and prints them on one line.
 */
namespace Valnelix.Rest.Core
{
    public class GatewayMemory
    {
        #region Public Properties

        /// <summary>
        /// 
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int Used { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int Free { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int Shared { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int Buffers { get; set; }

        #endregion Public Properties

        /// <summary>
        /// The counters are independent setters, so nothing keeps Used and Free summing to Total.
        /// ToString prints whatever was assigned, for example "Total: 10, Used: 4, Free: 6, Shared:
        /// 0, Buffers: 1".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Total: {0}, Used: {1}, Free: {2}, Shared: {3}, Buffers: {4}", Total, Used, Free, Shared, Buffers);
        }
    }
}
