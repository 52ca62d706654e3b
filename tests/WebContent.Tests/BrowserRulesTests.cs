/*
 * Exercises the rules behind shared browsers: a BrowserRegistry keyed by id that creates each
 * browser once and counts references, ownership tokens that lapse at End, the address bar's
 * warning state, and the user key and data folder that browser profiles derive from the login.
 * xUnit builds a new class instance per test, so every fact gets its own registry and a fresh id.
 * The profile-folder fact sets and resets the shared StandInServer user.
 */
using System;
using System.IO;
using VideoOS.Platform;
using VideoOS.Platform.Login;
using WebContent.Client;
using Xunit;

namespace WebContent.Tests
{
    /// <summary>The rules under the shared browsers, the address bar and the browser profiles.</summary>
    public class BrowserRulesTests
    {
        /// <summary>
        /// Test browser whose Reclaimed counter records how often a reclaim callback ran on it, so
        /// assertions can tell whether the registry reclaimed it.
        /// </summary>
        private sealed class Browser
        {
            public int Reclaimed;
        }

        private readonly BrowserRegistry<Browser> _registry = new BrowserRegistry<Browser>();
        private readonly Guid _id = Guid.NewGuid();

        [Fact]
        public void RegistryCreatesOnceAndCountsReferences()
        {
            // created counts factory calls, so the second GetOrCreate must return the same
            // instance without calling its factory.
            int created = 0;
            Browser browser = _registry.GetOrCreate(_id, id => { created++; return new Browser(); });

            Assert.Same(browser, _registry.GetOrCreate(_id, id => { created++; return new Browser(); }));
            Assert.Equal(1, created);
            // AddReference returns the new count, 1 then 2. ReleaseReference returns what remains
            // and stays at 0 on the third release instead of going negative.
            Assert.Equal(1, _registry.AddReference(_id));
            Assert.Equal(2, _registry.AddReference(_id));
            Assert.Equal(1, _registry.ReleaseReference(_id, b => b.Reclaimed++));
            Assert.Equal(0, _registry.ReleaseReference(_id, b => b.Reclaimed++));
            Assert.Equal(0, _registry.ReleaseReference(_id, b => b.Reclaimed++));
            // Reaching zero references neither forgets the id nor runs the callback; reclaiming
            // has to be asked for with Reclaim.
            Assert.True(_registry.IsTracked(_id));
            Assert.Equal(0, browser.Reclaimed);
        }

        [Fact]
        public void ReclaimWaitsForTheLastReleaseUnlessANewReferenceCancelsIt()
        {
            Browser browser = _registry.GetOrCreate(_id, id => new Browser());
            _registry.AddReference(_id);
            _registry.AddReference(_id);

            // Reclaim while two references are held is deferred: the first release leaves the
            // browser tracked, and the second, reaching 0, runs the callback once and drops
            // tracking.
            _registry.Reclaim(_id, b => b.Reclaimed++);
            _registry.ReleaseReference(_id, b => b.Reclaimed++);
            Assert.True(_registry.IsTracked(_id));
            _registry.ReleaseReference(_id, b => b.Reclaimed++);
            Assert.False(_registry.IsTracked(_id));
            Assert.Equal(1, browser.Reclaimed);

            // A reference added after Reclaim cancels the pending reclaim, so releasing both
            // references back to 0 leaves the browser tracked and unreclaimed.
            Browser kept = _registry.GetOrCreate(_id, id => new Browser());
            _registry.AddReference(_id);
            _registry.Reclaim(_id, b => b.Reclaimed++);
            _registry.AddReference(_id);
            _registry.ReleaseReference(_id, b => b.Reclaimed++);
            _registry.ReleaseReference(_id, b => b.Reclaimed++);
            Assert.True(_registry.IsTracked(_id));
            Assert.Equal(0, kept.Reclaimed);

            // With no references held, Reclaim runs the callback at once.
            _registry.Reclaim(_id, b => b.Reclaimed++);
            Assert.Equal(1, kept.Reclaimed);
        }

