/*
 * Action a sense boundary triggers: switch off, switch on, or disabled.
 */
namespace Valnelix.IO.DataTypes.Sense
{
    public enum PWSenseBoundaryAction : int
    {
        SwitchOff = 0,
        SwitchOn = 1,
        Disabled = 2
    }
}
