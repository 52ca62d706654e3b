/*
 * Turns workspace items into workspace plugins. Each item becomes a WorkspaceDefinition, and the
 * permission evaluator supplies the viewable ids. SelectVisible then drops unnamed or unpermitted
 * definitions while keeping input order. Each remaining definition gets a property map from
 * WorkspaceProperties.Build and its detected configuration error. A definition with a
 * configuration error still gets a plugin; the error is only passed on so the tab can show a
 * notification.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace WebContent.Client
{
    /// <summary>
    /// Builds one <see cref="WebContentWorkSpacePlugin"/> per Workspace item returned by the
    /// WorkSpace ExtensionDefinition node, honouring VIEW permission.
    /// </summary>
    internal sealed class WorkspacePluginFactory
    {
        private readonly WorkspacePermissionEvaluator _permissionEvaluator = new WorkspacePermissionEvaluator();

        public IReadOnlyList<WorkSpacePlugin> CreateWorkSpacePlugins(IReadOnlyList<Item> workspaces)
        {
            if (workspaces == null || workspaces.Count == 0)
            {
                return Array.Empty<WorkSpacePlugin>();
            }

            List<WorkspaceDefinition> definitions = new List<WorkspaceDefinition>(workspaces.Count);
            foreach (Item workspace in workspaces)
            {
                definitions.Add(new WorkspaceDefinition(workspace.FQID.ObjectId, workspace.Name, workspace.Properties));
            }

            // Permission is asked for every item, including unnamed ones; if evaluation fails the
            // set is empty and no plugins are created.
            IReadOnlyCollection<Guid> permittedIds = _permissionEvaluator.GetViewableWorkspaceIds(workspaces);
            List<WorkspaceDefinition> visible = WorkspaceDefinition.SelectVisible(definitions, permittedIds);

            List<WorkSpacePlugin> plugins = new List<WorkSpacePlugin>(visible.Count);
            foreach (WorkspaceDefinition definition in visible)
            {
                Dictionary<string, string> properties = WorkspaceProperties.Build(
                    definition.Id, definition.Name, definition.SourceProperties, Strings.HomeAddress);
                plugins.Add(new WebContentWorkSpacePlugin(definition.Id, definition.Name, properties,
                    definition.ConfigurationError));
            }

            return plugins;
        }
    }
}
