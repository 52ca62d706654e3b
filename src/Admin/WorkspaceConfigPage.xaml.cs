using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace WebContent.Admin
{
    /// <summary>
    /// UserControl page shown in the Management Client for editing a WebContent workspace item.
    /// </summary>
    /// <remarks>
    /// Raises <see cref="ConfigurationChanged"/> whenever one of the form's own controls is edited.
    /// </remarks>
    /// <seealso cref="WorkspaceItemManager"/>
    public partial class WorkspaceConfigPage : UserControl
    {
        /// <summary>
        /// Guards against feedback between the zoom text box and slider: each handler sets it
        /// before writing the other control, so the resulting change event does not write back and
        /// loop.
        /// </summary>
        bool _syncingZoom;

        /// <summary>
        /// Raised when the user changes any value on the page.
        /// </summary>
        internal event EventHandler ConfigurationChanged;

        /// <summary>
        /// Initializes a new page and applies the language-specific UI strings.
        /// </summary>
        public WorkspaceConfigPage()
        {
            InitializeComponent();

            // Apply UI strings programmatically
            lblZoomLevel.Text = Strings.ZoomLevelLabel + ":";
            chkHideToolbar.Content = Strings.HideToolbarLabel;
            chkHideAddress.Content = Strings.HideAddressLabel;
            chkRememberLastAddress.Content = Strings.RememberLastAddressLabel;
            chkAllowBackgroundBrowser.Content = Strings.AllowBackgroundBrowserLabel;
            chkAllowAudioNotifications.Content = Strings.AllowAudioNotificationsLabel;
            chkMuteAudio.Content = Strings.MuteAudioLabel;
            chkClearBrowsingDataOnExit.Content = Strings.ClearBrowsingDataOnExitLabel;
            chkIsolateBrowserInstances.Content = Strings.IsolateBrowserInstancesLabel;
            chkEnableDevTools.Content = Strings.EnableDevToolsLabel;
        }

        /// <summary>
        /// Gets or sets the workspace name shown in the text box.
        /// </summary>
        public string WorkspaceName
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        /// <summary>
        /// Gets or sets the configured home address.
        /// </summary>
        public string HomeAddress
        {
            get { return txtHomeAddress.Text; }
            set { txtHomeAddress.Text = value; }
        }

        /// <summary>
        /// Gets or sets the configured address. This property is a backwards compatible alias for <see cref="HomeAddress"/>.
        /// </summary>
        public string Address
        {
            get { return HomeAddress; }
            set { HomeAddress = value; }
        }

        /// <summary>
        /// Gets or sets whether the most recently visited address should be restored when the workspace opens.
        /// </summary>
        public bool RememberLastAddress
        {
            get { return chkRememberLastAddress.IsChecked == true; }
            set { chkRememberLastAddress.IsChecked = value; }
        }

        /// <summary>
        /// Gets or sets whether the built-in toolbar is hidden.
        /// </summary>
        public bool HideToolbar
        {
            get { return chkHideToolbar.IsChecked == true; }
            set { chkHideToolbar.IsChecked = value; }
        }

        /// <summary>
        /// Gets or sets whether only the address entry is hidden while keeping the built-in Back, Forward and Refresh controls visible.
        /// </summary>
        public bool HideAddress
        {
            get { return chkHideAddress.IsChecked == true; }
            set { chkHideAddress.IsChecked = value; }
        }

        /// <summary>
        /// Gets or sets the initial web-page zoom factor in percent.
        /// </summary>
        /// <value>Setting the value clamps it to the supported range and updates the slider. An entry that is not a whole number reads as 100.</value>
        public double ZoomLevel
        {
            get
            {
                double value;
                // Only whole numbers in invariant culture are accepted, so "150" parses but
                // "150.5" or "1,5" reads as 100; the text is not clamped here, so "900" returns
                // 900 until a caller clamps it.
                if (!double.TryParse(txtZoomLevel.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                {
                    return WebContentConfiguration.DefaultZoomLevel;
                }

                return value;
            }
            set
            {
                // The text box always shows the clamped value, so a value outside the supported
                // range never reaches the form.
                double clamped = WebContentConfiguration.ClampZoomLevel(value);
                _syncingZoom = true;
                txtZoomLevel.Text = clamped.ToString("F0", CultureInfo.InvariantCulture);
                // Writing the slider only on a real difference avoids a needless ValueChanged;
                // "F0" rounds, so 99.6 shows as "100".
                if (Math.Abs(zoomSlider.Value - clamped) > 0.01)
                {
                    zoomSlider.Value = clamped;
                }
                // Reset after both writes; the text and slider changes raised while it is set
                // still call OnUserChanged, so setting ZoomLevel from code also raises
                // ConfigurationChanged.
                _syncingZoom = false;
            }
        }

        /// <summary>
        /// Gets or sets whether browsing data is cleared when Management Client closes.
        /// </summary>
        public bool ClearBrowsingDataOnExit
        {
            get { return chkClearBrowsingDataOnExit.IsChecked == true; }
            set { chkClearBrowsingDataOnExit.IsChecked = value; }
        }

        /// <summary>
        /// Gets or sets whether the browser continues running while hidden.
        /// </summary>
        public bool AllowBackgroundBrowser
        {
            get { return chkAllowBackgroundBrowser.IsChecked == true; }
            set { chkAllowBackgroundBrowser.IsChecked = value; }
        }

        /// <summary>
        /// Gets or sets whether audio can be played by websites.
        /// </summary>
        public bool AllowAudioNotifications
        {
            get { return chkAllowAudioNotifications.IsChecked == true; }
            set { chkAllowAudioNotifications.IsChecked = value; }
        }

        /// <summary>
        /// Gets or sets whether browser audio is muted.
        /// </summary>
        public bool MuteAudio
        {
            get { return chkMuteAudio.IsChecked == true; }
            set { chkMuteAudio.IsChecked = value; }
        }

        /// <summary>
        /// Gets or sets whether the workspace uses a separate browser profile instance.
        /// </summary>
        public bool IsolateBrowserInstances
        {
            get { return chkIsolateBrowserInstances.IsChecked == true; }
            set { chkIsolateBrowserInstances.IsChecked = value; }
        }

        /// <summary>
        /// Gets or sets whether Web Developer Tools are available to operators.
        /// </summary>
        public bool EnableDevTools
        {
            get { return chkEnableDevTools.IsChecked == true; }
            set { chkEnableDevTools.IsChecked = value; }
        }

        /// <summary>
        /// Resets the page to defaults for a new workspace and hides any configuration-error banner.
        /// </summary>
        /// <remarks>Default state: the name starts as <em>New Workspace</em>, the address is empty, background browsing and audio are allowed, all other checkboxes are unchecked and zoom is 100 percent.</remarks>
        public void ClearUserControl()
        {
            // These writes fire the controls' change handlers, so resetting the page raises
            // ConfigurationChanged as well.
            txtName.Text = "New Workspace";
            txtHomeAddress.Text = string.Empty;
            chkRememberLastAddress.IsChecked = false;
            chkHideToolbar.IsChecked = false;
            chkHideAddress.IsChecked = false;
            ZoomLevel = WebContentConfiguration.DefaultZoomLevel;
            chkClearBrowsingDataOnExit.IsChecked = false;
            chkAllowBackgroundBrowser.IsChecked = true;
            chkAllowAudioNotifications.IsChecked = true;
            chkMuteAudio.IsChecked = false;
            chkIsolateBrowserInstances.IsChecked = false;
            chkEnableDevTools.IsChecked = false;
            configError.Visibility = Visibility.Collapsed;
            // Set directly because the toolbar box is now unchecked; a value left by an earlier
            // workspace would otherwise stay.
            chkHideAddress.IsEnabled = true;
        }

        /// <summary>
        /// Enables or disables dependent option editors from the current form state.
        /// </summary>
        public void FillContent()
        {
            // Call after HideToolbar is set from code; the address option only applies while the
            // toolbar is shown.
            chkHideAddress.IsEnabled = chkHideToolbar.IsChecked != true;
        }

        /// <summary>
        /// Shows the configuration-error banner with the given text.
        /// </summary>
        /// <param name="bannerText">Text shown in the banner. <see cref="ClearConfigurationError"/> hides the banner again.</param>
        public void ShowConfigurationError(string bannerText)
        {
            configErrorText.Text = bannerText;
            configError.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the configuration-error banner.
        /// </summary>
        public void ClearConfigurationError()
        {
            configError.Visibility = Visibility.Collapsed;
        }

        void OnUserChanged(object sender, RoutedEventArgs e)
        {
            EventHandler handler = ConfigurationChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        void OnHideToolbarChanged(object sender, RoutedEventArgs e)
        {
            // Run before the uncheck below so the address box is disabled whenever the toolbar is
            // hidden.
            chkHideAddress.IsEnabled = chkHideToolbar.IsChecked != true;

            if (chkHideToolbar.IsChecked == true && chkHideAddress.IsChecked == true)
            {
                // Hiding the entire toolbar also clears the address-only option.
                chkHideAddress.IsChecked = false;
            }

            OnUserChanged(sender, e);
        }

        void OnZoomLevelTextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check covers TextChanged raised during InitializeComponent, before the
            // slider field is assigned.
            if (!_syncingZoom && zoomSlider != null)
            {
                double value;
                // Text that does not parse leaves the slider where it is; the typed value is still
                // kept and reported as a change.
                if (double.TryParse(txtZoomLevel.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                {
                    _syncingZoom = true;
                    // Clamped so that typing "1000" moves the slider to 500 while the text stays
                    // "1000" until ZoomLevel is set.
                    zoomSlider.Value = WebContentConfiguration.ClampZoomLevel(value);
                    _syncingZoom = false;
                }
            }
            OnUserChanged(sender, e);
        }

        void OnZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's initial Value="100" can raise ValueChanged during InitializeComponent,
            // before txtZoomLevel exists.
            if (!_syncingZoom && txtZoomLevel != null)
            {
                _syncingZoom = true;
                txtZoomLevel.Text = e.NewValue.ToString("F0", CultureInfo.InvariantCulture);
                _syncingZoom = false;
            }
            OnUserChanged(sender, e);
        }
    }
}
