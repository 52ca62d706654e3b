using System;
using Microsoft.Web.WebView2.Wpf;
using VideoOS.Platform;

namespace WebContent.Client
{
    /// <summary>
    /// Shares one browser per id among view items, freeing it only when no reference remains and a
    /// reclaim has been requested.
    /// </summary>
    public static class BrowserManager
    {

        private static readonly BrowserRegistry<BrowserInstance> _registry = new BrowserRegistry<BrowserInstance>();
        public static BrowserInstance GetBrowser(Guid id)
        {
            return GetBrowser(id, new Uri(Resources.BrowserHomeAddress), false);
        }

        public static BrowserInstance GetBrowser(Guid id, Uri initialAddress, bool isIsolated)
        {
            try
            {
                // The factory runs only when the id is not registered yet, so an existing browser
                // keeps its original address and isolation setting.
                return _registry.GetOrCreate(id, key => CreateBrowser(key, initialAddress, isIsolated));
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionHandler(nameof(BrowserManager), ex);
            }
            // Any creation failure is logged and turns into null, so callers must handle a null
            // browser.
            return null;
        }

        private static BrowserInstance CreateBrowser(Guid id, Uri initialAddress, bool isIsolated)
        {
            // Always supply a user data folder derived from the logged-in XProtect user, so
            // browser state (cookies, localStorage) does not leak between XProtect users on a
            // shared Windows account. The Windows username is shared by all XProtect users, so
            // it is NOT a usable per-user identity - the XProtect login identity is used instead.
            var creationProperties = new CoreWebView2CreationProperties
            {
                UserDataFolder = BrowserProfileIdentity.GetUserDataFolder()
            };

            // Profile name (cookie/storage isolation within the user data folder) is still
            // governed by the per-item "Isolated browser" setting.
            if (isIsolated)
            {
                // An isolated item gets its own profile, named after its id, inside the user's
                // data folder.
                creationProperties.ProfileName = id.ToString();
            }
            else
            {
                // All non-isolated items share the same profile name and therefore cookies and
                // storage.
                creationProperties.ProfileName = string.Empty;
            }
            var webView = new WebView2
            {
                CreationProperties = creationProperties,
                Source = initialAddress
            };
            return new BrowserInstance(webView, id);
        }

        public static bool TryGetBrowser(Guid id, out BrowserInstance browser)
        {
            return _registry.TryGet(id, out browser);
        }

        public static bool IsTracked(Guid id)
        {
            return _registry.IsTracked(id);
        }

        public static int AddReference(Guid id)
        {
            return _registry.AddReference(id);
        }

        public static int ReleaseReference(Guid id)
        {
            // Disposes only when this drops the last reference and a reclaim was requested
            // earlier.
            return _registry.ReleaseReference(id, browser => browser?.Dispose());
        }

        public static int GetReferenceCount(Guid id)
        {
            return _registry.GetReferenceCount(id);
        }

        public static void ReclaimBrowser(Guid id)
        {
            _registry.Reclaim(id, browser => browser?.Dispose());
        }

        public static void RemoveBrowserTracking(Guid id)
        {
            // Forgets the id without disposing the browser.
            _registry.RemoveTracking(id);
        }

    }
}
