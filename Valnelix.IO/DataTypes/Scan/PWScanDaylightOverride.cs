/*
 * Two-state daylight override setting stored as an int: Off is 0 and On is 1.
 */
namespace Valnelix.IO.DataTypes.Scan
{
    public enum PWScanDaylightOverride : int
    {
        Off = 0,
        On = 1
    }
}
