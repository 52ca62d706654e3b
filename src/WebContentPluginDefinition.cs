using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;
using WebContent.Admin;
using WebContent.Client;

namespace WebContent
{
    /// <summary>
    /// The plug-in's entry point for both hosts: the Workspace item kind for the Management Client,
    /// and the Web Content view item and one tab per Workspace item for the Smart Client.
    /// </summary>
    public class WebContentPluginDefinition : PluginDefinition
    {
        internal static readonly Guid PluginId = new Guid(Resources.PluginId);
        internal static readonly Guid WorkspaceKind = new Guid("5f0c2e7a-8b3d-4e51-a6c9-2d47b18e903f");

        private List<ItemNode> _itemNodes = new List<ItemNode>();
        private List<ViewItemPlugin> _viewItemPlugins = new List<ViewItemPlugin>();

        public override Guid Id => PluginId;

        public override string Name => Resources.PluginName;

        public override string Manufacturer => Resources.PluginCompany;

        public override string VersionString => ThisAssembly.AssemblyFileVersion;

        public override Image Icon => Resources.WebContentIcon;

        public override void Init()
        {
            _itemNodes = new List<ItemNode>
            {
                new ItemNode(WorkspaceKind, "Workspace", "Workspaces", Resources.WebContentIcon, new WorkspaceItemManager(WorkspaceKind))
            };
            _viewItemPlugins = new List<ViewItemPlugin> { new WebContentViewItemPlugin() };
        }

        public override void Close()
        {
            _itemNodes.Clear();
            _viewItemPlugins.Clear();
        }

        public override List<ItemNode> ItemNodes => _itemNodes;

        public override UserControl GenerateUserControl() => new RootNodeUserControl();

        public override List<ViewItemPlugin> ViewItemPlugins => _viewItemPlugins;

        /// <summary>One tab per Workspace item the logged-in user may view, read anew on each call.</summary>
        public override List<WorkSpacePlugin> WorkSpacePlugins =>
            new WorkspacePluginFactory().CreateWorkSpacePlugins(WorkspaceItemManager.GetWorkspaces()).ToList();
    }
}
