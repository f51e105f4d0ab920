/*
 * Queues a read-flash request for one log block of a module and returns the command's handle. The
 * block number becomes an address inside the given flash window, checked against that window. The
 * command is then built through the command factory, given tag, handler and priority,
 * parameterised and enqueued on the module's network interface. The short overload supplies a
 * fixed window.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Communication;
using Valnelix.IO.Commands;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Results.Flash
{
    internal static class PWReadLogdataImplementation
    {
        internal static ulong SendReadDefaultLogRequest(Object tag,
                            PWCommandResultHandler resultHandler,
                            PWRequestPriority priority,
                            UInt16 blockNumber,
                            PWModuleInterface module, Type resultType, ushort partCount, uint minFlashConstraint, uint maxFlashConstraint)
        {

            module.NetworkInterface.ThrowCommandCheck(true, false);

            // Each block spans 8 address units: with the default window, block 3 starts at 278528
            // + 24 = 278552. The first test catches a sum that wrapped past uint.MaxValue.
            uint blockStartPosition = minFlashConstraint + (uint)(blockNumber * 8);
            if (blockStartPosition < minFlashConstraint || blockStartPosition > maxFlashConstraint)
            {
                // The highest allowed block is (max - min) / 8. For the default window that is
                // 192504 / 8 = 24063, whose start 471032 equals the maximum and is accepted.
                module.NetworkInterface.LogMessage("The blocknumbermust be between 0 and " + ((maxFlashConstraint - minFlashConstraint) / 8),
                    PWMessageType.IOException);
                throw new ArgumentOutOfRangeException("The blocknumbermust be between 0 and " + ((maxFlashConstraint - minFlashConstraint) / 8));
            }

            ISendableCommand cmd = PWCommandFactory.Instance.CreateSendableCommand<IReadFlashRequest>(module);
            cmd.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);

            // Start address, a fixed count of 1 and the result type.
            cmd.SetExtraParameters(blockStartPosition, 1, resultType);

            cmd.RequestProtocol.Enqueue(module.NetworkInterface);

            return cmd.CommandHandle;
        }

        internal static ulong SendReadDefaultLogRequest(Object tag,
                            PWCommandResultHandler resultHandler,
                            PWRequestPriority priority,
                            UInt16 blockNumber,
                            PWModuleInterface module, Type resultType)
        {
            return PWReadLogdataImplementation.SendReadDefaultLogRequest(tag, resultHandler, priority, blockNumber, module, resultType, 1, 278528u, 471032u);
        }
    }
}
