/*
 * Exposes one flag that reports whether network setup has completed.
 */
namespace Sydenor.Backend.Network
{
    public interface INetworkProvider
    {
        bool IsInitializationCompleted { get; }
    }
}
