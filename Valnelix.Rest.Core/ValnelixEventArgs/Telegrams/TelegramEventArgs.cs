/*
 * Event data for a single telegram; the parameterless constructor leaves it null, and outside code
 * can only read it.
 */
namespace Valnelix.Rest.Core.ValnelixEventArgs.Telegrams
{
    using System;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Telegrams;

    public class TelegramEventArgs : EventArgs
    {
        public Telegram Telegram { get; internal set; }

        public TelegramEventArgs() { }

        public TelegramEventArgs(Telegram telegram)
        {
            Telegram = telegram;
        }
    }
}
