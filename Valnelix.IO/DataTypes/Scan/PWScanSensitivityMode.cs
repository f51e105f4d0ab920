/*
 * Sensitivity levels; the Old_ values run from 0 to 2, while the others use 255, 30 and 20.
 */
namespace Valnelix.IO.DataTypes.Scan
{
    public enum PWScanSensitivityMode : int
    {
        Old_Off = 0,
        Old_Medium = 1,
        Old_High = 2,
        Off = 255,
        Medium = 30,
        High = 20
    }

    
}
