namespace WebContent.Client
{
    /// <summary>
    /// Configuration problem detected on a WorkSpace item. A workspace with an
    /// erroneous configuration stays visible — it never is removed solely because of this.
    /// </summary>
    public enum WorkspaceConfigError
    {
        /// <summary>The configuration is usable.</summary>
        None,

        /// <summary>The configuration source property exists but its value is not valid JSON.</summary>
        MalformedJson,

        /// <summary>
        /// A source property clearly carries browser configuration (its JSON names no supported
        /// <c>itemType</c>), but no browser item could be resolved from it.
        /// </summary>
        MissingBrowserConfig
    }

    /// <summary>
    /// Localized end-user text for <see cref="WorkspaceConfigError"/> values, kept pure so it can be
    /// unit tested without the Smart Client SDK.
    /// </summary>
    internal static class WorkspaceConfigErrorText
    {
        /// <summary>Localized, end-user-facing description of a configuration error (no technical payload).</summary>
        public static string Describe(WorkspaceConfigError error)
        {
            // None and any unlisted value give an empty string, so a new enum member shows no text
            // until a case is added here.
            switch (error)
            {
                case WorkspaceConfigError.MalformedJson:
                    return Strings.WorkspaceConfigErrorMalformedJson;
                case WorkspaceConfigError.MissingBrowserConfig:
                    return Strings.WorkspaceConfigErrorMissingBrowserConfig;
                default:
                    return string.Empty;
            }
        }
    }
}
