/*
 * Drives WebContentPluginDefinition the way a host would. It checks that the item node creates,
 * lists and deletes workspace items and asks for a tree refresh. It checks that only named
 * workspaces the user may view become Smart Client tabs, with a notification on a tab whose JSON
 * is malformed. It also checks that a tab's Init provisions its view item and that Close stops it
 * reacting to later messages. xUnit builds a new instance for each test, so each test gets a fresh
 * definition, initialised after the shared StandInServer has been cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using WebContent.Client;
using Xunit;

namespace WebContent.Tests
{
    /// <summary>The jobs the hosts run through the plug-in definition.</summary>
    public class PluginDefinitionTests
    {
        /// <summary>
        /// A new definition per test instance, so Init in the constructor never sees state left by
        /// an earlier test's definition.
        /// </summary>
        private readonly WebContentPluginDefinition _definition = new WebContentPluginDefinition();

        public PluginDefinitionTests()
        {
            // Clearing before Init means each test starts with no saved workspaces and sees only
            // the workspaces it saves itself.
            StandInServer.Instance.Clear();
            _definition.Init();
        }

        [Fact]
        public void ItemNodeCreatesListsAndDeletesWorkspaceItems()
        {
            ItemManager manager = _definition.ItemNodes.Single().ItemManager;
            var refreshedKinds = new List<object>();
            // Records the Data of every ApplicationRefreshTreeViewCommand sent while the item
            // manager works, so the test can count the refreshes and check what they carried.
            object registration = EnvironmentManager.Instance.RegisterReceiver((message, sender, related) =>
            {
                refreshedKinds.Add(message.Data);
                return null;
            }, new MessageIdFilter(MessageId.System.ApplicationRefreshTreeViewCommand));

            Item created = manager.CreateItem(null, null);
            Item listed = manager.GetItems().Single();
            manager.DeleteItem(listed);
            // Unregistering before the asserts means a failing assertion cannot leave the receiver
            // attached to the shared EnvironmentManager.
            EnvironmentManager.Instance.UnRegisterReceiver(registration);

            Assert.Equal(created.FQID.ObjectId, listed.FQID.ObjectId);
            Assert.Equal(WorkspaceConfiguration.NewWorkspacePlaceholderName, listed.Name);
            // A freshly created item is only a placeholder, so it counts as an unfinished new
            // workspace until it is configured.
            Assert.True(WorkspaceConfiguration.IsUnfinishedNewWorkspace(listed.Name, listed.Properties));
            Assert.Empty(manager.GetItems());
            Assert.Null(manager.GetItem(created.FQID));
            // Exactly two refreshes are expected across the create and the delete, and each
            // carries WorkspaceKind as its data.
            Assert.Equal(new object[] { WebContentPluginDefinition.WorkspaceKind, WebContentPluginDefinition.WorkspaceKind }, refreshedKinds);
        }

        [Fact]
        public void WorkspaceTabsAreTheNamedWorkspacesTheUserMayViewAndABrokenOneIsFlagged()
        {
            // The blank name " " and the View-denied workspace must both be filtered out, while
            // the malformed JSON under WorkspaceConfigKey still yields a tab.
            StandIn.SaveWorkspace("Good", new Dictionary<string, string> { ["HomeAddress"] = "https://example.com" });
            StandIn.SaveWorkspace("Broken", new Dictionary<string, string> { [WorkspaceConfiguration.WorkspaceConfigKey] = "{not json" });
            StandIn.SaveWorkspace(" ", new Dictionary<string, string> { ["HomeAddress"] = "https://example.com" });
            Item denied = StandIn.SaveWorkspace("Denied", new Dictionary<string, string> { ["HomeAddress"] = "https://example.com" });
            StandInServer.Instance.Deny(denied.FQID.ObjectId, WorkspacePermission.View);

            List<WorkSpacePlugin> tabs = _definition.WorkSpacePlugins;
            tabs.ForEach(tab => tab.Init());
            // Notifications are read after Close, so the config-error flag must outlast closing
            // the tab.
            tabs.ForEach(tab => tab.Close());

            // Tabs keep the order in which the workspaces were saved.
            Assert.Equal(new[] { "Good", "Broken" }, tabs.Select(tab => tab.Name));
            Assert.Null(tabs.Single(tab => tab.Name == "Good").Notification);
            Assert.Equal(Strings.WorkspaceConfigErrorNotification, tabs.Single(tab => tab.Name == "Broken").Notification.Text);
        }

        [Fact]
        public void TabInitProvisionsItsViewItemAndCloseUnregistersItsReceivers()
        {
            Item workspace = StandIn.SaveWorkspace("Tab", new Dictionary<string, string> { ["HomeAddress"] = "example.com" });
            WorkSpacePlugin tab = _definition.WorkSpacePlugins.Single();

            tab.Init();
            Item viewItem = tab.ViewAndLayoutItem.GetViewItem(0);
            Assert.Equal(new Guid(Resources.ViewItemPluginId), tab.ViewAndLayoutItem.ViewItemId(0));
            Assert.Equal("https://example.com/", viewItem.Properties["HomeAddress"]);
            Assert.Equal(workspace.FQID.ObjectId.ToString(), viewItem.Properties[WorkspaceViewItemSync.WorkspaceIdKey]);
            // Init registers the instance properties under the view item's ObjectId, so they can
            // be looked up by that id.
            Assert.True(WorkspaceInstanceProperties.TryGet(viewItem.FQID.ObjectId, out _));

            tab.Close();
            // Removing the view item and then showing this workspace would make a live tab
            // provision a new one, so a null slot proves Close unregistered the receivers.
            tab.ViewAndLayoutItem.RemoveChild(viewItem);
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.ShownWorkSpaceChangedIndication) { Data = workspace });
            Assert.Null(tab.ViewAndLayoutItem.GetViewItem(0));
        }
    }
}
