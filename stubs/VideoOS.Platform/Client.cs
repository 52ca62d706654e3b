// Stand-in for the hosts' VideoOS.Platform SDK: the Smart Client's tabs, views and view items.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace VideoOS.Platform.Client
{
    public enum WorkSpaceState
    {
        Normal,
        Setup
    }

    /// <summary>A message the Smart Client shows on a tab.</summary>
    public class WorkSpaceNotification
    {
        public const int SEVERITY_MEDIUM = 2;

        public WorkSpaceNotification(int severity, int priority, string text)
        {
            Severity = severity;
            Priority = priority;
            Text = text;
        }

        public int Severity { get; }

        public int Priority { get; }

        public string Text { get; }
    }

    /// <summary>A tab of the Smart Client, holding one view.</summary>
    public abstract class WorkSpacePlugin
    {
        public abstract Guid Id { get; }

        public abstract string Name { get; }

        public virtual bool IsSetupStateSupported => false;

        /// <summary>Shown on the tab; null shows none.</summary>
        public WorkSpaceNotification Notification { get; set; }

        /// <summary>The tab's view, made by the host before Init.</summary>
        public ViewAndLayoutItem ViewAndLayoutItem { get; } = new ViewAndLayoutItem();

        public abstract void Init();

        public abstract void Close();

        /// <summary>
        /// Loads the properties the host saved for the tab. The stand-in host saves none, so there
        /// is nothing to load.
        /// </summary>
        protected void LoadProperties(bool reload)
        {
        }
    }

    /// <summary>A view: its layout and one view item per layout slot.</summary>
    public class ViewAndLayoutItem : Item
    {
        private readonly Dictionary<int, KeyValuePair<Guid, Item>> _slots = new Dictionary<int, KeyValuePair<Guid, Item>>();

        public ViewAndLayoutItem()
            : base(new FQID(Configuration.Instance.ServerFQID.ServerId) { ObjectId = Guid.NewGuid() }, string.Empty)
        {
        }

        /// <summary>One rectangle a slot, on a 1000 by 1000 grid.</summary>
        public Rectangle[] Layout { get; set; }

        /// <summary>Puts a new view item of the plugin, holding a copy of the properties, into the slot.</summary>
        public Item InsertViewItemPlugin(int index, ViewItemPlugin plugin, Dictionary<string, string> properties)
        {
            Item child = new Item(new FQID(FQID.ServerId) { ObjectId = Guid.NewGuid() }, plugin.Name);
            foreach (KeyValuePair<string, string> property in properties)
            {
                child.Properties[property.Key] = property.Value;
            }

            _slots[index] = new KeyValuePair<Guid, Item>(plugin.Id, child);
            return child;
        }

        /// <summary>The id of the slot's view item plugin, or Guid.Empty for an empty slot.</summary>
        public Guid ViewItemId(int index) => _slots.TryGetValue(index, out KeyValuePair<Guid, Item> slot) ? slot.Key : Guid.Empty;

        /// <summary>The slot's view item, or null for an empty slot.</summary>
        public Item GetViewItem(int index) => _slots.TryGetValue(index, out KeyValuePair<Guid, Item> slot) ? slot.Value : null;

        public void RemoveChild(Item item)
        {
            foreach (KeyValuePair<int, KeyValuePair<Guid, Item>> slot in new List<KeyValuePair<int, KeyValuePair<Guid, Item>>>(_slots))
            {
                if (slot.Value.Value == item)
                {
                    _slots.Remove(slot.Key);
                }
            }
        }
    }

    /// <summary>A kind of view item the plug-in offers.</summary>
    public abstract class ViewItemPlugin
    {
        public abstract Guid Id { get; }

        public abstract string Name { get; }

        public abstract Image Icon { get; }

        public abstract ViewItemManager GenerateViewItemManager();
    }

    /// <summary>
    /// One view item's properties and control. The host sets FQID and the stored properties, then
    /// calls PropertiesLoaded, then GenerateWpfUserControl.
    /// </summary>
    public abstract class ViewItemManager
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public FQID FQID { get; set; }

        /// <summary>The value, or null when the property is not set.</summary>
        public string GetProperty(string key) => _properties.TryGetValue(key, out string value) ? value : null;

        public void SetProperty(string key, string value)
        {
            _properties[key] = value;
        }

        /// <summary>
        /// Asks the host to store the properties with the view. The stand-in host keeps them only in
        /// this manager.
        /// </summary>
        public void SaveProperties()
        {
        }

        public virtual void PropertiesLoaded()
        {
        }

        public abstract ViewItemWpfUserControl GenerateWpfUserControl();
    }
}
