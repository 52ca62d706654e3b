/*
 * Pins down how settings are read and written: address normalising, lenient boolean and zoom
 * parsing, key lookup whatever the case, the JSON workspace configuration and its error detection,
 * and WorkspaceProperties.Build, which turns a workspace's stored properties into the published
 * name-value set. Data-driven cases use xUnit theories. DetectErrorCases builds its JSON with
 * CreateDefault and Serialize, so those cases follow whatever the configuration writes.
 */
using System;
using System.Collections.Generic;
using WebContent.Client;
using Xunit;

namespace WebContent.Tests
{
    /// <summary>WebContentConfiguration, WorkspaceConfiguration and WorkspaceProperties.Build.</summary>
    public class ConfigurationRulesTests
    {
        /// <summary>
        /// Trimmed http or https input is kept as an absolute URI. Input without a scheme,
        /// including a host with a port or a bracketed IPv6 address, gets https. Other schemes, a
        /// missing host, a port above 65535 and blank input are refused.
        /// </summary>
        [Theory]
        [InlineData("http://example.com/a?b=1", "http://example.com/a?b=1")]
        [InlineData(" https://example.com ", "https://example.com/")]
        [InlineData("example.com/path#top", "https://example.com/path#top")]
        [InlineData("localhost:8080/", "https://localhost:8080/")]
        [InlineData("[::1]:8080", "https://[::1]:8080/")]
        [InlineData("ftp://example.com", null)]
        [InlineData("mailto:someone@example.com", null)]
        [InlineData("http://", null)]
        [InlineData("localhost:99999", null)]
        [InlineData("   ", null)]
        public void TryCreateNavigationUriKeepsHttpMakesBareHostsHttpsAndRefusesTheRest(string address, string expected)
        {
            Uri uri;
            bool accepted = WebContentConfiguration.TryCreateNavigationUri(address, out uri);

            // accepted is true exactly when a uri is expected, and a refused address leaves uri
            // null.
            Assert.Equal(expected != null, accepted);
            Assert.Equal(expected, uri?.AbsoluteUri);
        }

        [Fact]
        public void AddressNormalizingFallsBackToTheFallbackThenToTheDefaultHome()
        {
            // NormalizeHomeAddress tries the address, then the fallback, then Strings.HomeAddress.
            // NormalizeOptionalAddress has no fallback and gives an empty string for anything
            // refused or null.
            Assert.Equal("https://example.com/", WebContentConfiguration.NormalizeHomeAddress("example.com"));
            Assert.Equal("https://fallback.example/", WebContentConfiguration.NormalizeHomeAddress("ftp://x", "fallback.example"));
            Assert.Equal(Strings.HomeAddress, WebContentConfiguration.NormalizeHomeAddress(null, "mailto:x@y.z"));
            Assert.Equal(Strings.HomeAddress, WebContentConfiguration.NormalizeHomeAddress(""));
            Assert.Equal("https://example.com/", WebContentConfiguration.NormalizeOptionalAddress("example.com"));
            Assert.Equal(string.Empty, WebContentConfiguration.NormalizeOptionalAddress("ftp://example.com"));
            Assert.Equal(string.Empty, WebContentConfiguration.NormalizeOptionalAddress(null));
        }

        /// <summary>
        /// Words are trimmed and compared whatever their case: yes, on, enabled, 1, y and true give
        /// true; no, off, disabled, 0 and n give false; anything else, null included, gives the
        /// default.
        /// </summary>
        [Theory]
        [InlineData(" Yes ", false, true)]
        [InlineData("on", false, true)]
        [InlineData("enabled", false, true)]
        [InlineData("1", false, true)]
        [InlineData("y", false, true)]
        [InlineData("TRUE", false, true)]
        [InlineData("OFF", true, false)]
        [InlineData("no", true, false)]
        [InlineData("disabled", true, false)]
        [InlineData("0", true, false)]
        [InlineData("n", true, false)]
        [InlineData("maybe", true, true)]
        [InlineData(null, true, true)]
        public void ParseBooleanKnowsItsWordsAndOtherwiseGivesTheDefault(string value, bool defaultValue, bool expected)
        {
            Assert.Equal(expected, WebContentConfiguration.ParseBoolean(value, defaultValue));
        }

