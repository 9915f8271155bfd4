/*
 * Names rider attributes shown in the UI and the kinds of device sources.
 */
namespace Sydenor.UI.Device
{
    public enum UiSydenorAttribute
    {
        None,
        HeartRate,
        Cadence,
        /// <summary>
        /// The explicit 3 matches the implicit count, since None, HeartRate and Cadence are 0, 1
        /// and 2; Power follows as 4.
        /// </summary>
        Speed = 3,
        Power,

        // Special
        PowerZone = 2000,
        HeartRateZone,
        Ftp,
        WKG
    }

    public enum DeviceSourceType
    {
        Power,
        Speed,
        HeartRate,
        Cadence,
        Controllable,
        Trainerroad
    }
}
