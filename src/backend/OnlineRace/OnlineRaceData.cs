/*
 * Gives the lifecycle states of an online race and of a rider in it, with Unknown as value 0 in
 * both.
 */
namespace Sydenor.Backend.OnlineRace
{
    public enum OnlineRaceStatus
    {
        Unknown,
        Planned,
        Entering,
        Running,
        Finished
    }

    public enum OnlineRaceRiderStatus
    {
        Unknown,
        Registered,
        Waiting,
        Running,
        Finished,
        Dnf,
        Dns
    }
}
