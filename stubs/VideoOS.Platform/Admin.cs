// Stand-in for the hosts' VideoOS.Platform SDK: the Management Client's item nodes and their managers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VideoOS.Platform.Admin
{
    /// <summary>One item kind in the Management Client's tree, served by its ItemManager.</summary>
    public class ItemNode
    {
        public ItemNode(Guid kind, string name, string namePlural, Image icon, ItemManager itemManager)
        {
            Kind = kind;
            Name = name;
            NamePlural = namePlural;
            Icon = icon;
            ItemManager = itemManager;
        }

        public Guid Kind { get; }

        public string Name { get; }

        public string NamePlural { get; }

        public Image Icon { get; }

        public ItemManager ItemManager { get; }
    }

    /// <summary>
    /// The Management Client creates, lists and deletes an item kind's items through this, and fills,
    /// validates and saves its detail page.
    /// </summary>
    public abstract class ItemManager
    {
        /// <summary>The item the detail page shows.</summary>
        public Item CurrentItem { get; set; }

        public abstract void Init();

        public abstract void Close();

        public abstract UserControl GenerateDetailUserControl();

        public abstract ItemNodeUserControl GenerateOverviewUserControl();

        public abstract void ClearUserControl();

        public abstract void ReleaseUserControl();

        public abstract void FillUserControl(Item item);

        public abstract string GetItemName();

        public abstract void SetItemName(string name);

        public abstract bool ValidateAndSaveUserControl();

        public abstract Item CreateItem(Item parentItem, FQID suggestedFQID);

        public abstract void DeleteItem(Item item);

        public abstract List<Item> GetItems();

        public abstract List<Item> GetItems(Item parentItem);

        public abstract Item GetItem(FQID fqid);

        /// <summary>
        /// A detail page reports a user's edit here. The host then enables its Save command; the
        /// stand-in has no window, so there is nothing to enable.
        /// </summary>
        public void ConfigurationChangedByUserHandler(object sender, EventArgs e)
        {
        }
    }

    public class ItemNodeUserControl : UserControl
    {
        public virtual void Init(Item item)
        {
        }

        public virtual void Close()
        {
        }
    }
}
