/*
 * Sets up the backend's Caliburn.Micro SimpleContainer and drives it through three phases.
 * Configure registers the HTTP client factory, shared singletons, the per-user UserContainer and
 * the Mac platform services. Start loads app settings, applies their language, initialises the
 * media cache and hands the user container to the refresh manager. Quitting disposes the refresh
 * and route video managers and empties the user container. Start and Quitting resolve types
 * registered in Configure, so Configure has to run first.
 */
using System.Diagnostics;
using Caliburn.Micro;
using Sydenor.Backend.AR;
using Sydenor.Backend.Http;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Updater;
using Sydenor.Backend.Api;
using Sydenor.Backend.Login;

namespace Sydenor.Backend
{
    class ContainerConfigurer : ContainerConfigurerBase
    {
        public override void Configure(SimpleContainer container)
        {
            HttpClientFactory.Configure();

            var userContainer = new UserContainer();
            container.Instance(userContainer);

            container.Singleton<IStorageManager, StorageManager>();
            container.Singleton<AppSettingsManager>();

            //Video
            container.Singleton<ARManager>();
            container.Singleton<RouteVideoManager>();

            //Network
            container.Singleton<RefreshManager>();
            container.Singleton<ApiManager>();

            container.Singleton<ILoginManager, LoginManager>();

            // Registered after the userContainer instance, these handlers make per-user services
            // resolve through the user container, which returns null until a user is configured
            // there.
            userContainer.AddHandlers(container);

            ConfigurePlatform(container);
        }

        public override void Start(SimpleContainer container)
        {
            var appSettingsManager = container.GetInstance<AppSettingsManager>();
            appSettingsManager.Init();

            I18n.Instance.SetLang(appSettingsManager.Get().Lang);

            MediaCache.Init();

            container.GetInstance<RefreshManager>().Register(container.GetInstance<UserContainer>());
        }

        public override void Quitting(SimpleContainer container)
        {
            container.GetInstance<RefreshManager>().Dispose();
            container.GetInstance<RouteVideoManager>().Dispose();
            container.GetInstance<UserContainer>().RemoveAll();
        }

        private void ConfigurePlatform(SimpleContainer container)
        {
            container.Singleton<Updater.Updater>();

            container.Singleton<PlatformMethods, MacPlatformMethods>();

            // Handler runs the lambda on every resolution, so each request gets a new UserDao
            // built with a null argument.
            container.Handler<User.UserDao>(x => new User.UserDao(null));
        }

        /// <summary>
        /// Because of Conditional, calls to this method are left out unless UNITY_EDITOR is
        /// defined.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private void ConfigureMock(SimpleContainer container)
        {

        }
    }
}
