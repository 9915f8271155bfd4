namespace MPCommon.Messages
{
    // What a rider is doing, sent with its runtime data (RiderRuntimeData, as a byte).
    public enum RiderStatus : byte
    {
        Prepared = 0,
        Running = 1,
        Paused = 2,
        Finished = 3,
        Disconnected = 4,
    }
}
