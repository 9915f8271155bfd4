namespace MPCommon
{
    // Where a Client's connection to the race server stands (Client.StateChanged).
    public enum ClientState
    {
        NotConnected,
        Connecting,
        Connected,
        ServerRefusedOldClient,
        ServerRefusedRiderAlreadyConnected,
        DisconnectedByClient,
        DisconnectedByNetwork,
    }
}
