/*
 * Reads INI-style key = value text from files or strings into one dictionary. Each parse adds to
 * the values already held, and a later value replaces an earlier one for the same key. A missing
 * or empty path is ignored. Read and parse errors are logged rather than thrown, and any lines
 * read before the error are kept.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Settings
{
    public class ConfigReader
    {
        private static NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// StringDictionary compares keys without regard to case, so CdnUrl and cdnurl are the same
        /// key.
        /// </summary>
        private StringDictionary values = new StringDictionary();

        public void ParseFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            if (!new FileInfo(filePath).Exists)
            {
                return;
            }
            try
            {
                using (var file = new StreamReader(filePath, Encoding.UTF8))
                {
                    Parse(file, filePath);
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"Error opening file: {filePath}");
            }
        }

        public void ParseString(string str, string context)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return;
            }
            using (var sr = new StringReader(str))
            {
                Parse(sr, context);
            }
        }

        /// <summary>
        /// Shared by both entry points; context only labels the warning and error log lines.
        /// </summary>
        private void Parse(TextReader reader, string context)
        {
            try
            {
                string line;
                var lineNo = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNo++;
                    // Comment markers count only at the very start of a line, so an indented "; a
                    // = b" is parsed as a setting.
                    if (string.IsNullOrWhiteSpace(line) || 
                        line.StartsWith(";") || 
                        line.StartsWith("#"))
                    {
                        continue;
                    }
                    // Splits at the first '=', so the value may itself contain '=': "a = b=c"
                    // gives key a and value b=c. An index of -1 (no '=') and of 0 (line begins
                    // with '=') are both skipped.
                    var keyIndex = line.IndexOf("=");
                    if (keyIndex <= 0)
                    {
                        log.Warn($"config line has no = char, file: {context}:{lineNo}");
                        continue;
                    }
                    var key = line.Substring(0, keyIndex).Trim();
                    var value = line.Substring(keyIndex + 1).Trim();
                    // Catches keys made only of spaces, such as "   = x", which trim to empty.
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        log.Warn($"config line has empty key, file: {context}:{lineNo}");
                        continue;
                    }
                    values[key] = value;
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"Error parsing file: {context}");
            }
        }

        /// <summary>
        /// A key that is present with an empty value returns the empty string, not defaultValue.
        /// </summary>
        public string GetValue(string key, string defaultValue = null)
        {
            return values.ContainsKey(key) ? values[key] : defaultValue;
        }

        public void Clear()
        {
            values.Clear();
        }
    }
}
