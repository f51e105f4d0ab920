/*
 * Selects whether a sense boundary applies to humidity or to temperature.
 */
namespace Valnelix.IO.DataTypes.Sense
{
    public enum PWSenseBoundaryType : int
    {
        HumidityBoundary = 0,
        TemperatureBoundary = 1
    }
}
