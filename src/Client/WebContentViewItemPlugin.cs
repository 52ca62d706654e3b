using System;
using System.Drawing;
using VideoOS.Platform.Client;

namespace WebContent.Client
{
    /// <summary>
    /// The Web Content view item: a browser showing a workspace's page. <see cref="WebContentWorkSpacePlugin"/>
    /// puts one into slot 0 of its tab.
    /// </summary>
    public class WebContentViewItemPlugin : ViewItemPlugin
    {
        private static readonly Guid PluginId = new Guid(Resources.ViewItemPluginId);

        public override Guid Id => PluginId;

        public override string Name => Resources.PluginName;

        public override Image Icon => Resources.WebContentIcon;

        public override ViewItemManager GenerateViewItemManager() => new WebContentViewItemManager();
    }
}
