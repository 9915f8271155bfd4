/*
 * Configures logging, then writes an info line and a warning carrying an exception. It then reads
 * sydenor.log in the logs folder under the persistent data path and checks that both entries are
 * there.
 */
using System;
using System.IO;
using PeldaRia.Logging;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.Logging
{
    public class LoggerConfigurerTests
    {
        [Fact]
        public void AMessageLoggedReachesTheLogFileInTheDataFolder()
        {
            LoggerConfigurer.Configure();
            // A fresh GUID makes the match unique, so lines left in the same file by earlier runs
            // can't satisfy it.
            string message = "logged by the test " + Guid.NewGuid();

            SydenorLogger.GetLogger("Sydenor.Tests").Info(message);
            SydenorLogger.GetLogger("Sydenor.Tests").Warn(new InvalidOperationException("boom"), "warned");

            string file = Path.Combine(Application.persistentDataPath, "logs", "sydenor.log");
            // Read-write and delete sharing let the file be opened while the logger still holds it
            // for writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                string text = reader.ReadToEnd();
                Assert.Contains("INFO Sydenor.Tests: " + message, text);
                Assert.Contains("System.InvalidOperationException: boom", text);
            }
        }
    }
}
