using System.Windows.Controls;

namespace WebContent.Admin
{
    /// <summary>
    /// Overview shown by <see cref="WorkspaceOverviewUserControl"/>: the company logo and the plug-in name.
    /// </summary>
    public partial class WorkspaceOverviewPage : UserControl
    {
        public WorkspaceOverviewPage()
        {
            InitializeComponent();
            companyLogo.Source = ResourceLoader.CompanyLogoSource;
            pluginName.Text = WebContent.Resources.PluginName;
        }
    }
}
