/*
 * Lists the states of the battery management link, valued in declaration order, with Connected
 * sharing Idle's value so the two compare equal.
 */
namespace _LORLALORCore.Model
{
    public enum BatteryManagementState
    {
        Idle,
        Running,
        StopRunning,
        ReadingSettings,
        ReadingSetting,
        ReadingTime,
        ReadCommand,
        WriteCommand,
        Calibration,
        ReadSettings,
        WriteSettings,
        ReadData,
        NotDiscovered,
        // The link with nothing running.
        Connected = Idle
    }
}
