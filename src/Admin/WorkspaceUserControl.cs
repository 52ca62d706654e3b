namespace WebContent.Admin
{
    using System;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using VideoOS.Platform;
    using VideoOS.Platform.Admin;

    /// <summary>
    /// Management Client details user control hosting the web-based workspace settings page.
    /// </summary>
    /// <remarks>
    /// The WPF page and WinForms host are disposed with this control.
    /// </remarks>
    public class WorkspaceUserControl : UserControl
    {
        private readonly WorkspaceConfigPage _page;
        private readonly ElementHost _host;

        /// <summary>
        /// Creates the hosted WPF workspace configuration page.
        /// </summary>
        public WorkspaceUserControl()
        {
            Dock = DockStyle.Fill;
            _page = new WorkspaceConfigPage();
            // Forwards page edits to the host as ConfigurationChangedByUser; the handler is
            // detached again in Dispose.
            _page.ConfigurationChanged += OnPageChanged;
            _host = new ElementHost { Dock = DockStyle.Fill, Child = _page, TabStop = false };
            Controls.Add(_host);
        }

        #region Settings

        /// <summary>Gets or sets the operator-facing workspace name.</summary>
        public string WorkspaceName { get => _page.WorkspaceName; set => _page.WorkspaceName = value; }

        /// <summary>Gets or sets the home URL/path.</summary>
        public string HomeAddress { get => _page.HomeAddress; set => _page.HomeAddress = value; }

        /// <summary>Gets or sets the home address through the alias accessor.</summary>
        public string Address { get => HomeAddress; set => HomeAddress = value; }

        /// <summary>Gets or sets whether the last visited address is remembered.</summary>
        public bool RememberLastAddress { get => _page.RememberLastAddress; set => _page.RememberLastAddress = value; }

        /// <summary>Gets or sets whether the navigation toolbar is hidden.</summary>
        public bool HideToolbar { get => _page.HideToolbar; set => _page.HideToolbar = value; }

        /// <summary>Gets or sets whether the address field is hidden.</summary>
        public bool HideAddress { get => _page.HideAddress; set => _page.HideAddress = value; }

        /// <summary>Gets or sets the configured web-content zoom level.</summary>
        public double ZoomLevel { get => _page.ZoomLevel; set => _page.ZoomLevel = value; }

        /// <summary>Gets or sets whether browsing data should be cleared on exit.</summary>
        public bool ClearBrowsingDataOnExit { get => _page.ClearBrowsingDataOnExit; set => _page.ClearBrowsingDataOnExit = value; }

        /// <summary>Gets or sets whether the browser may keep running in the background.</summary>
        public bool AllowBackgroundBrowser { get => _page.AllowBackgroundBrowser; set => _page.AllowBackgroundBrowser = value; }

        /// <summary>Gets or sets whether audio notifications are permitted.</summary>
        public bool AllowAudioNotifications { get => _page.AllowAudioNotifications; set => _page.AllowAudioNotifications = value; }

        /// <summary>Gets or sets the mute policy for this workspace.</summary>
        public bool MuteAudio { get => _page.MuteAudio; set => _page.MuteAudio = value; }

        /// <summary>Gets or sets whether browser instances are isolated from each other.</summary>
        public bool IsolateBrowserInstances { get => _page.IsolateBrowserInstances; set => _page.IsolateBrowserInstances = value; }

        /// <summary>Gets or sets whether DevTools access is permitted.</summary>
        public bool EnableDevTools { get => _page.EnableDevTools; set => _page.EnableDevTools = value; }

        #endregion

        #region Interface: internal (host)

        /// <summary>
        /// Raised for page edits and for the deferred signals below, always with this control as
        /// sender and empty args.
        /// </summary>
        internal event EventHandler ConfigurationChangedByUser;

        internal void ClearUserControl() => _page.ClearUserControl();

        internal void FillContent() => _page.FillContent();

        /// <summary>Shows a load-defect banner and raises a deferred change notification.</summary>
        internal void SignalLoadDefect(string bannerText)
        {
            _page.ShowConfigurationError(bannerText);
            // The notification is deferred so the host gets it after the current load step
            // finishes, not while it is still filling the control.
            RaiseDeferredUserChange();
        }

        /// <summary>Clears the load-defect banner and raises a deferred change notification.</summary>
        internal void SignalUnfinishedNewItem()
        {
            // An unfinished new item shows no banner but still reports a change, the same as a
            // load defect does.
            _page.ClearConfigurationError();
            RaiseDeferredUserChange();
        }

        /// <summary>Clears any visible load-defect banner.</summary>
        internal void ClearConfigurationError() => _page.ClearConfigurationError();

        #endregion

        #region Internal.Members

        private void OnPageChanged(object sender, EventArgs e) => ConfigurationChangedByUser?.Invoke(this, EventArgs.Empty);

        // Raises the change notification on a later message-loop turn.
        private void RaiseDeferredUserChange()
        {
            // BeginInvoke needs a window handle; without one it would throw, so the call waits for
            // HandleCreated instead.
            if (IsHandleCreated)
            {
                // Queued on the message loop rather than invoked directly, so subscribers run on
                // the UI thread after the caller returns.
                BeginInvoke((MethodInvoker)(() => OnPageChanged(this, EventArgs.Empty)));
                return;
            }

            // Each call before the handle exists adds another subscription, so several early
            // signals yield several notifications once the handle appears.
            HandleCreated += DeferredUserChangeOnce;
        }

        private void DeferredUserChangeOnce(object sender, EventArgs e)
        {
            // Unsubscribes first so a recreated handle does not raise the change again.
            HandleCreated -= DeferredUserChangeOnce;
            BeginInvoke((MethodInvoker)(() => OnPageChanged(this, EventArgs.Empty)));
        }

        // Releases the page event subscription and the WPF host.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching the page event means a late page change cannot reach a disposed
                // control.
                if (_page != null)
                    _page.ConfigurationChanged -= OnPageChanged;
                _host?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
