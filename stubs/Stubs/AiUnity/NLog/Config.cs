// Replacement for AiUnity.NLog.Core.Config (headless): the XML configuration, read by the NLog package (AiUnity's
// XML is NLog's format), and the attributes that mark the parameters of the project's targets and renderers.
using System;

namespace AiUnity.NLog.Core.Config
{
    public partial class XmlLoggingConfiguration
    {
        /// <summary>Reads a configuration from its XML text.</summary>
        public XmlLoggingConfiguration(string xmlText)
        {
            NLogManager.RegisterExtensions();
            NLogConfiguration = global::NLog.Config.XmlLoggingConfiguration.CreateFromXmlString(xmlText);
        }

        /// <summary>Reads a configuration from an XML file; with <paramref name="ignoreErrors"/> a faulty file gives
        /// an empty configuration, otherwise its errors are thrown.</summary>
        public XmlLoggingConfiguration(string fileName, bool ignoreErrors)
        {
            NLogManager.RegisterExtensions();
            var factory = global::NLog.LogManager.LogFactory;
            var throwing = factory.ThrowConfigExceptions;
            factory.ThrowConfigExceptions = !ignoreErrors;
            try
            {
                NLogConfiguration = new global::NLog.Config.XmlLoggingConfiguration(fileName, factory);
            }
            catch (Exception) when (ignoreErrors)
            {
                NLogConfiguration = new global::NLog.Config.LoggingConfiguration(factory);
            }
            finally
            {
                factory.ThrowConfigExceptions = throwing;
            }
        }

        /// <summary>The NLog package's configuration behind this one.</summary>
        public global::NLog.Config.LoggingConfiguration NLogConfiguration { get; }
    }

    /// <summary>Marks a parameter that a configuration must give.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed partial class RequiredParameterAttribute : Attribute
    {
        /// <summary>Throws when a property of <paramref name="item"/> so marked has no value.</summary>
        internal static void Check(object item)
        {
            foreach (var property in item.GetType().GetProperties())
                if (property.IsDefined(typeof(RequiredParameterAttribute), true) && property.GetValue(item) == null)
                    throw new global::NLog.NLogConfigurationException(
                        $"Required parameter '{property.Name}' on '{item.GetType().Name}' was not specified.");
        }
    }

    /// <summary>Marks the parameter that takes a layout renderer's unnamed value, as in ${name:value}.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed partial class DefaultParameterAttribute : Attribute { }

    /// <summary>Marks a layout renderer whose output does not depend on the thread that renders it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ThreadAgnosticAttribute : Attribute { }

    /// <summary>What part of the stack trace a target needs to have captured with each event.</summary>
    public enum StackTraceUsage
    {
        None,
        WithSource,
    }
}
