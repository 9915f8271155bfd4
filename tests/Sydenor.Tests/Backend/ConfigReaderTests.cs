/*
 * Checks ConfigReader's layering: a source parsed later replaces values of the same key, and a
 * file that does not exist is passed over without error. The test writes an ini file into a fresh
 * temp directory and deletes the directory in finally.
 */
using System;
using System.IO;
using Sydenor.Backend.Settings;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class ConfigReaderTests
    {
        [Fact]
        public void LaterSourcesOverrideEarlierOnesAndAMissingFileIsSkipped()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sydenor-config-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "sydenor.ini");
                // The file mixes ';' and '#' comment lines and a line with no '=' among two
                // settings. Spaces around '=' do not end up in the value.
                File.WriteAllText(file, "; the user's file\nApiUrl = http://127.0.0.1:5000/\n# comment\nno equals sign\nCheckSubscription=true\n");
                var conf = new ConfigReader();

                conf.ParseString("ApiUrl = https://api.example\nCdnUrl = https://cdn.example\nCheckSubscription = false\n", "Release");
                conf.ParseString("CdnUrl = https://cdn-debug.example", "Debug");
                conf.ParseFile(file);
                // This file is never created, and no exception is expected.
                conf.ParseFile(Path.Combine(dir, "missing.ini"));

                Assert.Equal("http://127.0.0.1:5000/", conf.GetValue("ApiUrl"));
                // CdnUrl comes from the Debug string, since the file does not set it.
                Assert.Equal("https://cdn-debug.example", conf.GetValue("CdnUrl"));
                Assert.Equal("true", conf.GetValue("CheckSubscription"));
                // An unknown key gives null, or the default when one is passed.
                Assert.Null(conf.GetValue("MyWeb"));
                Assert.Equal("fallback", conf.GetValue("MyWeb", "fallback"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
