/*
 * Formats a GUID in the hyphenated 8-4-4-4-12 form, uppercased for OsxString and left lowercase
 * for AndroidString.
 */
using System;

namespace Sydenor.Backend.Device.Ble
{
    public static class GuidExtension
    {
        public static string OsxString(this Guid guid)
        {
            return guid.ToString("D").ToUpper();
        }

        public static string AndroidString(this Guid guid)
        {
            return guid.ToString("D");
        }
    }
}
