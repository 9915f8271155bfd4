namespace PeldaRia.Trajectories
{
    /// <summary>Gives the elevation (m) of a place on the earth.</summary>
    public interface IElevationProvider
    {
        double GetElevation(double latitude, double longitude);
    }
}
