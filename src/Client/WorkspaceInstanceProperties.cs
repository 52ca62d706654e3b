using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WebContent.Client
{
    /// <summary>
    /// Maps a Web Content view item's resolved view FQID object id to the Workspace-scoped property seed
    /// (<c>WorkspaceId</c>/<c>InstanceId</c>/<c>HomeAddress</c>/<c>ShowBrowser</c>/...) it was provisioned under.
    /// The workspace plugin registers its property snapshot under the published <c>InstanceId</c> (see
    /// <see cref="WebContentWorkSpacePlugin"/>); when the Smart Client instantiates the child view item we look that
    /// snapshot up here so the settings provider still receives <c>InstanceIdSource.Workspace</c>.
    /// </summary>
    internal static class WorkspaceInstanceProperties
    {
        /// <summary>
        /// Process-wide and thread-safe; entries are never removed, and the latest Register for an
        /// id replaces the earlier one.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, IReadOnlyDictionary<string, string>> _byInstanceId =
            new ConcurrentDictionary<Guid, IReadOnlyDictionary<string, string>>();

        public static void Register(Guid instanceId, IDictionary<string, string> properties)
        {
            // An empty id or a null map is ignored, so Guid.Empty never becomes a key.
            if (instanceId == Guid.Empty || properties == null)
            {
                return;
            }

            // A copy is stored, so a caller changing its map later does not change what was
            // registered.
            _byInstanceId[instanceId] = new Dictionary<string, string>(properties);
        }

        public static bool TryGet(Guid instanceId, out IReadOnlyDictionary<string, string> properties)
        {
            properties = null;
            // An empty id always misses, matching the rule in Register.
            return instanceId != Guid.Empty && _byInstanceId.TryGetValue(instanceId, out properties);
        }

        /// <summary>
        /// The publication-time seed to deliver for the value-injection fallback.
        /// <c>WebContentWorkSpacePlugin.Init()</c> registers its property snapshot twice — under <c>InstanceId</c>
        /// and under the workspace item id, and the lookup is last-writer-wins — so <c>TryGet(InstanceId)</c>
        /// frequently aliases the *newest* workspace publication to the *oldest* view item, whose
        /// <c>page_shell.Configuration</c> still holds the value from when it was created. Because
        /// <c>Configuration</c> is write-as-you-go storage that per-property callback answers bypass, the
        /// configuration plugin re-applies only the injected properties whose live value diverges from the seed:
        /// a workspace whose item was never reconfigured re-publishes the identical value and stays hands-off
        /// (deterministic), while a real edit is refreshed.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, string>> ComputeSeed(Func<string, string> currentProvider, IReadOnlyDictionary<string, string> definition)
        {
            // Keeps only the entries whose current value differs in ordinal comparison, null
            // included; entries that match are left out, so an unchanged definition gives an empty
            // seed.
            List<KeyValuePair<string, string>> seed = new List<KeyValuePair<string, string>>();
            if (currentProvider == null || definition == null)
            {
                return seed;
            }

            foreach (KeyValuePair<string, string> property in definition)
            {
                if (!string.Equals(currentProvider(property.Key), property.Value, StringComparison.Ordinal))
                {
                    seed.Add(property);
                }
            }

            return seed;
        }
    }
}
