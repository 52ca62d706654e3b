/*
 * Creates, loads, validates, saves and deletes WebContent workspace items through
 * Configuration.Instance, with one detail control kept in _userControl. GenerateDetailUserControl
 * creates that control. FillUserControl sets CurrentItem and fills the form from the item's JSON
 * definition when it has a first web-content entry, or otherwise from flat legacy properties.
 * ValidateAndSaveUserControl reads the form back, rejects an empty name or a bad home address,
 * writes both the flat properties and a freshly built JSON definition onto CurrentItem, saves it
 * and refreshes the tree. CreateItem saves a placeholder item at once, and the static helpers read
 * workspaces without needing a manager instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Messaging;
using System.Windows.Forms;

namespace WebContent.Admin
{
    /// <summary>
    /// VideoOS ItemManager implementation for WebContent workspace items.
    /// </summary>
    /// <remarks>
    /// Creates, fills, validates, saves and deletes workspace items and refreshes the Management Client tree after changes.
    /// </remarks>
    /// <seealso cref="WorkspaceConfigPage"/>
    public class WorkspaceItemManager : VideoOS.Platform.Admin.ItemManager
    {
        /// <summary>
        /// Kind passed in by the host; it is the data of the tree-refresh message and the kind used
        /// by GetItem, while GetItems and CreateItem use WebContentPluginDefinition.WorkspaceKind
        /// directly.
        /// </summary>
        private readonly Guid _kind;
        /// <summary>
        /// Null before GenerateDetailUserControl and after ReleaseUserControl, which is why nearly
        /// every use below is null-conditional.
        /// </summary>
        private WorkspaceUserControl _userControl;
        /// <summary>
        /// Unregistered and cleared in Close when it is set.
        /// </summary>
        private object _messageRegistrationObject;

        public WorkspaceItemManager(Guid kind)
        {
            _kind = kind;
        }

        public override void Init()
        {
            EnvironmentManager.Instance.Log(false, "WorkspaceItemManager", "Initializing WorkspaceItemManager.");

            // Turns on the environment's configuration-changed service once, when the manager is
            // initialized.
            EnvironmentManager.Instance.EnableConfigurationChangedService = true;
        }

        public override void Close()
        {
            EnvironmentManager.Instance.Log(false, "WorkspaceItemManager", "Closing WorkspaceItemManager.");

            // Setting the field to null after unregistering means a second Close skips the
            // unregister call.
            if (_messageRegistrationObject != null)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(_messageRegistrationObject);
                _messageRegistrationObject = null;
            }
        }

        private void RefreshTreeView()
        {
            // The message carries _kind as its Data, alongside the refresh-tree command id.
            EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(MessageId.System.ApplicationRefreshTreeViewCommand)
            {
                Data = _kind
            });
        }

        public static List<Item> GetWorkspaces()
        {
            // Swallows configuration errors; see TryGetWorkspaces.
            List<Item> workspaces;
            Exception error;
            // Any failure becomes an empty list, so callers of this method cannot tell a failed
            // read from a system with no workspaces; use TryGetWorkspaces when that matters.
            return TryGetWorkspaces(out workspaces, out error) ? workspaces : new List<Item>();
        }

        /// <summary>
        /// Reads the workspace list through the configuration service without hiding a failure.
        /// </summary>
        /// <remarks>
        /// Returns <c>false</c> with the cause in <paramref name="error"/> when the configuration service is missing, returns no
        /// list, or throws.
        /// </remarks>
        public static bool TryGetWorkspaces(out List<Item> workspaces, out Exception error)
        {
            // Both out values are set first, so every return path leaves workspaces non-null and
            // error is null only on success.
            workspaces = new List<Item>();
            error = null;

            try
            {
                Configuration configuration = Configuration.Instance;
                if (configuration == null)
                {
                    error = new InvalidOperationException("Configuration service is not available.");
                    return false;
                }

                // Asks for every item of the plugin's workspace kind, passing no parent item.
                List<Item> items = configuration.GetItemConfigurations(WebContentPluginDefinition.PluginId, null, WebContentPluginDefinition.WorkspaceKind);
                if (items == null)
                {
                    // A null list means no answer, not zero configured workspaces.
                    error = new InvalidOperationException("Workspace configuration is temporarily unavailable.");
                    return false;
                }

                workspaces = items;
                return true;
            }
            catch (Exception ex)
            {
                // Catches anything thrown here, including from the Configuration.Instance access
                // itself, and hands it back instead of rethrowing.
                error = ex;
                return false;
            }
        }

        public static Item GetWorkspace(Guid workspaceId)
        {
            // Unlike TryGetWorkspaces there is no try/catch, so any exception from the
            // configuration service reaches the caller.
            return Configuration.Instance.GetItemConfiguration(WebContentPluginDefinition.PluginId, WebContentPluginDefinition.WorkspaceKind, workspaceId);
        }

        public override System.Windows.Forms.UserControl GenerateDetailUserControl()
        {
            // Each call replaces the stored control and wires its user-edit event to
            // ConfigurationChangedByUserHandler, so edits on the new form are reported.
            _userControl = new WorkspaceUserControl();
            _userControl.ConfigurationChangedByUser += this.ConfigurationChangedByUserHandler;
            return _userControl;
        }

        public override VideoOS.Platform.Admin.ItemNodeUserControl GenerateOverviewUserControl()
        {
            return new WorkspaceOverviewUserControl();
        }

        public override void ClearUserControl()
        {
            // Does nothing when no detail control exists.
            _userControl?.ClearUserControl();
        }

        public override void ReleaseUserControl()
        {
            _userControl = null;
        }

        public override void FillUserControl(Item item)
        {
            // Without a control the call returns before CurrentItem is set, so a following save
            // still sees the previous item.
            if (_userControl == null) return;

            EnvironmentManager.Instance.Log(false, "WorkspaceItemManager", $"Filling UserControl for workspace item: {item.Name} (FQID: {item.FQID}).");

            // CurrentItem is what ValidateAndSaveUserControl later writes and saves, so it must be
            // set before the form is filled.
            CurrentItem = item;

            Dictionary<string, string> properties = item != null ? item.Properties : null;

            // Distinguishes a definition the workspace has never had from one that is present but damaged.
            Client.WorkspaceConfigError configError = WorkspaceConfiguration.DetectError(properties);

            // The name is shown from the item in both the JSON and the legacy path.
            _userControl.WorkspaceName = item.Name;

            // The JSON definition wins when it parses and has web-content settings; only its first
            // such entry is shown.
            WorkspaceConfiguration config = WorkspaceConfiguration.FromProperties(properties);
            if (config != null)
            {
                WorkspaceItemSettings webContent = config.GetFirstWebContentSettings();
                if (webContent != null)
                {
                    _userControl.HomeAddress = WebContentConfiguration.NormalizeHomeAddress(webContent.HomeAddress);
                    _userControl.RememberLastAddress = webContent.RememberLastAddress;
                    _userControl.HideToolbar = webContent.HideToolbar;
                    // Hide-address is forced off when the toolbar is hidden, the same rule the
                    // save path keeps; stored HideToolbar true with HideAddress true shows the
                    // address option unchecked.
                    _userControl.HideAddress = webContent.HideToolbar == false && webContent.HideAddress;
                    // The stored zoom is clamped again before it reaches the form, so an
                    // out-of-range value saved elsewhere still lands in the supported range.
                    _userControl.ZoomLevel = WebContentConfiguration.ClampZoomLevel(webContent.ZoomLevel);
                    _userControl.ClearBrowsingDataOnExit = webContent.ClearBrowsingDataOnExit;
                    _userControl.AllowBackgroundBrowser = webContent.AllowBackgroundBrowser;
                    _userControl.AllowAudioNotifications = webContent.AllowAudioNotifications;
                    _userControl.MuteAudio = webContent.MuteAudio;
                    _userControl.IsolateBrowserInstances = webContent.IsolateBrowserInstances;
                    _userControl.EnableDevTools = webContent.EnableDevTools;
                    // Called after both toolbar flags are set, so the control's dependent editors
                    // reflect the loaded values.
                    _userControl.FillContent();

                    // A detected error is still signalled even when a usable definition was read
                    // from the properties.
                    if (configError != Client.WorkspaceConfigError.None)
                    {
                        this.SignalBrokenConfiguration(item, properties, configError);
                    }
                    else
                    {
                        _userControl.ClearConfigurationError();
                    }

                    // Returning here skips the legacy flat-property path below.
                    return;
                }
            }

            // Legacy: the workspace has no JSON definition, so the address and option flags live as flat
            // item properties. Read them straight from those properties rather than as a definition entry.
            _userControl.HomeAddress = WebContentConfiguration.NormalizeHomeAddress(WebContentConfiguration.GetString(properties, Strings.HomeAddress, "Address", "HomeAddress"));
            // Defaults here match the fallbacks in ValidateAndSaveUserControl: background browsing
            // and audio notifications default to true, the other flags to false.
            _userControl.RememberLastAddress = WebContentConfiguration.GetBoolean(properties, false, "RememberLastAddress");
            _userControl.HideToolbar = WebContentConfiguration.GetBoolean(properties, false, "HideToolbar");
            // Same rule as the JSON path: a hidden toolbar always clears hide-address.
            _userControl.HideAddress = WebContentConfiguration.GetBoolean(properties, false, "HideAddress") && !_userControl.HideToolbar;
            // Missing or unreadable zoom falls back to DefaultZoomLevel.
            _userControl.ZoomLevel = WebContentConfiguration.GetZoomLevel(properties, WebContentConfiguration.DefaultZoomLevel, "ZoomLevel");
            _userControl.ClearBrowsingDataOnExit = WebContentConfiguration.GetBoolean(properties, false, "ClearBrowsingDataOnExit");
            _userControl.AllowBackgroundBrowser = WebContentConfiguration.GetBoolean(properties, true, "AllowBackgroundBrowser");
            _userControl.AllowAudioNotifications = WebContentConfiguration.GetBoolean(properties, true, "AllowAudioNotifications");
            _userControl.MuteAudio = WebContentConfiguration.GetBoolean(properties, false, "MuteAudio");
            _userControl.IsolateBrowserInstances = WebContentConfiguration.GetBoolean(properties, false, "IsolateBrowserInstances");
            _userControl.EnableDevTools = WebContentConfiguration.GetBoolean(properties, false, "EnableDevTools");
            _userControl.FillContent();

            // A legacy workspace with a detected error gets the same signal as a broken JSON one.
            if (configError != Client.WorkspaceConfigError.None)
            {
                this.SignalBrokenConfiguration(item, properties, configError);
                return;
            }

            // Reached only when no error was found, clearing any banner left from a previously
            // shown item.
            _userControl.ClearConfigurationError();
        }

        /// <summary>
        /// Makes a workspace whose stored definition is missing or damaged visibly distinct from one that is configured.
        /// </summary>
        /// <remarks>
        /// A workspace that nobody has saved yet (see <see cref="WorkspaceConfiguration.IsUnfinishedNewWorkspace"/>) is the
        /// exception: it reports the unfinished state instead of a configuration error.
        /// </remarks>
        /// <param name="item">The workspace item being loaded.</param>
        /// <param name="properties">The raw item properties, used to decide whether the item is a new placeholder.</param>
        /// <param name="configError">The error detected by <see cref="WorkspaceConfiguration.DetectError"/>.</param>
        private void SignalBrokenConfiguration(Item item, IDictionary<string, string> properties, Client.WorkspaceConfigError configError)
        {
            // A workspace nobody has saved yet gets its own passive state instead of a warning banner.
            if (WorkspaceConfiguration.IsUnfinishedNewWorkspace(item != null ? item.Name : null, properties))
            {
                // For a placeholder the method returns before the load-defect banner and the
                // error-level log entry.
                _userControl?.SignalUnfinishedNewItem();

                EnvironmentManager.Instance.Log(false, "WorkspaceItemManager", $@"Workspace '{(item != null ? item.Name : null)}' (FQID: {(item != null ? item.FQID : null)}) is a new placeholder nobody has saved yet; no configuration-error banner is shown, but the page stays dirty so Save can complete the definition.");
                return;
            }

            // The banner text is the admin banner format string filled with the text description
            // of the detected error.
            _userControl?.SignalLoadDefect(string.Format(Strings.WorkspaceConfigErrorAdminBanner, WebContent.Client.WorkspaceConfigErrorText.Describe(configError)));
            // Logged with the error flag set, unlike the placeholder case above.
            EnvironmentManager.Instance.Log(true, "WorkspaceItemManager", $@"Workspace '{(item != null ? item.Name : null)}' loaded with a configuration error ({configError}); the page shows a warning and marks itself dirty so Save can rewrite a clean definition.");
        }

        public override string GetItemName()
        {
            // Returns an empty string rather than null when no control exists.
            return _userControl?.WorkspaceName ?? string.Empty;
        }

        public override void SetItemName(string name)
        {
            if (_userControl != null)
            {
                _userControl.WorkspaceName = name;
            }
        }

        public override bool ValidateAndSaveUserControl()
        {
            // With no loaded or created item the save fails silently, without a message box.
            if (CurrentItem == null) return false;

            EnvironmentManager.Instance.Log(false, "WorkspaceItemManager", $"Saving workspace configuration for item: {CurrentItem.Name} (FQID: {CurrentItem.FQID}).");

            // Reject an empty name here, where the save is actually performed.
            string workspaceName = _userControl?.WorkspaceName;
            // A whitespace-only name counts as empty and is rejected with a warning.
            if (WorkspaceNameValidation.IsEmpty(workspaceName))
            {
                EnvironmentManager.Instance.Log(true, "WorkspaceItemManager", $"Rejected save for workspace (FQID: {CurrentItem.FQID}): the workspace name is empty.");
                MessageBox.Show(Strings.MissingNameMessage, Strings.MissingNameTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // The name is written onto CurrentItem before the address checks; if those reject, the
            // in-memory item keeps the new name but nothing is saved.
            CurrentItem.Name = workspaceName;

            string homeAddress = _userControl?.HomeAddress;
            // Whitespace-only addresses are rejected here with their own message, before URI
            // parsing.
            if (string.IsNullOrWhiteSpace(homeAddress))
            {
                EnvironmentManager.Instance.Log(true, "WorkspaceItemManager", $"Rejected save for workspace '{CurrentItem.Name}' (FQID: {CurrentItem.FQID}): home address is empty.");
                MessageBox.Show(Strings.MissingHomeAddressMessage, Strings.InvalidAddressTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            Uri homeAddressUri;
            // Validity is decided entirely by TryCreateNavigationUri; the warning echoes the raw
            // text the user typed.
            if (!WebContentConfiguration.TryCreateNavigationUri(homeAddress, out homeAddressUri))
            {
                EnvironmentManager.Instance.Log(true, "WorkspaceItemManager", $"Rejected save for workspace '{CurrentItem.Name}' (FQID: {CurrentItem.FQID}): invalid home address '{homeAddress}'.");
                MessageBox.Show(string.Format(Strings.InvalidAddressMessage, homeAddress), Strings.InvalidAddressTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            string address = homeAddressUri.AbsoluteUri;
            bool hideToolbar = _userControl?.HideToolbar ?? false;
            // Hide-address is stored as true only while the toolbar is visible, matching the load
            // rules.
            bool hideAddress = hideToolbar == false && (_userControl?.HideAddress ?? false);

            // The address goes under both the Address and HomeAddress keys, the names the legacy
            // load path reads, so older readers keep working next to the JSON definition.
            SetOrRemoveProperty(CurrentItem, "Address", address);
            SetOrRemoveProperty(CurrentItem, "HomeAddress", address);
            SetOrRemoveProperty(CurrentItem, "RememberLastAddress", WebContentConfiguration.FormatBoolean(_userControl?.RememberLastAddress ?? false));
            SetOrRemoveProperty(CurrentItem, "HideToolbar", WebContentConfiguration.FormatBoolean(hideToolbar));
            SetOrRemoveProperty(CurrentItem, "HideAddress", WebContentConfiguration.FormatBoolean(hideAddress));
            // Falls back to DefaultZoomLevel when no control exists.
            SetOrRemoveProperty(CurrentItem, "ZoomLevel", WebContentConfiguration.FormatZoomLevel(_userControl?.ZoomLevel ?? WebContentConfiguration.DefaultZoomLevel));
            SetOrRemoveProperty(CurrentItem, "ClearBrowsingDataOnExit", WebContentConfiguration.FormatBoolean(_userControl?.ClearBrowsingDataOnExit ?? false));
            SetOrRemoveProperty(CurrentItem, "AllowBackgroundBrowser", WebContentConfiguration.FormatBoolean(_userControl?.AllowBackgroundBrowser ?? true));
            SetOrRemoveProperty(CurrentItem, "AllowAudioNotifications", WebContentConfiguration.FormatBoolean(_userControl?.AllowAudioNotifications ?? true));
            SetOrRemoveProperty(CurrentItem, "MuteAudio", WebContentConfiguration.FormatBoolean(_userControl?.MuteAudio ?? false));
            SetOrRemoveProperty(CurrentItem, "IsolateBrowserInstances", WebContentConfiguration.FormatBoolean(_userControl?.IsolateBrowserInstances ?? false));
            SetOrRemoveProperty(CurrentItem, "EnableDevTools", WebContentConfiguration.FormatBoolean(_userControl?.EnableDevTools ?? false));
            // Build a fresh default definition for the address and copy the edited settings into its first entry.
            WorkspaceConfiguration serializedConfig = WorkspaceConfiguration.CreateDefault(address);
            // If the default definition has no entries, only the flat properties carry the edits
            // and the definition is saved unmodified.
            if (serializedConfig.Items != null && serializedConfig.Items.Count > 0)
            {
                // The first entry's settings object is changed in place, so the edits appear in
                // the following Serialize call.
                WorkspaceItemSettings webContent = serializedConfig.Items[0].Settings;
                webContent.HideToolbar = hideToolbar;
                webContent.HideAddress = hideAddress;
                // Clamped here, although the flat ZoomLevel property above is formatted from the
                // unclamped form value.
                webContent.ZoomLevel = WebContentConfiguration.ClampZoomLevel(_userControl?.ZoomLevel ?? WebContentConfiguration.DefaultZoomLevel);
                webContent.RememberLastAddress = _userControl?.RememberLastAddress ?? false;
                webContent.ClearBrowsingDataOnExit = _userControl?.ClearBrowsingDataOnExit ?? false;
                webContent.AllowBackgroundBrowser = _userControl?.AllowBackgroundBrowser ?? true;
                webContent.AllowAudioNotifications = _userControl?.AllowAudioNotifications ?? true;
                webContent.MuteAudio = _userControl?.MuteAudio ?? false;
                webContent.IsolateBrowserInstances = _userControl?.IsolateBrowserInstances ?? false;
                webContent.EnableDevTools = _userControl?.EnableDevTools ?? false;
            }

            // The JSON definition is written last, under WorkspaceConfigKey; an empty
            // serialization would remove the key.
            SetOrRemoveProperty(CurrentItem, WorkspaceConfiguration.WorkspaceConfigKey, serializedConfig.Serialize());

            // Persisted only after every property has been written onto the item.
            Configuration.Instance.SaveItemConfiguration(
                WebContentPluginDefinition.PluginId,
                CurrentItem);

            // Refresh the tree so the display name updates in the Management Client
            RefreshTreeView();

            // True tells the host the save succeeded.
            return true;
        }

        private void SetOrRemoveProperty(Item item, string key, string value)
        {
            // A null or empty value deletes the key instead of storing an empty string; whitespace
            // is stored as given.
            if (string.IsNullOrEmpty(value))
            {
                if (item.Properties.ContainsKey(key))
                {
                    item.Properties.Remove(key);
                }
            }
            else
            {
                item.Properties[key] = value;
            }
        }

        public override Item CreateItem(Item parentItem, FQID suggestedFQID)
        {
            // Each new item gets the configuration server's id and a fresh random object id.
            FQID fqid = new FQID(Configuration.Instance.ServerFQID.ServerId)
            {
                ObjectId = Guid.NewGuid(),
                Kind = WebContentPluginDefinition.WorkspaceKind
            };

            // Create a brand new logical Item
            CurrentItem = new Item(fqid, WorkspaceConfiguration.NewWorkspacePlaceholderName);

            // Seed the new item with a default JSON definition.
            WorkspaceConfiguration defaultConfig = WorkspaceConfiguration.CreateDefault(string.Empty);
            // Seeding a default definition with an empty address means a new item has a definition
            // from the moment it exists.
            SetOrRemoveProperty(CurrentItem, WorkspaceConfiguration.WorkspaceConfigKey, defaultConfig.Serialize());

            EnvironmentManager.Instance.Log(false, "WorkspaceItemManager", $"Creating new workspace item. FQID: {fqid}.");

            // Save the blank item configuration
            Configuration.Instance.SaveItemConfiguration(
                WebContentPluginDefinition.PluginId,
                CurrentItem);

            // Refresh tree immediately so the user sees the new workspace
            RefreshTreeView();

            // The saved placeholder also becomes CurrentItem for the save that follows.
            return CurrentItem;
        }

        public override void DeleteItem(Item item)
        {
            // A null item is ignored without logging or refreshing.
            if (item == null) return;

            EnvironmentManager.Instance.Log(false, "WorkspaceItemManager", $"Deleting workspace item: {item.Name} (FQID: {item.FQID}).");

            Configuration.Instance.DeleteItemConfiguration(
                WebContentPluginDefinition.PluginId,
                item);

            // Refresh tree items so the deleted node is properly removed from display
            RefreshTreeView();
        }

        public override List<Item> GetItems()
        {
            // Lists every workspace item of the plugin, passing no parent.
            return Configuration.Instance.GetItemConfigurations(
                WebContentPluginDefinition.PluginId,
                null,
                WebContentPluginDefinition.WorkspaceKind);
        }

        public override List<Item> GetItems(Item parentItem)
        {
            // Same query, limited to the given parent item.
            return Configuration.Instance.GetItemConfigurations(
                WebContentPluginDefinition.PluginId,
                parentItem,
                WebContentPluginDefinition.WorkspaceKind);
        }

        public override Item GetItem(FQID fqid)
        {
            // Looks up by the constructor's kind and the object id of the FQID.
            return Configuration.Instance.GetItemConfiguration(
                WebContentPluginDefinition.PluginId,
                _kind,
                fqid.ObjectId);
        }

    }

    /// <summary>
    /// Helpers for validating a workspace name during save.
    /// </summary>
    /// <seealso cref="WorkspaceItemManager"/>
    internal static class WorkspaceNameValidation
    {
        public static bool IsEmpty(string name)
        {
            // Null, empty and whitespace-only names all count as empty.
            return string.IsNullOrWhiteSpace(name);
        }
    }
}
