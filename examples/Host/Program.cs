// The example host: does the Management Client's and the Smart Client's part with the plug-in,
// over the VideoOS.Platform stand-in (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using WebContent;

internal static class Program
{
    /// <summary>
    /// Init runs before any command and Close in the finally block, so the definition is closed
    /// whether the command returns or throws.
    /// </summary>
    private static int Main(string[] args)
    {
        var definition = new WebContentPluginDefinition();
        definition.Init();
        try
        {
            // Only the first two arguments choose the command: "management delete <id>" becomes
            // "management delete", while "smartclient x" stays "smartclient x" and, like no
            // arguments at all, gets the usage text and exit code 2.
            string command = string.Join(" ", args.Take(2));
            switch (command)
            {
                case "management list":
                case "management create":
                case "management delete":
                    return Management(definition, args);
                case "smartclient":
                    return SmartClient(definition);
                default:
                    Console.Error.WriteLine("usage: Host.exe management list | management create | management delete <id> | smartclient");
                    return 2;
            }
        }
        finally
        {
            definition.Close();
        }
    }

    private static int Management(PluginDefinition definition, string[] args)
    {
        // Single throws unless there is exactly one item node; the definition's Init builds one.
        ItemNode node = definition.ItemNodes.Single();
        ItemManager manager = node.ItemManager;
        manager.Init();
        try
        {
            // args[1] exists here because Main calls this only for two-word commands; "list" takes
            // the default branch.
            switch (args[1])
            {
                case "create":
                    Item created = manager.CreateItem(null, null);
                    Console.WriteLine($"created {created.FQID.ObjectId} \"{created.Name}\"");
                    return 0;
                case "delete":
                    // The parse result is not checked; whatever id results is looked up, and a
                    // null item ends with exit code 1.
                    Guid.TryParse(args.Length > 2 ? args[2] : null, out Guid id);
                    // The FQID pairs the configured server id with the parsed id and the node's
                    // kind.
                    Item item = manager.GetItem(new FQID(Configuration.Instance.ServerFQID.ServerId) { ObjectId = id, Kind = node.Kind });
                    if (item == null)
                    {
                        Console.Error.WriteLine("no workspace item with that id");
                        return 1;
                    }

                    manager.DeleteItem(item);
                    Console.WriteLine($"deleted {id}");
                    return 0;
                default:
                    Console.WriteLine($"{definition.Name} by {definition.Manufacturer}, version {definition.VersionString}");
                    Console.WriteLine($"item node: {node.NamePlural} (kind {node.Kind})");
                    foreach (Item workspace in manager.GetItems())
                    {
                        // TryGetValue leaves homeAddress null when the item lacks the property,
                        // which prints as "(no home address)".
                        workspace.Properties.TryGetValue("HomeAddress", out string homeAddress);
                        Console.WriteLine($"  {workspace.FQID.ObjectId}  \"{workspace.Name}\"  {homeAddress ?? "(no home address)"}");
                    }

                    return 0;
            }
        }
        finally
        {
            // Runs after every branch, including the early return for an unknown id.
            manager.Close();
        }
    }

    private static int SmartClient(PluginDefinition definition)
    {
        // WorkSpacePlugins builds a new list on each read, so it is read once and the same tab
        // objects get Init and Close.
        List<WorkSpacePlugin> tabs = definition.WorkSpacePlugins;
        Console.WriteLine($"{tabs.Count} tab(s)");
        foreach (WorkSpacePlugin tab in tabs)
        {
            tab.Init();
            var shown = new Item(new FQID(Configuration.Instance.ServerFQID.ServerId) { ObjectId = tab.Id }, tab.Name);
            // After Init, the message names the tab by its id, the way the Smart Client reports a
            // shown tab.
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.ShownWorkSpaceChangedIndication) { Data = shown });

            Console.WriteLine($"tab \"{tab.Name}\" ({tab.Id})");
            Console.WriteLine($"  notification: {tab.Notification?.Text ?? "none"}");
            Console.WriteLine($"  slot 0: view item plugin {tab.ViewAndLayoutItem.ViewItemId(0)}");
            Item viewItem = tab.ViewAndLayoutItem.GetViewItem(0);
            // GetViewItem returns null for an empty slot; the empty dictionary then prints no
            // properties.
            foreach (KeyValuePair<string, string> property in viewItem?.Properties ?? new Dictionary<string, string>())
            {
                Console.WriteLine($"    {property.Key} = {property.Value}");
            }
        }

        // Tabs close only after every tab has been initialized and printed.
        foreach (WorkSpacePlugin tab in tabs)
        {
            tab.Close();
        }

        return 0;
    }
}
