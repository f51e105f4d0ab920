/*
 * Filter entry that reports the command Type it matches and passes a received command to its
 * delegate.
 */
using System;

namespace Valnelix.IO.Protocols.Interfaces
{
    interface IPWCommandFilterItem
    {
        void CallDelegate(IReceivableCommand pvReceived);
        Type GetFilterType();
    }
}
