// Stand-in for the hosts' VideoOS.Platform SDK: what a host reads of a plug-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;

namespace VideoOS.Platform
{
    public abstract class PluginDefinition
    {
        public abstract Guid Id { get; }

        public abstract string Name { get; }

        public abstract string Manufacturer { get; }

        public abstract string VersionString { get; }

        public abstract Image Icon { get; }

        /// <summary>Called by the host once, before it reads the lists below.</summary>
        public abstract void Init();

        public abstract void Close();

        /// <summary>Management Client: the item kinds the plug-in adds to the tree.</summary>
        public abstract List<ItemNode> ItemNodes { get; }

        /// <summary>Management Client: the page shown for the plug-in's own tree node.</summary>
        public abstract UserControl GenerateUserControl();

        /// <summary>Smart Client: the view items the plug-in offers.</summary>
        public abstract List<ViewItemPlugin> ViewItemPlugins { get; }

        /// <summary>Smart Client: the tabs the plug-in adds.</summary>
        public abstract List<WorkSpacePlugin> WorkSpacePlugins { get; }
    }
}
