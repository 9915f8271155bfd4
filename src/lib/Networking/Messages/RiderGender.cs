namespace MPCommon.Messages
{
    // A rider's gender in RiderInfo (as a byte; the same numbers as Sydenor.Backend.User.UserGender).
    public enum RiderGender : byte
    {
        Male = 0,
        Female = 1,
    }
}
