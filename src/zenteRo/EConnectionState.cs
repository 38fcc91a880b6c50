/*
 * Enums for a device's connection kind and a connection's power state.
 */
namespace _zenteRo
{
	public enum DeviceSource
	{
		Ftdi,
		Bluetooth
	}

	public enum EConnectionState
	{
		Unsupported,
		PoweredOn,
		/// <summary>
		/// DeviceConnection's constructor starts each connection in this state.
		/// </summary>
		PoweredOff
	}
}