        /// <summary>
        /// Parsed values are clamped to 25 through 500. Text that does not parse gives the default,
        /// itself clamped, so default 10 becomes 25. NaN instead gives 100, not the default 120.
        /// </summary>
        [Theory]
        [InlineData("125.5", 100, 125.5)]
        [InlineData("1000", 100, 500)]
        [InlineData("10", 100, 25)]
        [InlineData("abc", 120, 120)]
        [InlineData(null, 10, 25)]
        [InlineData("NaN", 120, 100)]
        public void ParseZoomLevelParsesInvariantAndClamps(string value, double defaultValue, double expected)
        {
            Assert.Equal(expected, WebContentConfiguration.ParseZoomLevel(value, defaultValue));
        }

        /// <summary>
        /// Clamping comes before rounding to a whole number: 125.6 gives 126, 600 gives 500 and NaN
        /// gives 100.
        /// </summary>
        [Theory]
        [InlineData(125.6, "126")]
        [InlineData(600, "500")]
        [InlineData(double.NaN, "100")]
        public void FormatZoomLevelClampsThenRounds(double value, string expected)
        {
            Assert.Equal(expected, WebContentConfiguration.FormatZoomLevel(value));
        }

        [Fact]
        public void GetStringTakesTheFirstKeyWithAValueAndMatchesDictionaryKeysWhateverTheirCase()
        {
            // With a provider, keys are tried in order and blank values are skipped, so "Blank"
            // yields nothing and "Second" wins. A null provider gives the default.
            var values = new Dictionary<string, string> { ["Blank"] = "  ", ["Second"] = "two", ["Third"] = "three" };
            Func<string, string> provider = key => values.TryGetValue(key, out string value) ? value : null;

            Assert.Equal("two", WebContentConfiguration.GetString(provider, "default", "Missing", "", "Blank", "Second", "Third"));
            Assert.Equal("default", WebContentConfiguration.GetString(provider, "default", "Missing"));
            Assert.Equal("default", WebContentConfiguration.GetString((Func<string, string>)null, "default", "Second"));

            // Dictionary keys match whatever their case. Of two entries that differ only in case,
            // the one added first is returned here, and a later key is tried when the earlier ones
            // are absent.
            var properties = new Dictionary<string, string> { ["homeaddress"] = "lower", ["HOMEADDRESS"] = "upper", ["Address"] = "exact" };
            Assert.Equal("lower", WebContentConfiguration.GetString(properties, null, "HomeAddress"));
            Assert.Equal("exact", WebContentConfiguration.GetString(properties, null, "Address"));
            Assert.Equal("exact", WebContentConfiguration.GetString(properties, null, "Missing", "address"));
        }

        [Fact]
        public void WorkspaceConfigurationRoundTripsUnderItsJsonKeyNames()
        {
            // CreateDefault makes one web content item and keeps the home address as given,
            // without normalising. The round trip keeps the edited settings and the defaults:
            // background browser on, isolation off.
            WorkspaceConfiguration configuration = WorkspaceConfiguration.CreateDefault("example.com");
            configuration.Items[0].Settings.MuteAudio = true;
            configuration.Items[0].Settings.ZoomLevel = 150;

            string json = configuration.Serialize();
            WorkspaceItemSettings read = WorkspaceConfiguration.Deserialize(json).GetFirstWebContentSettings();

            // Each setting must appear under its camelCase JSON name. A renamed key would no
            // longer be read from JSON that uses the old name.
            foreach (string key in new[] { "version", "layout", "items", "type", "position", "settings", "homeAddress", "hideToolbar",
                "hideAddress", "zoomLevel", "rememberLastAddress", "clearBrowsingDataOnExit", "allowBackgroundBrowser",
                "allowAudioNotifications", "muteAudio", "isolateBrowserInstances", "enableDevTools" })
            {
                Assert.Contains("\"" + key + "\":", json);
            }

            Assert.Equal("example.com", read.HomeAddress);
            Assert.True(read.MuteAudio);
            Assert.Equal(150, read.ZoomLevel);
            Assert.True(read.AllowBackgroundBrowser);
            Assert.False(read.IsolateBrowserInstances);
            // Malformed or blank JSON deserialises to null instead of throwing.
            Assert.Null(WorkspaceConfiguration.Deserialize("{not json"));
            Assert.Null(WorkspaceConfiguration.Deserialize(" "));
        }

