/*
 * Lists two ways a map can be shown: as a line or as a bounding box.
 */
namespace PeldaRia.Map
{
    public enum MapMode
    {
        Line,
        BoundingBox
    }
}
