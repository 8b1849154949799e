namespace Belrabex.Utilities
{
    /// <summary>
    /// Tags of the regular-expression registry paths that RegistryFunctions.CheckRegistry matches.
    /// A tagged path segment is the open tag, a tag name, the close tag and then the regular
    /// expression, e.g. &lt;RegistryData:Product:RegistryData&gt;^App[0-9]+$ ; the tag name is where
    /// the matched text is reported. Neither the tags nor the expression hold a backslash, so a tagged
    /// segment stays one segment.
    /// </summary>
    public static class RegexTags
    {
        /// <summary>
        /// Tags a key name segment.
        /// </summary>
        public const string NamedRegexRegistryData_OpenTag = "<RegistryData:";

        public const string NamedRegexRegistryData_CloseTag = ":RegistryData>";

        /// <summary>
        /// Tags the value name, the last segment.
        /// </summary>
        public const string NamedRegexValue_OpenTag = "<Value:";

        public const string NamedRegexValue_CloseTag = ":Value>";

        /// <summary>
        /// Tags the expected data.
        /// </summary>
        public const string NamedRegexData_OpenTag = "<Data:";

        public const string NamedRegexData_CloseTag = ":Data>";
    }
}
