namespace Valnelix.ExternalDevices
{
	/// <summary>
	/// Base class for meter settings
	/// </summary>
	public class MeterSettings
	{
	}
}
