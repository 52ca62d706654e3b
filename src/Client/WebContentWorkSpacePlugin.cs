using System;
using System.Collections.Generic;
using System.Drawing;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace WebContent.Client
{
    /// <summary>
    /// Provisions a Web Content tab in the XProtect Smart Client for a single Workspace item
    /// discovered by the WorkSpace ExtensionDefinition node.
    /// </summary>
    public class WebContentWorkSpacePlugin : WorkSpacePlugin
    {
        /// <summary>
        /// The item id that Id reports, and a key for the property snapshot in
        /// WorkspaceInstanceProperties.
        /// </summary>
        private readonly Guid _workspaceId;
        private readonly string _workspaceName;
        private readonly Dictionary<string, string> _workspaceProperties;
        private readonly Guid _instanceId;
        private readonly WorkspaceConfigError _configError;
        private readonly WorkSpaceNotification _configErrorNotification;

        /// <summary>
        /// Tokens from RegisterReceiver, kept so Close can unregister every receiver added in Init.
        /// </summary>
        private readonly List<object> _messageRegistrations = new List<object>();
        /// <summary>
        /// Set only by ShownWorkSpaceChangedReceiver; state-change messages are ignored while this
        /// is false.
        /// </summary>
        private bool _isCurrentWorkspace;

        internal WebContentWorkSpacePlugin(Guid workspaceId, string workspaceName, Dictionary<string, string> properties,
            WorkspaceConfigError configError = WorkspaceConfigError.None)
        {
            _workspaceId = workspaceId;
            _workspaceName = workspaceName;
            // A null map becomes empty, so later TryGetValue calls and the InstanceId write never
            // see null.
            _workspaceProperties = properties ?? new Dictionary<string, string>();
            _configError = configError;
            _configErrorNotification = BuildConfigErrorNotification(configError, workspaceName);

            // A missing or unparsable InstanceId falls back to the workspace id and is written
            // back, so the published map always holds a parseable InstanceId.
            if (!_workspaceProperties.TryGetValue("InstanceId", out string instanceId) || !Guid.TryParse(instanceId, out _instanceId))
            {
                _instanceId = _workspaceId;
                _workspaceProperties["InstanceId"] = _instanceId.ToString();
            }
        }

        public override Guid Id => _workspaceId;

        public override string Name => _workspaceName;

        public override bool IsSetupStateSupported => true;

        public override void Init()
        {
            // Registered under both ids so a lookup by either one finds the same snapshot;
            // Register stores a copy, so later edits to _workspaceProperties are not seen until it
            // runs again.
            WorkspaceInstanceProperties.Register(_instanceId, _workspaceProperties);
            WorkspaceInstanceProperties.Register(_workspaceId, _workspaceProperties);

            _workspaceProperties.TryGetValue("HomeAddress", out var homeAddress);
            EnvironmentManager.Instance.Log(false, nameof(WebContentWorkSpacePlugin),
                $"WebContent workspace '{_workspaceName}' published definition (InstanceId={_instanceId}, HomeAddress={homeAddress ?? "(none)"}).");

            // A faulty configuration still yields a tab; it only gets the warning notification.
            if (_configError != WorkspaceConfigError.None)
            {
                Notification = _configErrorNotification;
                EnvironmentManager.Instance.Log(true, nameof(WebContentWorkSpacePlugin),
                    $"Configuration error for workspace '{_workspaceName}' ({_workspaceId}): {WorkspaceConfigErrorText.Describe(_configError)} The tab stays visible with a WorkSpaceNotification.");
            }

            // A failure in LoadProperties is logged and Init goes on, so the layout and receivers
            // are still set up.
            try
            {
                LoadProperties(true);
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(true, nameof(WebContentWorkSpacePlugin),
                    $"Failed to load workspace properties for {_workspaceName} ({_workspaceId}): {ex.Message}");
            }

            ViewAndLayoutItem.Name = _workspaceName;
            // A single view item covering the whole layout; slot 0 is the only one the other
            // methods read.
            ViewAndLayoutItem.Layout = new[] { new Rectangle(0, 0, 1000, 1000) };

            _messageRegistrations.Add(EnvironmentManager.Instance.RegisterReceiver(ShownWorkSpaceChangedReceiver,
                new MessageIdFilter(MessageId.SmartClient.ShownWorkSpaceChangedIndication)));
            _messageRegistrations.Add(EnvironmentManager.Instance.RegisterReceiver(WorkSpaceStateChangedReceiver,
                new MessageIdFilter(MessageId.SmartClient.WorkSpaceStateChangedIndication)));

            // Runs after the layout is set, because it reads and replaces the view item at slot 0.
            EnsureViewItemPresent();
        }

        /// <summary>
        /// Unregisters every receiver and clears the list, so a second Close does nothing.
        /// </summary>
        public override void Close()
        {
            foreach (object registration in _messageRegistrations)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(registration);
            }

            _messageRegistrations.Clear();
        }

        /// <summary>
        /// Records whether the shown workspace is this one; only then it sets the notification
        /// again and makes sure the view item is present.
        /// </summary>
        private object ShownWorkSpaceChangedReceiver(Message message, FQID sender, FQID related)
        {
            if (message.Data is Item item)
            {
                _isCurrentWorkspace = item.FQID.ObjectId == _workspaceId;
                if (_isCurrentWorkspace)
                {
                    Notification = _configErrorNotification;
                    EnsureViewItemPresent();
                }
            }
            else
            {
                // A message without an Item counts as another workspace being shown.
                _isCurrentWorkspace = false;
            }

            return null;
        }

        /// <summary>
        /// When this workspace goes back to Normal state, its notification and view item are
        /// checked again.
        /// </summary>
        private object WorkSpaceStateChangedReceiver(Message message, FQID sender, FQID related)
        {
            if (!_isCurrentWorkspace)
            {
                return null;
            }

            if (message.Data is WorkSpaceState state && state == WorkSpaceState.Normal)
            {
                Notification = _configErrorNotification;
                EnsureViewItemPresent();
            }

            return null;
        }

        private static readonly Guid WebContentViewItemPluginId = new Guid(Resources.ViewItemPluginId);

        /// <summary>
        /// A current view item is kept and only its FQID is registered; otherwise slot 0 is removed
        /// and filled again. The FQID is registered last, because the new child has a new id.
        /// </summary>
        private void EnsureViewItemPresent()
        {
            if (IsWebContentViewItemCurrent())
            {
                RegisterViewItemFqid();
                return;
            }

            RemoveWebContentViewItem();
            PopulateViewItem();
            RegisterViewItemFqid();
        }

        /// <summary>
        /// Makes <see cref="WorkspaceInstanceProperties"/> addressable by the view item's own FQID object id (the id the
        /// configuration plugin and workspace remarks use), so the view item's fallback lookup can return callback-backed
        /// properties even when it does not receive the publication-time <c>InstanceId</c>.
        /// </summary>
        private void RegisterViewItemFqid()
        {
            try
            {
                // A missing child or an empty id leaves the registry as it is.
                FQID childFqid = ViewAndLayoutItem.GetViewItem(0)?.FQID;
                if (childFqid != null && childFqid.ObjectId != Guid.Empty)
                {
                    WorkspaceInstanceProperties.Register(childFqid.ObjectId, _workspaceProperties);
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(true, nameof(WebContentWorkSpacePlugin),
                    $"Failed to register FQID mapping for workspace {_workspaceName} ({_workspaceId}): {ex.Message}");
            }
        }

        /// <summary>
        /// True when the persisted Workspace view item (a) is our Web Content view item plugin AND (b) was last authored by
        /// this exact workspace definition (<c>WorkspaceId</c> and <c>DefinitionFingerprint</c> in its persisted properties
        /// match the current snapshot). A false answer triggers re-provisioning, which keeps the view deterministic and
        /// COM-free: every sync path converges on the tab the current configuration asks for.
        /// ViewItemId/GetViewItem/Properties are COM-backed on the XProtect Smart Client and throw outside it;
        /// anything is treated as "not current" so the call falls through to re-provisioning.
        /// </summary>
        private bool IsWebContentViewItemCurrent()
        {
            try
            {
                // Another plugin at slot 0 counts as not current, so it gets replaced.
                if (ViewAndLayoutItem.ViewItemId(0) != WebContentViewItemPluginId)
                {
                    return false;
                }

                if (!_workspaceProperties.TryGetValue(WorkspaceViewItemSync.FingerprintKey, out var expectedFingerprint) ||
                    string.IsNullOrEmpty(expectedFingerprint))
                {
                    // No fingerprint to compare against (COM-free snapshot): the view item counts as current.
                    return true;
                }

                // An item that matches on plugin id but was written under another workspace id or
                // fingerprint is logged and provisioned again.
                if (WorkspaceViewItemSync.IsCurrent(ViewAndLayoutItem.GetViewItem(0)?.Properties, _workspaceId, expectedFingerprint))
                {
                    return true;
                }

                EnvironmentManager.Instance.Log(false, nameof(WebContentWorkSpacePlugin),
                    $"Persisted view item for workspace {_workspaceName} ({_workspaceId}) is stale or foreign; re-provisioning it from the current definition.");
                return false;
            }
            catch
            {
                return false;
            }
        }

        private void RemoveWebContentViewItem()
        {
            try
            {
                // Only our own view item plugin is removed; a child from another plugin stays in
                // place.
                if (ViewAndLayoutItem.ViewItemId(0) != WebContentViewItemPluginId)
                {
                    return;
                }

                if (ViewAndLayoutItem.GetViewItem(0) is Item child)
                {
                    ViewAndLayoutItem.RemoveChild(child);
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(true, nameof(WebContentWorkSpacePlugin),
                    $"Failed to remove stale view item from workspace {_workspaceName} ({_workspaceId}): {ex.Message}");
            }
        }

        /// <summary>
        /// Provisions the inner Web Content view item with the same workspace-scoped property seed the XProtect
        /// Smart Client passes when it instantiates a saved Workspace view item from workspace.dat, so the shared
        /// configuration plugin resolves the exact tab definition on first load.
        /// </summary>
        private void PopulateViewItem()
        {
            try
            {
                // The full property map is the seed, so it carries WorkspaceId, InstanceId and
                // DefinitionFingerprint for the IsCurrent check on the next sync.
                ViewAndLayoutItem.InsertViewItemPlugin(0, new WebContentViewItemPlugin(), _workspaceProperties);
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(true, nameof(WebContentWorkSpacePlugin),
                    $"Failed to populate workspace {_workspaceName} ({_workspaceId}): {ex.Message}");
            }
        }

        /// <summary>
        /// Returns null when there is no error, so assigning it to Notification clears any earlier
        /// warning.
        /// </summary>
        private static WorkSpaceNotification BuildConfigErrorNotification(WorkspaceConfigError configError, string workspaceName)
        {
            if (configError == WorkspaceConfigError.None)
            {
                return null;
            }

            return new WorkSpaceNotification(WorkSpaceNotification.SEVERITY_MEDIUM, 1,
                string.Format(Strings.WorkspaceConfigErrorNotification, workspaceName, WorkspaceConfigErrorText.Describe(configError)));
        }
    }
}