        /// <summary>
        /// A non-blank WorkspaceConfig decides alone: malformed JSON gives MalformedJson, and JSON
        /// with a blank home address or no web content item gives MissingBrowserConfig even beside
        /// a flat HomeAddress. A blank or absent WorkspaceConfig falls back to a non-blank
        /// HomeAddress or Address. Null or empty properties count as missing, and key case does not
        /// matter.
        /// </summary>
        public static IEnumerable<object[]> DetectErrorCases()
        {
            string configured = WorkspaceConfiguration.CreateDefault("https://example.com/").Serialize();
            string unconfigured = WorkspaceConfiguration.CreateDefault(" ").Serialize();
            string otherType = "{\"items\":[{\"type\":\"Camera\",\"settings\":{\"homeAddress\":\"https://example.com/\"}}]}";
            yield return new object[] { null, Client.WorkspaceConfigError.MissingBrowserConfig };
            yield return new object[] { new Dictionary<string, string>(), Client.WorkspaceConfigError.MissingBrowserConfig };
            yield return new object[] { new Dictionary<string, string> { ["WorkspaceConfig"] = configured }, Client.WorkspaceConfigError.None };
            yield return new object[] { new Dictionary<string, string> { ["workspaceconfig"] = "{not json", ["HomeAddress"] = "x" }, Client.WorkspaceConfigError.MalformedJson };
            yield return new object[] { new Dictionary<string, string> { ["WorkspaceConfig"] = unconfigured, ["HomeAddress"] = "x" }, Client.WorkspaceConfigError.MissingBrowserConfig };
            yield return new object[] { new Dictionary<string, string> { ["WorkspaceConfig"] = otherType }, Client.WorkspaceConfigError.MissingBrowserConfig };
            yield return new object[] { new Dictionary<string, string> { ["WorkspaceConfig"] = " ", ["Address"] = "x" }, Client.WorkspaceConfigError.None };
            yield return new object[] { new Dictionary<string, string> { ["HomeAddress"] = " " }, Client.WorkspaceConfigError.MissingBrowserConfig };
        }

        [Theory]
        [MemberData(nameof(DetectErrorCases))]
        public void DetectErrorLetsJsonDecideAloneAndFallsBackToTheLegacyKeys(Dictionary<string, string> properties, Client.WorkspaceConfigError expected)
        {
            Assert.Equal(expected, WorkspaceConfiguration.DetectError(properties));
        }

        [Fact]
        public void AnUnfinishedNewWorkspaceHasThePlaceholderNameAndAnUnusableConfiguration()
        {
            // A workspace is unfinished only when its name equals the placeholder exactly, case
            // included, and its configuration is unusable.
            var unusable = new Dictionary<string, string> { ["WorkspaceConfig"] = WorkspaceConfiguration.CreateDefault("").Serialize() };
            var usable = new Dictionary<string, string> { ["HomeAddress"] = "https://example.com/" };

            Assert.True(WorkspaceConfiguration.IsUnfinishedNewWorkspace("Enter a name", unusable));
            Assert.False(WorkspaceConfiguration.IsUnfinishedNewWorkspace("Enter a name", usable));
            Assert.False(WorkspaceConfiguration.IsUnfinishedNewWorkspace("enter a name", unusable));
        }

        [Fact]
        public void GetFirstWebContentSettingsTakesTheFirstWebContentItemWhateverItsCase()
        {
            // The lower-case "webcontent" item still matches and has no settings, so defaults come
            // back (null home address, default zoom) rather than the third item's settings.
            var configuration = new WorkspaceConfiguration
            {
                Items = new List<WorkspaceItemConfiguration>
                {
                    new WorkspaceItemConfiguration { Type = "Camera", Settings = new WorkspaceItemSettings { HomeAddress = "camera" } },
                    new WorkspaceItemConfiguration { Type = "webcontent" },
                    new WorkspaceItemConfiguration { Type = "WebContent", Settings = new WorkspaceItemSettings { HomeAddress = "second" } }
                }
            };

            WorkspaceItemSettings settings = configuration.GetFirstWebContentSettings();

            Assert.Null(settings.HomeAddress);
            Assert.Equal(WebContentConfiguration.DefaultZoomLevel, settings.ZoomLevel);
            // No web content item, or unreadable JSON in the properties, gives null.
            Assert.Null(new WorkspaceConfiguration { Items = new List<WorkspaceItemConfiguration>() }.GetFirstWebContentSettings());
            Assert.Null(WorkspaceConfiguration.GetFirstWebContentSettings(new Dictionary<string, string> { ["WorkspaceConfig"] = "{not json" }));
        }

