/*
 * Builds the property map a workspace plugin publishes, in two branches. When
 * GetFirstWebContentSettings finds item settings, every behaviour value comes from them. Otherwise
 * each key is read from the flat source properties with its own default. Both branches start from
 * the same three identity entries and write the same set of keys, with booleans and zoom formatted
 * through WebContentConfiguration.
 */
using System;
using System.Collections.Generic;

namespace WebContent.Client
{
    /// <summary>
    /// Merges the public Workspace item configuration contract into the property map a Smart Client-owned Workspace
    /// view reports from <c>WorkSpacePlugin.Properties</c>. Pure mapping logic, unit testable without the SDK.
    /// </summary>
    internal static class WorkspaceProperties
    {
        /// <summary>
        /// Builds the published property map for one Workspace item. The rich Workspace item contract wins when its
        /// Browser child node is present; otherwise the flat WebContent-authored properties drive behaviour.
        /// </summary>
        public static Dictionary<string, string> Build(Guid workspaceId, string workspaceName, IDictionary<string, string> sourceProperties, string fallbackHomeAddress)
        {
            // The fingerprint hashes the name and all source properties, so any edit to either
            // changes DefinitionFingerprint. WebContentWorkSpacePlugin compares this value with
            // the persisted view item to decide whether to re-provision it.
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { WorkspaceViewItemSync.WorkspaceIdKey, workspaceId.ToString() },
                { "WorkspaceName", workspaceName },
                { WorkspaceViewItemSync.FingerprintKey, WorkspaceDefinitionFingerprint.Compute(workspaceName, sourceProperties) }
            };

            WorkspaceItemSettings itemSettings = WorkspaceConfiguration.GetFirstWebContentSettings(sourceProperties);
            if (itemSettings != null)
            {
                // Workspace-started instances keep the item id as identity so every future start of this item
                // resumes the same persisted state.
                properties["InstanceId"] = workspaceId.ToString();
                // The caller's fallback is passed along with the configured address; the factory
                // passes Strings.HomeAddress.
                properties["HomeAddress"] = WebContentConfiguration.NormalizeHomeAddress(itemSettings.HomeAddress, fallbackHomeAddress);
                properties["HideToolbar"] = WebContentConfiguration.FormatBoolean(itemSettings.HideToolbar);
                // A hidden toolbar overrides HideAddress. For example, HideToolbar true and
                // HideAddress true publish HideToolbar "true" and HideAddress "false".
                bool hideAddress = !itemSettings.HideToolbar && itemSettings.HideAddress;
                properties["HideAddress"] = WebContentConfiguration.FormatBoolean(hideAddress);
                properties["ZoomLevel"] = WebContentConfiguration.FormatZoomLevel(itemSettings.ZoomLevel);
                properties["RememberLastAddress"] = WebContentConfiguration.FormatBoolean(itemSettings.RememberLastAddress);
                properties["ClearBrowsingDataOnExit"] = WebContentConfiguration.FormatBoolean(itemSettings.ClearBrowsingDataOnExit);
                properties["AllowBackgroundBrowser"] = WebContentConfiguration.FormatBoolean(itemSettings.AllowBackgroundBrowser);
                properties["AllowAudioNotifications"] = WebContentConfiguration.FormatBoolean(itemSettings.AllowAudioNotifications);
                properties["MuteAudio"] = WebContentConfiguration.FormatBoolean(itemSettings.MuteAudio);
                properties["IsolateBrowserInstances"] = WebContentConfiguration.FormatBoolean(itemSettings.IsolateBrowserInstances);
                properties["EnableDevTools"] = WebContentConfiguration.FormatBoolean(itemSettings.EnableDevTools);

                // Returning here keeps the flat source keys from overriding values taken from the
                // item settings.
                return properties;
            }

            // Flat branch: the address is looked up under the "HomeAddress" and "Address" keys
            // with an empty default, then normalized with the same fallback.
            string homeAddress = WebContentConfiguration.NormalizeHomeAddress(
                WebContentConfiguration.GetString(sourceProperties, string.Empty, "HomeAddress", "Address"),
                fallbackHomeAddress);
            // Unlike the item-settings branch, a parseable InstanceId source property can set the
            // identity; the workspace id is passed as the default.
            properties["InstanceId"] = WebContentConfiguration.GetGuid(sourceProperties, workspaceId, "InstanceId").ToString();
            properties["HomeAddress"] = homeAddress;

            properties["HideToolbar"] = WebContentConfiguration.FormatBoolean(WebContentConfiguration.GetBoolean(sourceProperties, false, "HideToolbar"));
            bool hideAddressValue = WebContentConfiguration.GetBoolean(sourceProperties, false, "HideAddress");
            // Same toolbar-over-address rule as the item-settings branch, applied from a second
            // HideToolbar lookup.
            if (WebContentConfiguration.GetBoolean(sourceProperties, false, "HideToolbar"))
            {
                hideAddressValue = false;
            }

            properties["HideAddress"] = WebContentConfiguration.FormatBoolean(hideAddressValue);
            properties["ZoomLevel"] = WebContentConfiguration.FormatZoomLevel(WebContentConfiguration.GetZoomLevel(sourceProperties, WebContentConfiguration.DefaultZoomLevel, "ZoomLevel"));
            properties["RememberLastAddress"] = WebContentConfiguration.FormatBoolean(WebContentConfiguration.GetBoolean(sourceProperties, false, "RememberLastAddress"));
            properties["ClearBrowsingDataOnExit"] = WebContentConfiguration.FormatBoolean(WebContentConfiguration.GetBoolean(sourceProperties, false, "ClearBrowsingDataOnExit"));
            // AllowBackgroundBrowser and AllowAudioNotifications default to true when absent;
            // every other flag here defaults to false.
            properties["AllowBackgroundBrowser"] = WebContentConfiguration.FormatBoolean(WebContentConfiguration.GetBoolean(sourceProperties, true, "AllowBackgroundBrowser"));
            properties["AllowAudioNotifications"] = WebContentConfiguration.FormatBoolean(WebContentConfiguration.GetBoolean(sourceProperties, true, "AllowAudioNotifications"));
            properties["MuteAudio"] = WebContentConfiguration.FormatBoolean(WebContentConfiguration.GetBoolean(sourceProperties, false, "MuteAudio"));
            properties["IsolateBrowserInstances"] = WebContentConfiguration.FormatBoolean(WebContentConfiguration.GetBoolean(sourceProperties, false, "IsolateBrowserInstances"));
            properties["EnableDevTools"] = WebContentConfiguration.FormatBoolean(WebContentConfiguration.GetBoolean(sourceProperties, false, "EnableDevTools"));

            return properties;
        }
    }
}
