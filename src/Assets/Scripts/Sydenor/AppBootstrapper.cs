/*
 * Runs once before the first scene loads to start the app. Init sets crash-report metadata,
 * configures logging and translations, subscribes to unobserved task exceptions, and then creates
 * the bootstrapper and calls Initialize. The Configure override logs the app version, sets up JSON
 * handling and app config, adds the backend and UI container configurers, and registers one shared
 * event aggregator before handing over to the base class. Each unobserved task exception is split
 * into its inner exceptions and logged.
 */
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.UI;
using PeldaRia;
using PeldaRia.Logging;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using AiUnity.NLog.Core;
using PeldaRia.Utils;

namespace Sydenor
{
    public class AppBootstrapper : UnityBootstrapperBase
    {
        /// <summary>
        /// Assigned only in Init. Configure, Quitting and both exception handlers use it, so Init
        /// must run before any of them.
        /// </summary>
        static NLogger log;
        /// <summary>
        /// Guards Init so that a second call returns at once, without subscribing the handler twice
        /// or building a second bootstrapper.
        /// </summary>
        static bool initialized = false;
        
        // see: http://answers.unity.com/answers/1424383/view.html
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Init()
        {
            if (initialized) return;
            initialized = true;
            // must be called first
            CrashReportHandler.SetUserMetadata("deploy", "YES");
            
            LoggerConfigurer.Configure();
            log = SydenorLogger.GetLogger();
            I18n.Init();
            
            // Subscribing before Initialize means exceptions from tasks started during container
            // setup are also reported here.
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            new AppBootstrapper().Initialize();
        }

        public override void Configure(SimpleContainer container)
        {
            log.Info($"AppBootstrapper.Configure, version: {Application.version}");
            
            fastJSONConfigurer.Configure();
            AppConfig.Load();
            
            AddConfigurer(new Backend.ContainerConfigurer());
            AddConfigurer(new UI.ContainerConfigurer());
            
            // Registered as a singleton, so every resolve of IEventAggregator returns the same
            // aggregator instance.
            container.Singleton<IEventAggregator, EventAggregator>();
            
            base.Configure(container);
        }

        public override void Quitting(SimpleContainer container)
        {
            log.Info("AppBootstrapper.Quitting");
            base.Quitting(container);
        }
        
        /// <summary>
        /// The Conditional attribute removes calls to this method from builds where UNITY_EDITOR is
        /// not defined.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        void ConfigureMock(SimpleContainer container)
        {
        }

        /// <summary>
        /// The AggregateException is unpacked, and each inner exception goes to the overload below,
        /// which is chosen by its Exception parameter type.
        /// </summary>
        static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            foreach (var ex in e.Exception.InnerExceptions)
                TaskScheduler_UnobservedTaskException(sender, ex);
        }

        static void TaskScheduler_UnobservedTaskException(object sender, Exception ex)
        {
            // A disposed-object error whose message mentions MobileAuthenticatedStream is logged
            // only as a warning. Every other exception is logged as an error with the exception
            // attached.
            if (ex is ObjectDisposedException && ex.Message != null && ex.Message.Contains("MobileAuthenticatedStream"))
            {
                log.Warn($"TaskScheduler UnhandledException: {ExceptionUtils.StrictToString(ex)}");
                return;
            }
            log.Error(ex, $"TaskScheduler UnhandledException: {ExceptionUtils.StrictToString(ex)}");
        }
    }
}
