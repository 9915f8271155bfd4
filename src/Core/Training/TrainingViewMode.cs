/*
 * Lists the three views a training screen can show: map, video or statistics.
 */
namespace Sydenor.UI.Training
{
    public enum TrainingViewMode
    {
        Map,
        Video,
        Statistics
    }
}
