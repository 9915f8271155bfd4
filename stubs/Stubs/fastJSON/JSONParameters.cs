// Replacement for fastJSON's JSONParameters: the switches that change what JSON.ToJSON writes, with fastJSON's
// defaults. JSON.Parameters holds the ones used when a call passes none.
namespace fastJSON
{
    public sealed partial class JSONParameters
    {
        /// <summary>Write "$type" where an object's type differs from the member's declared type, so that
        /// ToObject builds the same type again.</summary>
        public bool UseExtensions = true;
        /// <summary>Write members whose value is null (else leave them out).</summary>
        public bool SerializeNullValues = true;
        /// <summary>Write dates as UTC with a "Z" (else as they are, with no zone).</summary>
        public bool UseUTCDateTime = true;
        /// <summary>Write characters outside ASCII as \uXXXX.</summary>
        public bool UseEscapedUnicode = true;
        /// <summary>Also write properties that have no setter.</summary>
        public bool ShowReadOnlyProperties = false;
        /// <summary>Allow anonymous objects: no type information is written at all.</summary>
        public bool EnableAnonymousTypes = false;

        public JSONParameters MakeCopy()
        {
            return (JSONParameters)MemberwiseClone();
        }
    }
}
