/*
 * Activity data as read from the server, adding the rider's weight to the stored activity fields.
 */
namespace Sydenor.Backend.Activity
{
    public class ActivityApiData : ActivityData
    {
        public float UserWeight;
    }
}
