using Valnelix.IO.Commands;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.V20;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Network
{
    public class PWStickInterface : PWAbstractHandlesApplicationMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PWStickInterface"/> class.
        /// </summary>
        /// <param name="pvModule">The module.</param>
        internal PWStickInterface(PWModuleInterface pvModule)
            : base(pvModule)
        {

        }

        /// <summary>
        /// Saves the specific data for this module in a ModuleData object
        /// </summary>
        /// <param name="pvModuleData">The module data</param>
        internal override void SaveData(PWModuleData pvModuleData)
        {
        }

        /// <summary>
        /// Loads the data from a ModuleData object
        /// </summary>
        /// <param name="pvModuleData">The module data</param>
        internal override void LoadData(PWModuleData pvModuleData)
        {
        }

        /// <summary>
        /// Overridden only to pass the event on; subclasses can hook in here before or after
        /// subscribers run.
        /// </summary>
        protected override void OnNotifyRoutedApplicationMessage(PWRoutedApplicationMessageEventArgs e)
        {
            base.OnNotifyRoutedApplicationMessage(e);
        }

        internal override void RaiseNotifyRoutedCommand(PWRoutedCommandEventArgs e)
        {

            // Only command 0x0135 is handled; every other routed command is dropped silently.
            switch (e.Result.RequestCommandId)
            {
                case 0x0135: // Received Application Message (from end modules!)
                    {
                        PWRoutedApplicationMessageEventArgs newEvent;
                        // Subscribers are notified only when both the result and the source have
                        // the expected types.
                        if (e.Result as PWRoutedApplicationMessageResult != null && e.Source as PWAbstractHandlesApplicationMessage != null)
                        {
                            newEvent = new PWRoutedApplicationMessageEventArgs(e.Source as PWAbstractHandlesApplicationMessage, e.Result as PWRoutedApplicationMessageResult);
                            this.OnNotifyRoutedApplicationMessage(newEvent);
                        }

                        // Casts without a null check, so a 0x0135 result of another type throws
                        // here even though notification was skipped.
                        if ((e.Result as PWRoutedApplicationMessageResult).IsBroadcast == false)
                        {
                            // Non-broadcast messages are answered; broadcasts get no reply, so the
                            // network is not flooded with answers.
                            this.SendRoutedCommandReply(e.Result as PWRoutedApplicationMessageResult);
                        }
                        break;
                    }
                default:
                    break;
            }
        }


    }

}
