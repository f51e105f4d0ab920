namespace Valnelix.ExternalDevices
{
    /// <summary>
    /// Common parameters that are required by all external communications methods/protocols (e.g. serial, tcp, etc)
    /// </summary>
    public class DeviceSettings
    {
        public DeviceSettings()
        {
        }
    }
}
