/*
 * Declares delegate types for device event handlers; the text-logged and raw-logged handlers take
 * the same ExternalDeviceDataLoggedEventArgs type and differ only by name.
 */
namespace Valnelix.ExternalDevices
{
    using System;
    using Valnelix.Utils;
    
    public delegate void ExternalDeviceTextDataLoggedEventHandler(Object sender, ExternalDeviceDataLoggedEventArgs  e);
    public delegate void ExternalDeviceRawDataLoggedEventHandler(Object sender, ExternalDeviceDataLoggedEventArgs e);
    public delegate void ExternalDeviceResponseParsedEventHandler(Object sender, ExternalDeviceResponseParsedEventArgs e);
}
