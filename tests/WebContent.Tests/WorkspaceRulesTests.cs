/*
 * Tests the static workspace rules directly, with no server. These rules cover home-address
 * precedence, filtering of visible workspaces, definition fingerprints, whether a view item is
 * current, the instance-property registry and seed, session recording and restore, and config
 * error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WebContent.Client;
using Xunit;

namespace WebContent.Tests
{
    /// <summary>The workspace rules under the Smart Client tabs.</summary>
    public class WorkspaceRulesTests
    {
        [Fact]
        public void HomeAddressPrefersTheJsonSettingsThenHomeAddressThenAddress()
        {
            var json = new Dictionary<string, string>
            {
                ["WorkspaceConfig"] = WorkspaceConfiguration.CreateDefault("json.example").Serialize(),
                ["HomeAddress"] = "home.example"
            };

            // JSON settings win even when HomeAddress is also present.
            Assert.Equal("json.example", new WorkspaceDefinition(Guid.Empty, "W", json).HomeAddress);
            Assert.Equal("home.example", new WorkspaceDefinition(Guid.Empty, "W",
                new Dictionary<string, string> { ["Address"] = "address.example", ["HomeAddress"] = "home.example" }).HomeAddress);
            Assert.Equal("address.example", new WorkspaceDefinition(Guid.Empty, "W",
                new Dictionary<string, string> { ["Address"] = "address.example" }).HomeAddress);
            // A null name and null properties give an empty string, not null.
            Assert.Equal(string.Empty, new WorkspaceDefinition(Guid.Empty, null, null).HomeAddress);
        }

        [Fact]
        public void SelectVisibleKeepsNamedPermittedWorkspacesInOrder()
        {
            var first = new WorkspaceDefinition(Guid.NewGuid(), "First", null);
            var unnamed = new WorkspaceDefinition(Guid.NewGuid(), " ", null);
            var denied = new WorkspaceDefinition(Guid.NewGuid(), "Denied", null);
            var second = new WorkspaceDefinition(Guid.NewGuid(), "Second", null);
            // The list mixes a null entry, a blank name, a workspace that is not permitted and two
            // valid ones in reverse alphabetical order. Only second and then first survive, in
            // list order rather than by name.
            var definitions = new List<WorkspaceDefinition> { second, null, unnamed, denied, first };
            var permitted = new HashSet<Guid> { first.Id, second.Id, unnamed.Id };

            Assert.Equal(new[] { second, first }, WorkspaceDefinition.SelectVisible(definitions, permitted));
            // A null permitted set yields no workspaces at all.
            Assert.Empty(WorkspaceDefinition.SelectVisible(definitions, null));
        }

        [Fact]
        public void FingerprintIgnoresOrderTreatsNullAsEmptyAndCoversTheName()
        {
            var ordered = new Dictionary<string, string> { ["a"] = "1", ["b"] = null };
            // The same pair in a different order, with null replaced by "", must give the same
            // fingerprint.
            var reversed = new Dictionary<string, string> { ["b"] = string.Empty, ["a"] = "1" };

            string fingerprint = WorkspaceDefinitionFingerprint.Compute("Name", ordered);

            Assert.Equal(fingerprint, WorkspaceDefinitionFingerprint.Compute("Name", reversed));
            Assert.NotEqual(fingerprint, WorkspaceDefinitionFingerprint.Compute("Other", ordered));
            Assert.NotEqual(fingerprint, WorkspaceDefinitionFingerprint.Compute("Name", new Dictionary<string, string> { ["a"] = "2", ["b"] = "" }));
            // The fingerprint is exactly 64 lowercase hexadecimal digits.
            Assert.Matches("^[0-9a-f]{64}$", fingerprint);
        }

        [Fact]
        public void AViewItemIsCurrentOnlyForTheSameWorkspaceIdAndFingerprint()
        {
            Guid workspaceId = Guid.NewGuid();
            var persisted = new Dictionary<string, string> { ["workspaceid"] = workspaceId.ToString(), ["DefinitionFingerprint"] = "abc" };

            Assert.True(WorkspaceViewItemSync.IsCurrent(persisted, workspaceId, "abc"));
            // The fingerprint comparison is case-sensitive, so "ABC" does not match "abc".
            Assert.False(WorkspaceViewItemSync.IsCurrent(persisted, workspaceId, "ABC"));
            Assert.False(WorkspaceViewItemSync.IsCurrent(persisted, Guid.NewGuid(), "abc"));
            // An empty expected fingerprint, null properties, an unparseable id and a missing
            // fingerprint each make the item not current.
            Assert.False(WorkspaceViewItemSync.IsCurrent(persisted, workspaceId, ""));
            Assert.False(WorkspaceViewItemSync.IsCurrent(null, workspaceId, "abc"));
            Assert.False(WorkspaceViewItemSync.IsCurrent(new Dictionary<string, string> { ["WorkspaceId"] = "not a guid", ["DefinitionFingerprint"] = "abc" }, workspaceId, "abc"));
            Assert.False(WorkspaceViewItemSync.IsCurrent(new Dictionary<string, string> { ["WorkspaceId"] = workspaceId.ToString() }, workspaceId, "abc"));
        }

        [Fact]
        public void InstancePropertiesKeepACopyIgnoreTheEmptyIdAndSeedOnlyWhatDiffers()
        {
            Guid instanceId = Guid.NewGuid();
            var properties = new Dictionary<string, string> { ["HomeAddress"] = "https://a/" };

            WorkspaceInstanceProperties.Register(instanceId, properties);
            properties["HomeAddress"] = "https://changed/";
            WorkspaceInstanceProperties.Register(Guid.Empty, properties);

            Assert.True(WorkspaceInstanceProperties.TryGet(instanceId, out IReadOnlyDictionary<string, string> registered));
            Assert.Equal("https://a/", registered["HomeAddress"]);
            Assert.False(WorkspaceInstanceProperties.TryGet(Guid.Empty, out _));

            var current = new Dictionary<string, string> { ["Same"] = "1", ["Changed"] = "old" };
            var definition = new Dictionary<string, string> { ["Same"] = "1", ["Changed"] = "new", ["Added"] = "x" };
            // Only keys whose current value differs are seeded, in the definition's order. "Added"
            // has no current value, so it counts as differing.
            IReadOnlyList<KeyValuePair<string, string>> seed = WorkspaceInstanceProperties.ComputeSeed(
                key => current.TryGetValue(key, out string value) ? value : null, definition);

            Assert.Equal(new[] { "Changed=new", "Added=x" }, seed.Select(entry => entry.Key + "=" + entry.Value));
            // A null value getter gives an empty seed.
            Assert.Empty(WorkspaceInstanceProperties.ComputeSeed(null, definition));
        }

        [Fact]
        public void SessionStateServesARecordingOnlyUnderItsFingerprintUntilReset()
        {
            Guid instanceId = Guid.NewGuid();

            // The recorded URL is trimmed, and a record under a blank fingerprint does not replace
            // the existing one.
            WorkspaceSessionState.Record(instanceId, "fingerprint", " https://example.com/page ");
            WorkspaceSessionState.Record(instanceId, " ", "https://ignored/");

            Assert.Equal("https://example.com/page", WorkspaceSessionState.TryGetRecordedUrl(instanceId, "fingerprint"));
            Assert.Null(WorkspaceSessionState.TryGetRecordedUrl(instanceId, "other"));
            // Reset reports true only when something was removed, so the second Reset returns
            // false. Guid.Empty never resets.
            Assert.True(WorkspaceSessionState.Reset(instanceId));
            Assert.False(WorkspaceSessionState.Reset(instanceId));
            Assert.Null(WorkspaceSessionState.TryGetRecordedUrl(instanceId, "fingerprint"));
            Assert.False(WorkspaceSessionState.Reset(Guid.Empty));
        }

        /// <summary>
        /// A recording wins even when remember is false. A blank recording falls back to the
        /// remembered address only if remember is true, and otherwise to home. With everything
        /// blank or null, the result is null.
        /// </summary>
        [Theory]
        [InlineData("https://recorded/", "https://last/", false, "https://home/", "https://recorded/")]
        [InlineData(" ", "https://last/", true, "https://home/", "https://last/")]
        [InlineData(null, "https://last/", false, "https://home/", "https://home/")]
        [InlineData(null, " ", true, null, null)]
        public void RestoreAddressIsTheRecordingThenTheRememberedAddressThenHome(string recorded, string last, bool remember, string home, string expected)
        {
            Assert.Equal(expected, WorkspaceSessionState.ResolveRestoreAddress(recorded, last, remember, home));
        }

        /// <summary>
        /// A reset happens when the fingerprint goes from none to "a" or from "a" to "b". An
        /// unchanged fingerprint or a blank update does not reset.
        /// </summary>
        [Theory]
        [InlineData(null, "a", true)]
        [InlineData("a", "b", true)]
        [InlineData("a", "a", false)]
        [InlineData("a", " ", false)]
        public void ADefinitionUpdateResetsOnlyOnANewNonBlankFingerprint(string previous, string updated, bool expected)
        {
            Assert.Equal(expected, WorkspaceSessionState.ShouldResetOnDefinitionUpdate(previous, updated));
        }

        [Fact]
        public void ConfigErrorTextDescribesEachErrorAndNothingElse()
        {
            Assert.Equal(Strings.WorkspaceConfigErrorMalformedJson, WorkspaceConfigErrorText.Describe(Client.WorkspaceConfigError.MalformedJson));
            Assert.Equal(Strings.WorkspaceConfigErrorMissingBrowserConfig, WorkspaceConfigErrorText.Describe(Client.WorkspaceConfigError.MissingBrowserConfig));
            Assert.Equal(string.Empty, WorkspaceConfigErrorText.Describe(Client.WorkspaceConfigError.None));
            // None and an undefined value such as 99 both describe as an empty string.
            Assert.Equal(string.Empty, WorkspaceConfigErrorText.Describe((Client.WorkspaceConfigError)99));
        }
    }
}
