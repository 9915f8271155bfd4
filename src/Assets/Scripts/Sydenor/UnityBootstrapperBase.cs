using System.Collections.Generic;
using Caliburn.Micro;
using UnityEngine;

namespace Sydenor
{
    /// <summary>
    /// Starts the application's services: Initialize builds the container and makes IoC resolve through it,
    /// then Configure (a subclass adds its configurers there and calls the base, which runs their Configure),
    /// then each configurer's Start. When the application quits (Application.quitting), Quitting runs each
    /// configurer's Quitting. Configurers run in the order they were added.
    /// </summary>
    public abstract class UnityBootstrapperBase
    {
        readonly List<ContainerConfigurerBase> configurers = new List<ContainerConfigurerBase>();

        public void Initialize()
        {
            var container = new SimpleContainer();
            // Unregistered services (and the user's services before a login) resolve to null, as callers expect.
            IoC.GetInstance = container.GetInstance;
            Configure(container);
            foreach (ContainerConfigurerBase configurer in configurers)
            {
                configurer.Start(container);
            }
            Application.quitting += () => Quitting(container);
        }

        protected void AddConfigurer(ContainerConfigurerBase configurer)
        {
            configurers.Add(configurer);
        }

        public virtual void Configure(SimpleContainer container)
        {
            foreach (ContainerConfigurerBase configurer in configurers)
            {
                configurer.Configure(container);
            }
        }

        public virtual void Quitting(SimpleContainer container)
        {
            foreach (ContainerConfigurerBase configurer in configurers)
            {
                configurer.Quitting(container);
            }
        }
    }
}
