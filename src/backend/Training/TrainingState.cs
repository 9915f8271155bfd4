/*
 * Lists the training states from prepared through running and paused to finished.
 */
namespace Sydenor.Backend.Training
{
    public enum TrainingState
    {
        Prepared,
        Running,
        Paused,
        Finished
    }
}