        [Fact]
        public void RemoveTrackingForgetsWithoutReclaiming()
        {
            Browser browser = _registry.GetOrCreate(_id, id => new Browser());
            _registry.AddReference(_id);
            _registry.Reclaim(_id, b => b.Reclaimed++);

            // RemoveTracking drops the pending reclaim and the count together, so the later
            // release finds nothing and never calls back.
            _registry.RemoveTracking(_id);
            _registry.ReleaseReference(_id, b => b.Reclaimed++);

            Assert.False(_registry.IsTracked(_id));
            Assert.Equal(0, _registry.GetReferenceCount(_id));
            Assert.Equal(0, browser.Reclaimed);
        }

        [Fact]
        public void OwnershipTokensLastUntilEnd()
        {
            var ownership = new CallbackOwnership();
            // A captured token stays current until End invalidates it, while a token captured
            // after End is current again.
            long token = ownership.Capture();

            Assert.True(ownership.IsCurrent(token));
            ownership.End();
            Assert.False(ownership.IsCurrent(token));
            Assert.True(ownership.IsCurrent(ownership.Capture()));
        }

        [Fact]
        public void AddressBarWarningStaysUntilAnAcceptedEntryOrClear()
        {
            var addressBar = new AddressBarInteraction();
            Uri uri;

            // An ftp address is rejected and leaves a warning built from the entered text.
            Assert.Equal(AddressEntryOutcome.Rejected, addressBar.HandleEnter("ftp://example.com", false, out uri));
            Assert.Equal(string.Format(Strings.InvalidAddressMessage, "ftp://example.com"), addressBar.WarningMessage);
            // While the warning is active, an Enter with the second argument true is ignored with
            // a null uri, even for an acceptable address, and the warning stays.
            Assert.Equal(AddressEntryOutcome.IgnoredRepeat, addressBar.HandleEnter("example.com", true, out uri));
            Assert.Null(uri);
            Assert.True(addressBar.IsWarningActive);
            // The same text without the flag is accepted, gains https and a trailing slash, and
            // clears the warning.
            Assert.Equal(AddressEntryOutcome.Accepted, addressBar.HandleEnter("example.com", false, out uri));
            Assert.Equal("https://example.com/", uri.AbsoluteUri);
            Assert.False(addressBar.IsWarningActive);

            addressBar.HandleEnter("", false, out uri);
            // ClearWarning resets the message to null whatever the last entry left.
            addressBar.ClearWarning();
            Assert.Null(addressBar.WarningMessage);
        }

        /// <summary>
        /// The key takes the first non-blank of identity, fully qualified name and user name, trims
        /// it, and replaces backslash, slash, colon and space with underscores, keeping dots and
        /// non-ASCII letters. When all three are blank, the key is empty.
        /// </summary>
        [Theory]
        [InlineData("S-1-5-21", "DOMAIN\\bob", "bob", "S-1-5-21")]
        [InlineData(" ", "DOMAIN\\bob", "bob", "DOMAIN_bob")]
        [InlineData(null, "", " bob ", "bob")]
        [InlineData(null, null, " ", "")]
        [InlineData("Zoë/../a:b c", null, null, "Zoë_.._a_b_c")]
        public void ProfileKeyTakesTheFirstIdentityAndKeepsOnlySafeCharacters(string identity, string fullName, string name, string expected)
        {
            Assert.Equal(expected, BrowserProfileKey.DeriveUserKey(identity, fullName, name));
        }

        [Fact]
        public void ProfileFolderIsPerLoggedInUserAndSharedWhenNobodyIsLoggedIn()
        {
            // The folder is the profile root under roaming application data plus the user's key,
            // or the root itself with nobody logged in. The user is reset before the asserts, so
            // the shared server ends logged out even if one fails.
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), BrowserProfileKey.DataFolderRootName);
            StandInServer.Instance.User = new LoginSettings { FullyQualifiedUserName = "DOMAIN\\alice", UserName = "alice" };
            string userFolder = BrowserProfileIdentity.GetUserDataFolder();
            StandInServer.Instance.User = null;

            Assert.Equal(Path.Combine(root, "DOMAIN_alice"), userFolder);
            Assert.Equal(root, BrowserProfileIdentity.GetUserDataFolder());
        }
    }
}
