namespace MPCommon.Messages
{
    // Why the race server refused a connection (ConnectRefusedMessage, as a ushort).
    public enum ConnectRefusedReason : ushort
    {
        OldClient = 1,              // the client's protocol version is no longer served
        RiderAlreadyConnected = 2,  // the rider is already connected from another client
        Redirect = 3,               // the room is served at another end point (the message's data)
    }
}
