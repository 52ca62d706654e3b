namespace WebContent.Client
{
    using Microsoft.Web.WebView2.Core;

    /// <summary>Browser command.</summary>
    internal enum BrowserAction
    {
        /// <summary>
        /// Member order sets the numeric values; inserting a member shifts every value after it.
        /// </summary>
        NavigateBack,
        NavigateForward,
        NavigateHome,
        NavigateTo,
        Refresh,
        Print
    }

    /// <summary>Permission identifiers.</summary>
    internal static class WorkspacePermission
    {
        /// <summary>Literal View right identifier.</summary>
        public const string View = "GENERIC_READ";

        /// <summary>Literal Manage right identifier.</summary>
        public const string Manage = "GENERIC_WRITE";
    }
}
