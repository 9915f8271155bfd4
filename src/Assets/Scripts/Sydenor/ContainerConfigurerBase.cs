using Caliburn.Micro;

namespace Sydenor
{
    /// <summary>
    /// One part of the application's services, added to the bootstrapper (UnityBootstrapperBase.AddConfigurer):
    /// Configure registers its services in the container, Start starts them once every part is registered,
    /// Quitting stops them when the application quits. Each step does nothing unless overridden.
    /// </summary>
    public abstract class ContainerConfigurerBase
    {
        public virtual void Configure(SimpleContainer container)
        {
        }

        public virtual void Start(SimpleContainer container)
        {
        }

        public virtual void Quitting(SimpleContainer container)
        {
        }
    }
}
