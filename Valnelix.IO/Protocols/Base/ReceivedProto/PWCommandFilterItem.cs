/*
 * Pairs a reply type with a typed callback, so received commands can be matched by type and
 * delivered without a cast at the call site.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Protocols.Base.ReceivedProto
{
    class PWCommandFilterItem<T> : IPWCommandFilterItem where T : IReceivableCommand
    {
        #region Nested type: DelReceivedCommand

        public delegate void DelReceivedCommand(T pvReply);

        #endregion

        #region IPWCommandFilterItem

        public Type GetFilterType()
        {
            return typeof (T);
        }

        public void CallDelegate(IReceivableCommand pvReceived)
        {
            // Objects not of type T, including null, are ignored without calling the delegate.
            if (pvReceived is T)
                _delegate((T) pvReceived);
        }

        #endregion

        private readonly DelReceivedCommand _delegate;

        public PWCommandFilterItem(DelReceivedCommand pvDelegate)
        {
            _delegate = pvDelegate;
        }
    }
}
