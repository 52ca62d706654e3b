/*
 * Saves a workspace item on the current server under the plug-in id, with a new ObjectId,
 * WorkspaceKind and the given properties, and returns it so that tests can use its FQID. Parallel
 * runs are turned off because tests share singleton configuration and messaging.
 */
using System.Collections.Generic;
using VideoOS.Platform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebContent.Tests
{
    /// <summary>Workspace items on the SDK stand-in's server.</summary>
    internal static class StandIn
    {
        internal static Item SaveWorkspace(string name, Dictionary<string, string> properties)
        {
            Item item = new Item(new FQID(Configuration.Instance.ServerFQID.ServerId)
            {
                ObjectId = System.Guid.NewGuid(),
                Kind = WebContentPluginDefinition.WorkspaceKind
            }, name);
            foreach (KeyValuePair<string, string> property in properties)
            {
                item.Properties[property.Key] = property.Value;
            }

            Configuration.Instance.SaveItemConfiguration(WebContentPluginDefinition.PluginId, item);
            return item;
        }
    }
}
