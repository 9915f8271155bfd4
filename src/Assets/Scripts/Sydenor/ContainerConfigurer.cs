/*
 * UI container configurer that registers nothing in the container. Its one step copies the Mapbox
 * configuration JSON into MapboxAccess.
 */
using Caliburn.Micro;
using Mapbox.Unity.MeshGeneration.Enums;
using Sydenor.Backend;
using Sydenor.Backend.Settings;
using PeldaRia;
using PeldaRia.Logging;
using UnityEngine;
using BackgroundTaskScheduler = Sydenor.Backend.BackgroundTaskScheduler;

namespace Sydenor.UI
{
    internal class ContainerConfigurer : ContainerConfigurerBase
    {
        public override void Configure(SimpleContainer container)
        {
            Mapbox.Unity.MapboxAccess.ConfigurationJSON = MapBoxConfiguration.Config;
        }
    }
}
