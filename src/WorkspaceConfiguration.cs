/*
 * Models a workspace definition stored as JSON under the WorkspaceConfig property and moves it
 * between a string property bag and typed objects. FromProperties and Deserialize return null
 * rather than throwing when the JSON is absent or unreadable, and Serialize writes it back.
 * GetFirstWebContentSettings picks the settings of the first WebContent item, and DetectError
 * classifies a property bag as valid, malformed or missing a browser configuration, accepting flat
 * address keys when no JSON exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace WebContent
{
  /// <summary>
  /// The DataMember names fix the JSON member names, so saved workspaces are read by those names
  /// rather than by the C# property names.
  /// </summary>
  [DataContract]
  internal class WorkspaceConfiguration
  {
    internal const string WorkspaceConfigKey = "WorkspaceConfig";
    /// <summary>
    /// Compared ordinally in IsUnfinishedNewWorkspace, so only this exact text marks a workspace as
    /// newly created.
    /// </summary>
    internal const string NewWorkspacePlaceholderName = "Enter a name";

    [DataMember(Name = "version")]
    public int Version { get; set; }

    [DataMember(Name = "layout")]
    public string Layout { get; set; }

    [DataMember(Name = "items")]
    public List<WorkspaceItemConfiguration> Items { get; set; }

    /// <summary>
    /// Builds one WebContent item at position 0 in a 1x1 layout; homeAddress is stored as passed,
    /// without normalization.
    /// </summary>
    public static WorkspaceConfiguration CreateDefault(string homeAddress)
    {
      return new WorkspaceConfiguration
      {
        Version = 1,
        Layout = "1x1",
        Items = new List<WorkspaceItemConfiguration>
        {
          new WorkspaceItemConfiguration
          {
            Type = "WebContent",
            Position = 0,
            Settings = new WorkspaceItemSettings
            {
              HomeAddress = homeAddress,
              HideToolbar = false,
              HideAddress = false,
              ZoomLevel = WebContentConfiguration.DefaultZoomLevel,
              RememberLastAddress = false,
              ClearBrowsingDataOnExit = false,
              AllowBackgroundBrowser = true,
              AllowAudioNotifications = true,
              MuteAudio = false,
              IsolateBrowserInstances = false,
              EnableDevTools = false
            }
          }
        }
      };
    }

    /// <summary>
    /// Looks up the JSON with the dictionary's own key comparison only; a missing, blank or
    /// unreadable value gives null.
    /// </summary>
    public static WorkspaceConfiguration FromProperties(IDictionary<string, string> properties)
    {
      if (properties == null)
        return null;

      string json;
      if (!properties.TryGetValue(WorkspaceConfigKey, out json) || string.IsNullOrWhiteSpace(json))
        return null;

      return Deserialize(json);
    }

    /// <summary>
    /// Any deserialization exception, and any root that is not a WorkspaceConfiguration, yields
    /// null, so callers test for null instead of catching.
    /// </summary>
    public static WorkspaceConfiguration Deserialize(string json)
    {
      if (string.IsNullOrWhiteSpace(json))
        return null;

      try
      {
        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
        {
          var serializer = new DataContractJsonSerializer(typeof(WorkspaceConfiguration));
          return serializer.ReadObject(stream) as WorkspaceConfiguration;
        }
      }
      catch
      {
        return null;
      }
    }

    public string Serialize()
    {
      using (var stream = new MemoryStream())
      {
        var serializer = new DataContractJsonSerializer(typeof(WorkspaceConfiguration));
        serializer.WriteObject(stream, this);
        return Encoding.UTF8.GetString(stream.ToArray());
      }
    }

    /// <summary>
    /// Items are searched in list order, not by Position, and Type is compared case-insensitively.
    /// A matching item without settings yields a new default settings object that is not stored on
    /// the item.
    /// </summary>
    public WorkspaceItemSettings GetFirstWebContentSettings()
    {
      if (Items == null || Items.Count == 0)
        return null;

      foreach (var item in Items)
      {
        if (!string.Equals(item.Type, "WebContent", StringComparison.OrdinalIgnoreCase))
          continue;

        return item.Settings ?? new WorkspaceItemSettings();
      }

      return null;
    }

    internal static WorkspaceItemSettings GetFirstWebContentSettings(IDictionary<string, string> properties)
    {
      var configuration = FromProperties(properties);
      if (configuration == null)
        return null;

      return configuration.GetFirstWebContentSettings();
    }

    /// <summary>
    /// Checks run in order: no property bag, then JSON under WorkspaceConfig found
    /// case-insensitively, then the flat keys. Unreadable JSON is MalformedJson; JSON without a
    /// WebContent item or with a blank home address is MissingBrowserConfig. The address is only
    /// checked for being non-blank, never parsed.
    /// </summary>
    internal static Client.WorkspaceConfigError DetectError(IDictionary<string, string> properties)
    {
      if (properties == null)
        return Client.WorkspaceConfigError.MissingBrowserConfig;

      var json = WebContentConfiguration.GetString(properties, null, WorkspaceConfigKey);
      if (!string.IsNullOrWhiteSpace(json))
      {
        var configuration = Deserialize(json);

        if (configuration == null)
          return Client.WorkspaceConfigError.MalformedJson;

        var settings = configuration.GetFirstWebContentSettings();
        if (settings == null || string.IsNullOrWhiteSpace(settings.HomeAddress))
          return Client.WorkspaceConfigError.MissingBrowserConfig;

        return Client.WorkspaceConfigError.None;
      }

      // Workspaces saved without a JSON definition keep their address in the flat keys.
      var legacyAddress = WebContentConfiguration.GetString(
        properties,
        string.Empty,
        "HomeAddress",
        "Address");
      if (!string.IsNullOrWhiteSpace(legacyAddress))
        return Client.WorkspaceConfigError.None;

      return Client.WorkspaceConfigError.MissingBrowserConfig;
    }

    /// <summary>
    /// True only for an item still named with the exact placeholder whose properties report any
    /// configuration error.
    /// </summary>
    internal static bool IsUnfinishedNewWorkspace(
      string itemName,
      IDictionary<string, string> properties)
    {
      return string.Equals(itemName, NewWorkspacePlaceholderName, StringComparison.Ordinal) &&
             DetectError(properties) != Client.WorkspaceConfigError.None;
    }
  }

  [DataContract]
  internal class WorkspaceItemConfiguration
  {
    [DataMember(Name = "type")]
    public string Type { get; set; }

    [DataMember(Name = "position")]
    public int Position { get; set; }

    /// <summary>
    /// May be null in stored JSON; GetFirstWebContentSettings substitutes defaults.
    /// </summary>
    [DataMember(Name = "settings")]
    public WorkspaceItemSettings Settings { get; set; }
  }

  [DataContract]
  internal class WorkspaceItemSettings
  {
    [DataMember(Name = "homeAddress")]
    public string HomeAddress { get; set; }

    [DataMember(Name = "hideToolbar")]
    public bool HideToolbar { get; set; }

    [DataMember(Name = "hideAddress")]
    public bool HideAddress { get; set; }

    /// <summary>
    /// Initializers here apply to objects built in code; DataContractJsonSerializer does not run
    /// them, so JSON lacking this member leaves 0, and likewise false for the two flags below.
    /// </summary>
    [DataMember(Name = "zoomLevel")]
    public double ZoomLevel { get; set; } = WebContentConfiguration.DefaultZoomLevel;

    [DataMember(Name = "rememberLastAddress")]
    public bool RememberLastAddress { get; set; }

    [DataMember(Name = "clearBrowsingDataOnExit")]
    public bool ClearBrowsingDataOnExit { get; set; }

    [DataMember(Name = "allowBackgroundBrowser")]
    public bool AllowBackgroundBrowser { get; set; } = true;

    [DataMember(Name = "allowAudioNotifications")]
    public bool AllowAudioNotifications { get; set; } = true;

    [DataMember(Name = "muteAudio")]
    public bool MuteAudio { get; set; }

    [DataMember(Name = "isolateBrowserInstances")]
    public bool IsolateBrowserInstances { get; set; }

    [DataMember(Name = "enableDevTools")]
    public bool EnableDevTools { get; set; }
  }
}