        [Fact]
        public void BuildPublishesTheJsonSettingsUnderTheWorkspaceId()
        {
            // The JSON settings win over the flat HomeAddress, and their blank home address falls
            // to the fallback with https added. Zoom 900 is published as 500. HideAddress is
            // published False beside HideToolbar True although it was set. The source's InstanceId
            // is ignored in favour of the workspace id, and DefinitionFingerprint equals Compute
            // over the same name and source.
            Guid workspaceId = Guid.NewGuid();
            WorkspaceConfiguration configuration = WorkspaceConfiguration.CreateDefault("");
            configuration.Items[0].Settings.HideToolbar = true;
            configuration.Items[0].Settings.HideAddress = true;
            configuration.Items[0].Settings.ZoomLevel = 900;
            configuration.Items[0].Settings.EnableDevTools = true;
            var source = new Dictionary<string, string>
            {
                ["WorkspaceConfig"] = configuration.Serialize(),
                ["InstanceId"] = Guid.NewGuid().ToString(),
                ["HomeAddress"] = "https://flat.example/"
            };

            Dictionary<string, string> published = WorkspaceProperties.Build(workspaceId, "Name", source, "fallback.example");

            Assert.Equal(workspaceId.ToString(), published["WorkspaceId"]);
            Assert.Equal("Name", published["WorkspaceName"]);
            Assert.Equal(WorkspaceDefinitionFingerprint.Compute("Name", source), published["DefinitionFingerprint"]);
            Assert.Equal(workspaceId.ToString(), published["InstanceId"]);
            Assert.Equal("https://fallback.example/", published["HomeAddress"]);
            Assert.Equal("True", published["HideToolbar"]);
            Assert.Equal("False", published["HideAddress"]);
            Assert.Equal("500", published["ZoomLevel"]);
            Assert.Equal("True", published["EnableDevTools"]);
            Assert.Equal("True", published["AllowBackgroundBrowser"]);
        }

        [Fact]
        public void BuildReadsFlatPropertiesWithTheirDefaultsAndAConfiguredInstanceId()
        {
            // Flat properties use the lenient boolean words and a normalised Address, and a
            // configured InstanceId is kept. A null source publishes the fallback home address,
            // the given id, zoom 100, background browser and audio notifications on, and
            // remembering the last address and isolation off.
            Guid instanceId = Guid.NewGuid();
            var source = new Dictionary<string, string>
            {
                ["Address"] = "example.com",
                ["HideToolbar"] = "yes",
                ["HideAddress"] = "true",
                ["InstanceId"] = instanceId.ToString(),
                ["MuteAudio"] = "on"
            };

            Dictionary<string, string> published = WorkspaceProperties.Build(Guid.NewGuid(), "Flat", source, "fallback.example");
            Dictionary<string, string> empty = WorkspaceProperties.Build(Guid.Empty, "Empty", null, "fallback.example");

            Assert.Equal(instanceId.ToString(), published["InstanceId"]);
            Assert.Equal("https://example.com/", published["HomeAddress"]);
            Assert.Equal("True", published["HideToolbar"]);
            Assert.Equal("False", published["HideAddress"]);
            Assert.Equal("True", published["MuteAudio"]);
            Assert.Equal("https://fallback.example/", empty["HomeAddress"]);
            Assert.Equal(Guid.Empty.ToString(), empty["InstanceId"]);
            Assert.Equal("100", empty["ZoomLevel"]);
            Assert.Equal("True", empty["AllowBackgroundBrowser"]);
            Assert.Equal("True", empty["AllowAudioNotifications"]);
            Assert.Equal("False", empty["RememberLastAddress"]);
            Assert.Equal("False", empty["IsolateBrowserInstances"]);
        }
    }
}
