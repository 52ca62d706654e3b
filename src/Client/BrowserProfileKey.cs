using System;
using System.Text;

namespace WebContent.Client
{
    /// <summary>
    /// Pure derivation of the per-XProtect-user browser profile key, kept free of any
    /// XProtect/WebView2 dependencies so it can be unit-tested in isolation.
    /// </summary>
    internal static class BrowserProfileKey
    {
        /// <summary>
        /// Folder under the Windows account's roaming AppData that holds all browser data.
        /// </summary>
        internal const string DataFolderRootName = "SmartClient.WebContentData";

        /// <summary>
        /// Derives a stable, filesystem-safe key from the XProtect login identity.
        /// Prefers the AD/Windows SID (<paramref name="userIdentity"/>) because it is unique
        /// across the estate; falls back to the fully qualified name, then the short name,
        /// then finally an empty key so the caller can fall back to a shared profile.
        /// </summary>
        /// <param name="userIdentity">LoginSettings.UserIdentity (Windows SID or basic-user GUID)</param>
        /// <param name="fullyQualifiedUserName">LoginSettings.FullyQualifiedUserName</param>
        /// <param name="userName">LoginSettings.UserName</param>
        internal static string DeriveUserKey(string userIdentity, string fullyQualifiedUserName, string userName)
        {
            // Whitespace-only values count as missing. For example, identity "  " with name
            // "DOMAIN\bob" gives "DOMAIN_bob".
            var primary = FirstNonEmpty(userIdentity, fullyQualifiedUserName, userName);
            return Sanitize(primary);
        }

        private static string FirstNonEmpty(string first, string second, string third)
        {
            if (!String.IsNullOrWhiteSpace(first)) return first;
            if (!String.IsNullOrWhiteSpace(second)) return second;
            if (!String.IsNullOrWhiteSpace(third)) return third;
            return null;
        }

        /// <summary>
        /// Reduces a raw identity string to characters that are safe inside a single folder
        /// name, while keeping it readable/deterministic (no hashing, no third-party deps).
        /// </summary>
        internal static string Sanitize(string value)
        {
            // An empty result tells the caller to use the shared folder.
            if (String.IsNullOrWhiteSpace(value)) return string.Empty;

            var sb = new StringBuilder(value.Length);
            var trimmed = value.Trim();
            for (var i = 0; i < trimmed.Length; i++)
            {
                var ch = trimmed[i];
                // Each unsafe character becomes one underscore, so path separators can never
                // escape the single folder level.
                sb.Append(IsSafe(ch) ? ch : '_');
            }
            return sb.ToString();
        }

        private static bool IsSafe(char ch)
        {
            // Char.IsLetterOrDigit accepts non-ASCII letters too, so those are kept as-is.
            return Char.IsLetterOrDigit(ch) || ch == '.' || ch == '-' || ch == '_';
        }
    }
}
