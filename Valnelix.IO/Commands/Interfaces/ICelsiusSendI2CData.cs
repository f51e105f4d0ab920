namespace Valnelix.IO.Commands.Interfaces
{
    /// <summary>
    /// Marks the request and reply interfaces of one command, so a filter can test any of them.
    /// </summary>
    internal interface ICelsiusSendI2CData
    {
    }
}
