// Replacement for AiUnity.NLog.Core.NLogManager (headless): the loggers' factory and the current configuration,
// kept by the NLog package's LogManager; the project's own targets and layout renderers are registered with
// NLog under their attribute names before any configuration is read.
using System;
using System.Collections.Generic;
using System.Reflection;
using AiUnity.Common.Patterns;
using NLog;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.LayoutRenderers;
using AiUnity.NLog.Core.Targets;

namespace AiUnity.NLog.Core
{
    public sealed partial class NLogManager : Singleton<NLogManager>
    {
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        XmlLoggingConfiguration configuration;

        public NLogManager()
        {
            RegisterExtensions();
        }

        /// <summary>Whether an assert-level event stops the program (read by the targets).</summary>
        public bool AssertException { get; set; }

        public XmlLoggingConfiguration Configuration
        {
            get => configuration;
            set
            {
                configuration = value;
                global::NLog.LogManager.Configuration = value?.NLogConfiguration;
            }
        }

        public NLogger GetLogger(string name) => new NLogger(global::NLog.LogManager.GetLogger(name));

        public void ReconfigExistingLoggers() => global::NLog.LogManager.ReconfigExistingLoggers();

        /// <summary>
        /// Registers with NLog every target and layout renderer of the loaded assemblies that derives from
        /// AiUnity's base classes, under the name of its AiUnity attribute (NLog reads only its own attributes).
        /// </summary>
        internal static void RegisterExtensions()
        {
            lock (scanned)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!scanned.Add(assembly) || !UsesStubs(assembly))
                        continue;
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                    foreach (var type in types)
                        Register(type);
                }
            }
        }

        static bool UsesStubs(Assembly assembly)
        {
            var stubs = typeof(NLogManager).Assembly.GetName().Name;
            if (assembly.GetName().Name == stubs)
                return true;
            foreach (var reference in assembly.GetReferencedAssemblies())
                if (reference.Name == stubs)
                    return true;
            return false;
        }

        static void Register(Type type)
        {
            if (type.IsAbstract || type.IsGenericTypeDefinition)
                return;
            var targetName = type.GetCustomAttribute<TargetAttribute>(false)?.Name;
            if (targetName != null && typeof(Target).IsAssignableFrom(type))
                global::NLog.LogManager.Setup().SetupExtensions(e => e.RegisterTarget(targetName, type));
            var rendererName = type.GetCustomAttribute<LayoutRendererAttribute>(false)?.Name;
            if (rendererName != null && typeof(global::NLog.LayoutRenderers.LayoutRenderer).IsAssignableFrom(type))
                global::NLog.LogManager.Setup().SetupExtensions(e => e.RegisterLayoutRenderer(rendererName, type));
        }
    }
}
