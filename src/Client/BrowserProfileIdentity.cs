using System;
using System.IO;
using VideoOS.Platform;
using VideoOS.Platform.Login;

namespace WebContent.Client
{
    /// <summary>
    /// Resolves the per-XProtect-user browser data folder used as
    /// <c>CoreWebView2CreationProperties.UserDataFolder</c>.
    ///
    /// Windows account credentials are NOT used: the Windows account is shared by
    /// all XProtect users. When no XProtect user is logged in yet (or the
    /// identity cannot be resolved) a single shared data folder is used for every user.
    /// </summary>
    internal static class BrowserProfileIdentity
    {
        /// <summary>
        /// Returns the stable, filesystem-safe XProtect-user key, or an empty string when the
        /// user is not (yet) logged in.
        /// </summary>
        internal static string GetCurrentUserKey()
        {
            try
            {
                // Null settings mean no login yet for the master site.
                var loginSettings = LoginSettingsCache.GetLoginSettings(EnvironmentManager.Instance.MasterSite);
                if (loginSettings != null)
                {
                    return BrowserProfileKey.DeriveUserKey(loginSettings.UserIdentity,
                        loginSettings.FullyQualifiedUserName,
                        loginSettings.UserName);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and fall through to the empty key, which selects the shared
                // folder.
                EnvironmentManager.Instance.ExceptionHandler($"{nameof(BrowserProfileIdentity)}.{nameof(GetCurrentUserKey)}", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolves the per-XProtect-user WebView2 user data folder, falling back to a shared
        /// folder for all users when the login identity is unavailable.
        /// </summary>
        internal static string GetUserDataFolder()
        {
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    BrowserProfileKey.DataFolderRootName);

            var userKey = GetCurrentUserKey();
            // Logged each time a browser is created before login, since the identity is resolved
            // per creation.
            if (String.IsNullOrWhiteSpace(userKey))
            {
                EnvironmentManager.Instance.Log(true, nameof(BrowserProfileIdentity),
                    $"Could not resolve the XProtect login identity; using the shared browser data folder {root}. " +
                    $"Separate XProtect users will not be isolated until login is established.");
                return root;
            }

            // The key holds no separators, so this is always a direct child of the root.
            return Path.Combine(root, userKey);
        }
    }
}
