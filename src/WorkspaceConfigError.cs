/*
 * Names the kinds of workspace configuration defect, including None.
 */
namespace WebContent
{
    /// <summary>Workspace configuration defects.</summary>
    internal enum WorkspaceConfigError
    {
        /// <summary>
        /// First member, so it is the enum's default value.
        /// </summary>
        None,
        MalformedJson,
        MissingBrowserConfig
    }
}
