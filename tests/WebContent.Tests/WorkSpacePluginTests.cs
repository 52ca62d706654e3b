/*
 * Tests how a single tab reacts to Smart Client messages. The constructor builds a tab from
 * WorkspaceProperties.Build for a new workspace id and initialises it, and Dispose closes it so
 * its receivers do not outlive the test. Show and ChangeState send the shown-workspace and
 * workspace-state messages the tab listens to. Each test then reads the view item at index 0 to
 * see whether the tab kept it, replaced it or re-created it.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using WebContent.Client;
using Xunit;

namespace WebContent.Tests
{
    /// <summary>How a tab keeps its Web Content view item in step with its workspace.</summary>
    public class WorkSpacePluginTests : IDisposable
    {
        /// <summary>
        /// A new id per test, so messages about one test's workspace never match a tab from another
        /// test.
        /// </summary>
        private readonly Guid _workspaceId = Guid.NewGuid();
        private readonly WebContentWorkSpacePlugin _tab;

        public WorkSpacePluginTests()
        {
            Dictionary<string, string> properties = WorkspaceProperties.Build(_workspaceId, "Tab",
                new Dictionary<string, string> { ["HomeAddress"] = "https://example.com/" }, Strings.HomeAddress);
            _tab = new WebContentWorkSpacePlugin(_workspaceId, "Tab", properties);
            _tab.Init();
        }

        public void Dispose()
        {
            _tab.Close();
        }

        private static void Show(Guid workspaceId)
        {
            // Only ObjectId is set on the shown item, so the tab must recognise its own workspace
            // by that id alone.
            var item = new Item(new FQID(Configuration.Instance.ServerFQID.ServerId) { ObjectId = workspaceId }, "Shown");
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.ShownWorkSpaceChangedIndication) { Data = item });
        }

        private static void ChangeState(WorkSpaceState state)
        {
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.WorkSpaceStateChangedIndication) { Data = state });
        }

        [Fact]
        public void ACurrentViewItemIsKept()
        {
            Item viewItem = _tab.ViewAndLayoutItem.GetViewItem(0);

            Show(_workspaceId);

            Assert.Same(viewItem, _tab.ViewAndLayoutItem.GetViewItem(0));
        }

        [Theory]
        [InlineData(WorkspaceViewItemSync.WorkspaceIdKey)]
        [InlineData(WorkspaceViewItemSync.FingerprintKey)]
        public void AStaleOrForeignViewItemIsProvisionedAgain(string changedKey)
        {
            Item viewItem = _tab.ViewAndLayoutItem.GetViewItem(0);
            string published = viewItem.Properties[changedKey];
            // A random GUID in WorkspaceIdKey makes the view item belong to another workspace, and
            // a random GUID in FingerprintKey makes it stale for this one. Either way, showing the
            // workspace must replace it.
            viewItem.Properties[changedKey] = Guid.NewGuid().ToString();

            Show(_workspaceId);

            Item provisioned = _tab.ViewAndLayoutItem.GetViewItem(0);
            Assert.NotSame(viewItem, provisioned);
            // The replacement carries the tab's own published value again and is registered in
            // WorkspaceInstanceProperties.
            Assert.Equal(published, provisioned.Properties[changedKey]);
            Assert.True(WorkspaceInstanceProperties.TryGet(provisioned.FQID.ObjectId, out _));
        }

        [Fact]
        public void OnlyShowingThisWorkspaceOrItsReturnToNormalProvisionsAgain()
        {
            // Emptying the slot makes any later provisioning visible as a non-null view item.
            _tab.ViewAndLayoutItem.RemoveChild(_tab.ViewAndLayoutItem.GetViewItem(0));

            Show(Guid.NewGuid());
            // A return to Normal while another workspace is shown must not provision anything.
            ChangeState(WorkSpaceState.Normal);
            Assert.Null(_tab.ViewAndLayoutItem.GetViewItem(0));

            Show(_workspaceId);
            _tab.ViewAndLayoutItem.RemoveChild(_tab.ViewAndLayoutItem.GetViewItem(0));
            // Setup does not provision. Only the later Normal, with this workspace shown last,
            // refills the slot.
            ChangeState(WorkSpaceState.Setup);
            Assert.Null(_tab.ViewAndLayoutItem.GetViewItem(0));

            ChangeState(WorkSpaceState.Normal);
            Assert.NotNull(_tab.ViewAndLayoutItem.GetViewItem(0));
        }
    }
}
