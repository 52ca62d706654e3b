/*
 * Hosts a browser shared per instance id under a toolbar, and keeps the session record and the
 * remembered address up to date as pages commit. Init picks the opening address, gets the browser
 * from BrowserManager, takes a reference on it, moves its WebView into browserHost, hooks the
 * navigation events and starts the core without waiting. Close unhooks the events and detaches the
 * view, then releases the reference after any data clearing and may reclaim the browser. Handlers
 * and the StartBrowser continuation check their token with _ownership, so they do nothing once
 * Close has called End.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace WebContent.Client
{
    /// <summary>
    /// Shows the view item's shared browser under a toolbar (Back, Forward, Reload, Home, Print and
    /// the address bar) and applies the workspace's browser settings to it.
    /// </summary>
    /// <remarks>
    /// Work that runs after an await or in a browser event acts only while the token captured for it
    /// is current; <see cref="Close"/> ends them all.
    /// </remarks>
    public partial class WebContentViewItemWpfUserControl : ViewItemWpfUserControl
    {
        /// <summary>
        /// Every setting is read through the manager at the moment it is used, because its
        /// properties read the stored values on each access.
        /// </summary>
        private readonly WebContentViewItemManager _manager;
        private readonly AddressBarInteraction _addressBar = new AddressBarInteraction();
        private readonly CallbackOwnership _ownership = new CallbackOwnership();
        /// <summary>
        /// Null before Init, after Close, or when BrowserManager returned no browser; Run and
        /// OnSourceChanged rely on that.
        /// </summary>
        private BrowserInstance _browser;
        /// <summary>
        /// Kept from Init so Close releases the same id it referenced, even if the manager's
        /// properties change in between.
        /// </summary>
        private Guid _instanceId;
        private long _eventToken;
        /// <summary>The address of the navigation in progress, or null between navigations.</summary>
        private string _loadingAddress;

        internal WebContentViewItemWpfUserControl(WebContentViewItemManager manager)
        {
            _manager = manager;
            InitializeComponent();

            // Each button carries its action in Tag, so one click handler serves all five.
            SetUpButton(backButton, BrowserAction.NavigateBack, Strings.AddressBarBackToolTip);
            SetUpButton(forwardButton, BrowserAction.NavigateForward, Strings.AddressBarForwardToolTip);
            SetUpButton(reloadButton, BrowserAction.Refresh, Strings.AddressBarReloadToolTip);
            SetUpButton(homeButton, BrowserAction.NavigateHome, Strings.AddressBarHomeToolTip);
            SetUpButton(printButton, BrowserAction.Print, Strings.AddressBarPrintToolTip);
            addressPlaceholder.Text = Strings.AddressBarPlaceholder;
        }

        public override void Init()
        {
            // Captured first, so events raised while Init wires the browser already count as
            // current.
            _eventToken = _ownership.Capture();
            _instanceId = _manager.InstanceId;

            // Recorded history of this definition first, then the remembered address, then home.
            string openAddress = WorkspaceSessionState.ResolveRestoreAddress(
                WorkspaceSessionState.TryGetRecordedUrl(_instanceId, _manager.DefinitionFingerprint),
                _manager.LastAddress,
                _manager.RememberLastAddress,
                _manager.HomeAddress);
            _browser = BrowserManager.GetBrowser(_instanceId,
                WebContentConfiguration.CreateNavigationUri(openAddress, _manager.HomeAddress),
                _manager.IsolateBrowserInstances);
            if (_browser == null)
            {
                // BrowserManager has logged why; the toolbar stays without a browser.
                return;
            }

            // Taken only once a browser exists; Close returns early when _browser is null, so
            // references and releases stay paired.
            BrowserManager.AddReference(_instanceId);

            toolbar.Visibility = _manager.HideToolbar ? Visibility.Collapsed : Visibility.Visible;
            addressPanel.Visibility = _manager.HideAddress ? Visibility.Collapsed : Visibility.Visible;

            WebView2 webView = _browser.WebView;
            // A shared browser still shown by another view item of the instance moves here.
            if (webView.Parent is Border previousHost)
            {
                // A WPF element can have only one logical parent, so it must leave its old Border
                // before browserHost can take it.
                previousHost.Child = null;
            }

            browserHost.Child = webView;
            // ZoomLevel is a percentage: 125 gives a ZoomFactor of 1.25.
            webView.ZoomFactor = _manager.ZoomLevel / 100d;
            webView.NavigationStarting += OnNavigationStarting;
            webView.NavigationCompleted += OnNavigationCompleted;
            webView.SourceChanged += OnSourceChanged;
            // Shows the address of a reused browser right away, before the next SourceChanged.
            addressBox.Text = webView.Source != null ? webView.Source.AbsoluteUri : string.Empty;

            // StartBrowser is async void, so Init returns before the core has started.
            StartBrowser(webView);
        }

        public override void Close()
        {
            // Ended first, so any callback that arrives during the teardown below is ignored.
            _ownership.End();
            BrowserInstance browser = _browser;
            // Cleared before unhooking, so a toolbar click from here on does nothing in Run.
            _browser = null;
            if (browser == null)
            {
                return;
            }

            WebView2 webView = browser.WebView;
            webView.NavigationStarting -= OnNavigationStarting;
            webView.NavigationCompleted -= OnNavigationCompleted;
            webView.SourceChanged -= OnSourceChanged;
            // The handler is added only in StartBrowser once the core exists; before that there is
            // nothing to remove.
            if (webView.CoreWebView2 != null)
            {
                webView.CoreWebView2.PermissionRequested -= OnPermissionRequested;
            }

            // Another view item of the same instance may already have taken the view in its Init;
            // only a view still hosted here is detached.
            if (browserHost.Child == webView)
            {
                browserHost.Child = null;
            }

            Guid instanceId = _instanceId;
            // Both settings are read now, before the continuation runs.
            bool reclaim = !_manager.AllowBackgroundBrowser;
            // With the clearing turned off, the completed task lets the continuation run without
            // waiting.
            Task cleared = _manager.ClearBrowsingDataOnExit ? browser.ClearBrowsingDataAsync() : Task.CompletedTask;
            // Released once the data is cleared, so a reclaim cannot dispose the browser half-way.
            cleared.ContinueWith(_ =>
            {
                // ContinueWith runs whether the clearing succeeded or failed, so the reference is
                // released either way, on the UI context captured when Close ran.
                BrowserManager.ReleaseReference(instanceId);
                if (reclaim)
                {
                    BrowserManager.ReclaimBrowser(instanceId);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>Applies the settings that need the started browser.</summary>
        private async void StartBrowser(WebView2 webView)
        {
            // A separate token: if Close runs during the await, the settings below are not applied
            // to a browser this control no longer holds.
            long token = _ownership.Capture();
            try
            {
                // A failure is only logged; the browser then stays without the settings below.
                await webView.EnsureCoreWebView2Async();
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionHandler(nameof(WebContentViewItemWpfUserControl), ex);
                return;
            }

            if (!_ownership.IsCurrent(token))
            {
                return;
            }

            CoreWebView2 core = webView.CoreWebView2;
            core.Settings.AreDevToolsEnabled = _manager.EnableDevTools;
            // Without audio notifications the site plays no sound either.
            core.IsMuted = _manager.MuteAudio || !_manager.AllowAudioNotifications;
            // Removed again in Close.
            core.PermissionRequested += OnPermissionRequested;
        }

        private void SetUpButton(Button button, BrowserAction action, string toolTip)
        {
            button.Tag = action;
            button.ToolTip = toolTip;
            button.Click += OnToolbarButtonClick;
        }

        private void OnToolbarButtonClick(object sender, RoutedEventArgs e)
        {
            // The address is null because only NavigateTo uses it, and that action comes from the
            // address box.
            Run((BrowserAction)((Button)sender).Tag, null);
        }

        private void Run(BrowserAction action, Uri address)
        {
            if (_browser == null)
            {
                return;
            }

            WebView2 webView = _browser.WebView;
            switch (action)
            {
                case BrowserAction.NavigateBack:
                    // GoBack and GoForward run only when there is history in that direction.
                    if (webView.CanGoBack) webView.GoBack();
                    break;
                case BrowserAction.NavigateForward:
                    if (webView.CanGoForward) webView.GoForward();
                    break;
                case BrowserAction.NavigateHome:
                    _browser.Navigate(WebContentConfiguration.CreateNavigationUri(_manager.HomeAddress));
                    break;
                case BrowserAction.NavigateTo:
                    _browser.Navigate(address);
                    break;
                case BrowserAction.Refresh:
                    // Before the core has started, Refresh and Print do nothing.
                    webView.CoreWebView2?.Reload();
                    break;
                case BrowserAction.Print:
                    webView.CoreWebView2?.ShowPrintUI();
                    break;
            }
        }

        private void OnAddressKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            // Marks the Enter as handled so other handlers do not act on it.
            e.Handled = true;
            string entry = addressBox.Text;
            // A repeat is the normalized entry equal to the address still loading, for example
            // Enter pressed twice before the first load completes.
            bool isRepeat = _loadingAddress != null &&
                string.Equals(WebContentConfiguration.NormalizeOptionalAddress(entry), _loadingAddress, StringComparison.Ordinal);

            Uri address;
            AddressEntryOutcome outcome = _addressBar.HandleEnter(entry, isRepeat, out address);
            // An ignored repeat leaves the warning as it was.
            if (outcome == AddressEntryOutcome.IgnoredRepeat)
            {
                return;
            }

            if (outcome == AddressEntryOutcome.Accepted)
            {
                Run(BrowserAction.NavigateTo, address);
            }

            // Every outcome apart from an ignored repeat refreshes the warning, including a
            // rejected entry that does not navigate.
            addressWarning.Text = _addressBar.WarningMessage;
            addressWarning.Visibility = _addressBar.IsWarningActive ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnAddressTextChanged(object sender, TextChangedEventArgs e)
        {
            // The placeholder shows only while the box is empty.
            addressPlaceholder.Visibility = string.IsNullOrEmpty(addressBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (_ownership.IsCurrent(_eventToken))
            {
                _loadingAddress = e.Uri;
            }
        }

        private void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (_ownership.IsCurrent(_eventToken))
            {
                // Cleared on every completion, successful or not, so a later Enter on the same
                // address is no longer a repeat.
                _loadingAddress = null;
            }
        }

        /// <summary>Each committed navigation: shown in the box, recorded for the session, remembered when asked.</summary>
        private void OnSourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            // Read through _browser, which is null after Close, and checked together with the
            // token.
            Uri source = _browser?.WebView.Source;
            if (!_ownership.IsCurrent(_eventToken) || source == null)
            {
                return;
            }

            addressBox.Text = source.AbsoluteUri;
            // Recorded with the definition fingerprint, so Init's TryGetRecordedUrl can match it
            // against the current definition.
            WorkspaceSessionState.Record(_instanceId, _manager.DefinitionFingerprint, source.AbsoluteUri);
            if (_manager.RememberLastAddress)
            {
                _manager.SaveLastAddress(source.AbsoluteUri);
            }
        }

        private void OnPermissionRequested(object sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            // Only the notifications permission is denied, and only when audio notifications are
            // off; other requests are left unchanged.
            if (_ownership.IsCurrent(_eventToken) && !_manager.AllowAudioNotifications &&
                e.PermissionKind == CoreWebView2PermissionKind.Notifications)
            {
                e.State = CoreWebView2PermissionState.Deny;
            }
        }
    }
}
