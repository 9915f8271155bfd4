/*
 * Describes a rider in training, with identity, looks, physical data and current attribute values
 * updated from training time; IRouteRider adds position on a route, jersey id, finish state and
 * reset to start.
 */
using Sydenor.Backend.User;
using PeldaRia.Trajectories;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public interface IRider
    {
        int Id { get; }
        string Name { get; }
        UserGender Gender { get; }
        double Speed { get; }
        double TrainingTime { get; }
        Color SkinColor { get; }
        Color UserColor { get; }
        double Ftp { get; }
        double Weight { get; }
        string AvatarUrl { get; }
        /// <summary>
        /// Takes the attribute whose current value is needed and returns it as a double.
        /// </summary>
        double GetCurrentValue(SydenorAttribute attribute);

        /// <summary>
        /// Gets the current training time, the same value that the TrainingTime property exposes.
        /// </summary>
        void Update(double trainingTime);
    }

    public interface IRouteRider : IRider
    {
        Trajectory Route { get; }
        /// <summary>
        /// Has a setter, so code other than the rider can move it along Route.
        /// </summary>
        double RouteDistance { get; set; }
        int JerseyId { get; }
        bool IsAtFinish { get; }

        void BackToStart();
    }
}
