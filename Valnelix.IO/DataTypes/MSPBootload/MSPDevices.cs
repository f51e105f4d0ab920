/*
 * One-byte identifiers for device families, numbered consecutively from 0x00 to 0x14, with GENERIC
 * at 0x13 and G2xx3 as the last value.
 */
namespace Valnelix.IO.DataTypes.MSPBootload
{
	public enum MSPDevices : byte
	{
		F11x_1_A = 0x00,
		F11x2 = 0x01,
		F12x_A = 0x02,
		F12x2_F13x = 0x03,
		F14x_F15x = 0x04,
		F16x = 0x05,
		F161x = 0x06,
		F20xx_F21x1 = 0x07,
		F21x2_F22x2 = 0x08,
		F22x4 = 0x09,
		F23x0_F23x_F24x_F24x1 = 0x0A,
		F2410_F241x = 0x0B,
		F261x = 0x0C,
		F41x = 0x0D,
		F42x_X = 0x0E,
		F43x_80p = 0x0F,
		FG43x_F44x = 0x10,
		F43x_100p = 0x11,
		FG461x = 0x12,
		GENERIC = 0x13,
		G2xx3 = 0x14
	}
}
