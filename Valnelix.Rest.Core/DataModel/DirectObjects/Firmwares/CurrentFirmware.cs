/*
 * Firmware subtype that adds no members and no XML attributes of its own.
 */
namespace Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares
{
    public class CurrentFirmware : Firmware
    {

    }
}
