using System;
using System.Collections.Generic;
using System.Linq;

namespace WebContent.Client
{
    /// <summary>
    /// Neutral snapshot of one Workspace item discovered through the server configuration API
    /// (<c>ExtensionDefinition</c> node). Built from plain
    /// values so the filtering and property-mapping rules are unit testable without the Smart Client SDK.
    /// </summary>
    internal sealed class WorkspaceDefinition
    {
        /// <summary>
        /// A null name or null properties are stored as empty, so IsDisplayable and the lookups
        /// never see null.
        /// </summary>
        public WorkspaceDefinition(Guid id, string name, IDictionary<string, string> sourceProperties)
        {
            Id = id;
            Name = name ?? string.Empty;
            SourceProperties = sourceProperties ?? new Dictionary<string, string>();
        }

        public Guid Id { get; }

        public string Name { get; }

        public IDictionary<string, string> SourceProperties { get; }

        public string HomeAddress
        {
            get
            {
                // Browser item settings take precedence; otherwise the flat HomeAddress, then
                // Address key is read, with empty as the default.
                WorkspaceItemSettings itemSettings = WorkspaceConfiguration.GetFirstWebContentSettings(SourceProperties);
                if (itemSettings != null)
                {
                    return itemSettings.HomeAddress;
                }

                return WebContentConfiguration.GetString(SourceProperties, string.Empty, "HomeAddress", "Address");
            }
        }

        /// <summary>
        /// True when the workspace can be shown as a tab at all. A workspace without a name
        /// is hidden rather than shown as an empty Web Content tab.
        /// </summary>
        public bool IsDisplayable => !string.IsNullOrWhiteSpace(Name);

        /// <summary>
        /// Configuration problem detected on the source properties, or <see cref="WorkspaceConfigError.None"/>
        /// when the configuration is usable.
        /// </summary>
        public WorkspaceConfigError ConfigurationError => WorkspaceConfiguration.DetectError(SourceProperties);

        /// <summary>
        /// VIEW-permission filter: keeps only displayable workspaces the user may view. Preserves input order.
        /// </summary>
        public static List<WorkspaceDefinition> SelectVisible(IReadOnlyList<WorkspaceDefinition> definitions, IReadOnlyCollection<Guid> permittedIds)
        {
            List<WorkspaceDefinition> visible = new List<WorkspaceDefinition>();
            if (definitions == null || permittedIds == null)
            {
                return visible;
            }

            foreach (WorkspaceDefinition definition in definitions)
            {
                // Null entries, workspaces without a name and ids missing from the permitted set
                // are all dropped.
                if (definition != null && definition.IsDisplayable && permittedIds.Contains(definition.Id))
                {
                    visible.Add(definition);
                }
            }

            return visible;
        }
    }
}
