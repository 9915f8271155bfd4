using fastJSON;

namespace Sydenor
{
    /// <summary>
    /// fastJSON's settings as the project's storage needs them: JSON is read back into the declared types, so no
    /// "$type" is written unless a caller asks for it; null members are left out (reading leaves their defaults);
    /// dates are written as UTC; text is kept as UTF-8 rather than \u escapes, so the files stay readable.
    /// </summary>
    public static class fastJSONConfigurer
    {
        public static void Configure()
        {
            JSONParameters parameters = JSON.Parameters;
            parameters.UseExtensions = false;
            parameters.SerializeNullValues = false;
            parameters.UseUTCDateTime = true;
            parameters.UseEscapedUnicode = false;
            parameters.ShowReadOnlyProperties = false;
            parameters.EnableAnonymousTypes = false;
        }

        /// <summary>A copy of the configured parameters, writing "$type" where the object's type differs from the
        /// member's declared type when <paramref name="saveType"/> is set.</summary>
        public static JSONParameters GetParameters(bool saveType)
        {
            JSONParameters parameters = JSON.Parameters.MakeCopy();
            parameters.UseExtensions = saveType;
            return parameters;
        }
    }
}
