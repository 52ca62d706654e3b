// Stand-in for the hosts' VideoOS.Platform SDK: the configuration service, over StandInServer's items.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform
{
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        public FQID ServerFQID => new FQID(new ServerId(StandInServer.Instance.ServerId)) { ObjectId = StandInServer.Instance.ServerId };

        /// <summary>
        /// The plug-in's items of the kind. The stand-in keeps a flat store, so the parent does not
        /// narrow the list.
        /// </summary>
        public List<Item> GetItemConfigurations(Guid pluginId, Item parent, Guid kind)
        {
            return StandInServer.Instance.Find(pluginId, kind, null);
        }

        /// <summary>The item, or null when none has that id.</summary>
        public Item GetItemConfiguration(Guid pluginId, Guid kind, Guid objectId)
        {
            List<Item> items = StandInServer.Instance.Find(pluginId, kind, objectId);
            return items.Count > 0 ? items[0] : null;
        }

        public void SaveItemConfiguration(Guid pluginId, Item item)
        {
            StandInServer.Instance.Store(pluginId, item);
        }

        public void DeleteItemConfiguration(Guid pluginId, Item item)
        {
            StandInServer.Instance.Remove(pluginId, item.FQID.ObjectId);
        }
    }
}
