// Stand-in for the hosts' VideoOS.Platform SDK: the identity and item types the plug-in uses.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform
{
    public class ServerId
    {
        public ServerId(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }

    /// <summary>Fully qualified id of an item: its server, its object id and its kind.</summary>
    public class FQID
    {
        public FQID(ServerId serverId)
        {
            ServerId = serverId;
        }

        public ServerId ServerId { get; }

        public Guid ObjectId { get; set; }

        public Guid Kind { get; set; }

        public override string ToString() => $"{Kind}/{ObjectId}";
    }

    public class Item
    {
        public Item(FQID fqid, string name)
        {
            FQID = fqid;
            Name = name;
        }

        public FQID FQID { get; set; }

        public string Name { get; set; }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
