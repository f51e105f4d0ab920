using System.Threading;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;

namespace Valnelix.IO.Queue
{
    /// <summary>
    /// Request Queue version 1.0. Implements 2 seperate queues.
    /// </summary>
    internal class PWRequestQueueV1_0 : PWRequestQueue
    {
        internal PWRequestQueueV1_0(PWNetworkInterface pvNetworkInterface)
            : base(pvNetworkInterface)
        {
        }

        /// <summary>
        /// The worker keeps running while either queue holds items or a command of either kind is
        /// still in progress.
        /// </summary>
        protected override bool Condition()
        {
            return _NormalCommand != null || DefaultHasItems() || _RealTimeCommand != null || RealTimeHasItems();
        }

        /// <summary>
        /// Stops processing the queue
        /// </summary>
        public override void Stop()
        {
            base.Stop();
        }

        /// <summary>
        /// Real-time commands take precedence: a part of a normal command is processed only when no
        /// real-time command is active.
        /// </summary>
        protected override void WorkerMethod()
        {
            //Dequeue real time command if we don't have one
            if (_RealTimeCommand == null && RealTimeHasItems())
            {
                _RealTimeCommand = DequeueRealTime();
            }

            //Dequeue normal command if we don't have one
            if (_NormalCommand == null && DefaultHasItems())
            {
                _NormalCommand = DequeueNormal();
            }

            //If we have a realtime command, process it
            if (_RealTimeCommand != null && _RealTimeCommand.RequestProtocol.CommandState != PWCommandState.Init)
            {
                //Prepare next part or null if done with this one
                _RealTimeCommand =
                    _RealTimeCommand.RequestProtocol.ProcessNextPart()
                        ? _RealTimeCommand
                        : null;
            }
            else if (_NormalCommand != null && _NormalCommand.RequestProtocol.CommandState != PWCommandState.Init)
            {
                //Else if we have a normal command, process it                
                _NormalCommand =
                    _NormalCommand.RequestProtocol.ProcessNextPart()
                        ? _NormalCommand
                        : null;
            }
            else
            {
                // Sleeping here stops the worker from spinning while both current commands are
                // idle.
                Thread.Sleep(50);
            }
        }
    }
}
