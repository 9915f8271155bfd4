/*
 * Exposes a single distance reading as a float.
 */
namespace PeldaRia.Video
{
    public interface IDistanceSource
    {
        float Distance { get; }
    }
}
