namespace MPCommon.Messages
{
    // What a room of the race server is for (RoomId, as a short): riders on the same route, or an online race.
    public enum RideKind : short
    {
        Route = 1,
        OnlineRace = 2,
    }
}
