using System;
using System.Collections.Generic;

namespace WebContent.Client
{
    /// <summary>
    /// Views persisted by this Smart Client profile can outlive the Workspace item id is reused under a
    /// different workspace.dat. Keeping the persisted child view item FQID stable while replacing its Web Content
    /// tab definition makes Home, Add View and Manage Views converge deterministically on the current workspace.
    /// Variant workspaces (different view size/LayoutItemTypeId) add another reason to converge: a stale child view
    /// must not survive a publish for a different usage model.
    /// </summary>
    internal static class WorkspaceViewItemSync
    {
        /// <summary>
        /// Persisted-property keys the view item plugin authors for itself in addition to the published seed.
        /// </summary>
        public const string WorkspaceIdKey = "WorkspaceId";
        public const string FingerprintKey = "DefinitionFingerprint";

        /// <summary>
        /// True only when the persisted Web Content view item was last authored by this exact workspace
        /// publication: its persisted <c>WorkspaceId</c> equals <paramref name="workspaceId"/> and its persisted
        /// <c>DefinitionFingerprint</c> equals <paramref name="expectedFingerprint"/>. This also detects a
        /// variant/size switch of the referenced Workspace (a different view size publishes a different
        /// fingerprint), so no stale child view survives a size switch.
        /// </summary>
        public static bool IsCurrent(IDictionary<string, string> persistedProperties, Guid workspaceId, string expectedFingerprint)
        {
            // A missing persisted map or expected fingerprint never counts as current.
            if (persistedProperties == null || string.IsNullOrEmpty(expectedFingerprint))
            {
                return false;
            }

            // The workspace id must be present, parse as a Guid and equal the given id.
            if (!TryGet(persistedProperties, WorkspaceIdKey, out string persistedWorkspaceId) ||
                !Guid.TryParse(persistedWorkspaceId, out Guid persistedId) ||
                persistedId != workspaceId)
            {
                return false;
            }

            if (!TryGet(persistedProperties, FingerprintKey, out string persistedFingerprint))
            {
                return false;
            }

            return string.Equals(persistedFingerprint, expectedFingerprint, StringComparison.Ordinal);
        }

        /// <summary>
        /// An exact key match is tried first; a case-insensitive scan follows, and with several
        /// case variants the first one enumerated is used.
        /// </summary>
        private static bool TryGet(IDictionary<string, string> properties, string key, out string value)
        {
            if (properties.TryGetValue(key, out value))
            {
                return true;
            }

            foreach (KeyValuePair<string, string> entry in properties)
            {
                if (string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = entry.Value;
                    return true;
                }
            }

            value = null;
            return false;
        }
    }
}
