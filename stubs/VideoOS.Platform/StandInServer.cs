// Stand-in for the hosts' VideoOS.Platform SDK: the server behind it, reduced to the state the
// plug-in reads (configured items, the logged-in user, the permissions that user is denied).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using VideoOS.Platform.Login;

namespace VideoOS.Platform
{
    /// <summary>
    /// In memory by default. When the environment variable VIDEOOS_CONFIGURATION names a JSON file,
    /// the state is read from it at first use and every saved or deleted item is written back.
    /// </summary>
    public sealed class StandInServer
    {
        public const string ConfigurationVariable = "VIDEOOS_CONFIGURATION";

        private static readonly Lazy<StandInServer> _instance = new Lazy<StandInServer>(Load);
        private readonly object _lock = new object();
        private readonly string _path;
        private readonly State _state;

        private StandInServer(string path, State state)
        {
            _path = path;
            _state = state;
            _state.ServerId = _state.ServerId == Guid.Empty ? Guid.NewGuid() : _state.ServerId;
            _state.Denied = _state.Denied ?? new Dictionary<string, List<Guid>>();
            _state.Items = _state.Items ?? new List<StoredItem>();
        }

        public static StandInServer Instance => _instance.Value;

        public Guid ServerId => _state.ServerId;

        /// <summary>The logged-in user, or null when nobody is logged in.</summary>
        public LoginSettings User
        {
            get { return _state.User; }
            set { _state.User = value; }
        }

        /// <summary>Denies the logged-in user the permission on the item.</summary>
        public void Deny(Guid objectId, string permission)
        {
            lock (_lock)
            {
                if (!_state.Denied.TryGetValue(permission, out List<Guid> ids))
                {
                    _state.Denied[permission] = ids = new List<Guid>();
                }

                ids.Add(objectId);
            }
        }

        /// <summary>Forgets every item, the user and the denials.</summary>
        public void Clear()
        {
            lock (_lock)
            {
                _state.Items.Clear();
                _state.Denied.Clear();
                _state.User = null;
                Save();
            }
        }

        internal bool IsDenied(Guid objectId, string permission)
        {
            lock (_lock)
            {
                return _state.Denied.TryGetValue(permission, out List<Guid> ids) && ids.Contains(objectId);
            }
        }

        internal List<Item> Find(Guid pluginId, Guid kind, Guid? objectId)
        {
            lock (_lock)
            {
                return _state.Items
                    .Where(stored => stored.PluginId == pluginId && stored.Kind == kind && (objectId == null || stored.ObjectId == objectId))
                    .Select(stored => stored.ToItem(_state.ServerId))
                    .ToList();
            }
        }

        internal void Store(Guid pluginId, Item item)
        {
            lock (_lock)
            {
                // The server keeps its own copy, so later edits to the caller's item need another save.
                _state.Items.RemoveAll(stored => stored.ObjectId == item.FQID.ObjectId);
                _state.Items.Add(new StoredItem
                {
                    PluginId = pluginId,
                    Kind = item.FQID.Kind,
                    ObjectId = item.FQID.ObjectId,
                    Name = item.Name,
                    Properties = new Dictionary<string, string>(item.Properties)
                });
                Save();
            }
        }

        internal void Remove(Guid pluginId, Guid objectId)
        {
            lock (_lock)
            {
                _state.Items.RemoveAll(stored => stored.PluginId == pluginId && stored.ObjectId == objectId);
                Save();
            }
        }

        private void Save()
        {
            if (_path != null)
            {
                File.WriteAllText(_path, JsonConvert.SerializeObject(_state, Formatting.Indented));
            }
        }

        private static StandInServer Load()
        {
            string path = Environment.GetEnvironmentVariable(ConfigurationVariable);
            if (string.IsNullOrWhiteSpace(path))
            {
                return new StandInServer(null, new State());
            }

            State state = File.Exists(path) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(path)) : null;
            return new StandInServer(path, state ?? new State());
        }

        /// <summary>The JSON file's shape.</summary>
        private sealed class State
        {
            public Guid ServerId { get; set; }
            public LoginSettings User { get; set; }
            public Dictionary<string, List<Guid>> Denied { get; set; }
            public List<StoredItem> Items { get; set; }
        }

        private sealed class StoredItem
        {
            public Guid PluginId { get; set; }
            public Guid Kind { get; set; }
            public Guid ObjectId { get; set; }
            public string Name { get; set; }
            public Dictionary<string, string> Properties { get; set; }

            public Item ToItem(Guid serverId)
            {
                Item item = new Item(new FQID(new ServerId(serverId)) { ObjectId = ObjectId, Kind = Kind }, Name);
                foreach (KeyValuePair<string, string> property in Properties ?? new Dictionary<string, string>())
                {
                    item.Properties[property.Key] = property.Value;
                }

                return item;
            }
        }
    }
}
