/*
 * Checks the bootstrapper's lifecycle with configurers that record their calls in a shared list.
 * Initialize reaches the test Bootstrapper's Configure, which adds three configurers and then
 * calls the base. As the expected order shows, all of them are configured before any is started,
 * so each Start can resolve the Service that ServiceConfigurer, added after configurer a,
 * registered. The test also checks that IoC resolves through the container as a singleton, and
 * that Quitting reaches the configurers in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Xunit;

namespace Sydenor.Tests.Boot
{
    public class UnityBootstrapperBaseTests
    {
        class Service
        {
        }

        class RecordingConfigurer : ContainerConfigurerBase
        {
            readonly string name;
            readonly List<string> calls;

            public RecordingConfigurer(string name, List<string> calls)
            {
                this.name = name;
                this.calls = calls;
            }

            public override void Configure(SimpleContainer container) => calls.Add(name + ".Configure");

            // Start comes once every configurer has registered its services.
            public override void Start(SimpleContainer container) =>
                calls.Add(name + ".Start" + (container.GetInstance<Service>() != null ? " sees Service" : ""));

            public override void Quitting(SimpleContainer container) => calls.Add(name + ".Quitting");
        }

        class ServiceConfigurer : ContainerConfigurerBase
        {
            /// <summary>
            /// Registers Service as a singleton and records nothing, so the call list holds only
            /// entries from a and b.
            /// </summary>
            public override void Configure(SimpleContainer container) => container.Singleton<Service>();
        }

        class Bootstrapper : UnityBootstrapperBase
        {
            readonly List<string> calls;

            public Bootstrapper(List<string> calls)
            {
                this.calls = calls;
            }

            public SimpleContainer Container { get; private set; }

            public override void Configure(SimpleContainer container)
            {
                // Kept so the test can compare IoC's instance with the container's own and pass
                // the container to Quitting.
                Container = container;
                AddConfigurer(new RecordingConfigurer("a", calls));
                AddConfigurer(new ServiceConfigurer());
                AddConfigurer(new RecordingConfigurer("b", calls));
                base.Configure(container);
            }
        }

        [Fact]
        public void ConfigurersAreConfiguredThenStartedThenQuitInOrderAndIoCResolvesThroughTheContainer()
        {
            var calls = new List<string>();
            var bootstrapper = new Bootstrapper(calls);

            bootstrapper.Initialize();

            Assert.Equal(new[] { "a.Configure", "b.Configure", "a.Start sees Service", "b.Start sees Service" }, calls);
            var service = IoC.Get<Service>();
            Assert.NotNull(service);
            // The same instance comes back each time, since Service is a singleton.
            Assert.Same(service, IoC.Get<Service>());
            Assert.Same(service, bootstrapper.Container.GetInstance<Service>());
            // A type that nothing registered resolves to null rather than throwing.
            Assert.Null(IoC.Get<IDisposable>());

            bootstrapper.Quitting(bootstrapper.Container);

            // Skip(4) leaves out the configure and start entries.
            Assert.Equal(new[] { "a.Quitting", "b.Quitting" }, calls.Skip(4));
        }
    }
}
