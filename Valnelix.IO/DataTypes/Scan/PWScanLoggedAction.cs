/*
 * Action a scan has logged; NotSet, at -1, means no action is recorded.
 */
namespace Valnelix.IO.DataTypes.Scan
{
    public enum PWScanLoggedAction : int
    {
        NotSet = -1,
        SwitchedOff = 0,
        SwitchedOn = 1,
        LightCalibration = 2
    }

    
}
