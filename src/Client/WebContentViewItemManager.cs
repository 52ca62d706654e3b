using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace WebContent.Client
{
    /// <summary>
    /// The settings of one Web Content view item, brought up to date from its workspace's published
    /// snapshot when the host loads them, and the factory of its control.
    /// </summary>
    public class WebContentViewItemManager : ViewItemManager
    {
        /// <summary>The view item's own property for the last committed address (RememberLastAddress).</summary>
        internal const string LastAddressKey = "LastAddress";

        /// <summary>Falls back to the view item's own id, as the snapshot lookup does.</summary>
        internal Guid InstanceId => WebContentConfiguration.GetGuid(GetProperty, ViewItemId, "InstanceId");

        private Guid ViewItemId => FQID != null ? FQID.ObjectId : Guid.Empty;

        internal string HomeAddress => WebContentConfiguration.NormalizeHomeAddress(WebContentConfiguration.GetString(GetProperty, null, "HomeAddress", "Address"));

        internal string DefinitionFingerprint => GetProperty(WorkspaceViewItemSync.FingerprintKey);

        internal string LastAddress => GetProperty(LastAddressKey);

        internal bool HideToolbar => WebContentConfiguration.GetBoolean(GetProperty, false, "HideToolbar");

        internal bool HideAddress => WebContentConfiguration.GetBoolean(GetProperty, false, "HideAddress");

        internal double ZoomLevel => WebContentConfiguration.GetZoomLevel(GetProperty, WebContentConfiguration.DefaultZoomLevel, "ZoomLevel");

        internal bool RememberLastAddress => WebContentConfiguration.GetBoolean(GetProperty, false, "RememberLastAddress");

        internal bool ClearBrowsingDataOnExit => WebContentConfiguration.GetBoolean(GetProperty, false, "ClearBrowsingDataOnExit");

        internal bool AllowBackgroundBrowser => WebContentConfiguration.GetBoolean(GetProperty, true, "AllowBackgroundBrowser");

        internal bool AllowAudioNotifications => WebContentConfiguration.GetBoolean(GetProperty, true, "AllowAudioNotifications");

        internal bool MuteAudio => WebContentConfiguration.GetBoolean(GetProperty, false, "MuteAudio");

        internal bool IsolateBrowserInstances => WebContentConfiguration.GetBoolean(GetProperty, false, "IsolateBrowserInstances");

        internal bool EnableDevTools => WebContentConfiguration.GetBoolean(GetProperty, false, "EnableDevTools");

        /// <summary>
        /// Applies the entries of the workspace's snapshot that differ from the stored ones. A changed
        /// definition drops the instance's recorded session and sends its live browser home with its
        /// data wiped.
        /// </summary>
        public override void PropertiesLoaded()
        {
            IReadOnlyDictionary<string, string> snapshot;
            if (!WorkspaceInstanceProperties.TryGet(InstanceId, out snapshot) &&
                !WorkspaceInstanceProperties.TryGet(ViewItemId, out snapshot))
            {
                return;
            }

            string previousFingerprint = DefinitionFingerprint;
            foreach (KeyValuePair<string, string> entry in WorkspaceInstanceProperties.ComputeSeed(GetProperty, snapshot))
            {
                SetProperty(entry.Key, entry.Value);
            }

            SaveProperties();

            BrowserInstance browser;
            if (WorkspaceSessionState.ShouldResetOnDefinitionUpdate(previousFingerprint, DefinitionFingerprint) &&
                WorkspaceSessionState.Reset(InstanceId) &&
                BrowserManager.TryGetBrowser(InstanceId, out browser))
            {
                ResetBrowser(browser, WebContentConfiguration.CreateNavigationUri(HomeAddress));
            }
        }

        public override ViewItemWpfUserControl GenerateWpfUserControl()
        {
            return new WebContentViewItemWpfUserControl(this);
        }

        internal void SaveLastAddress(string address)
        {
            SetProperty(LastAddressKey, address);
            SaveProperties();
        }

        private static async void ResetBrowser(BrowserInstance browser, Uri homeAddress)
        {
            try
            {
                await browser.ClearBrowsingDataAsync();
                browser.Navigate(homeAddress);
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionHandler(nameof(WebContentViewItemManager), ex);
            }
        }
    }
}
