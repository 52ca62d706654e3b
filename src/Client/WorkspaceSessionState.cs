using System;
using System.Collections.Concurrent;

namespace WebContent.Client
{
    /// <summary>
    /// Manual Workspace/browser session orchestration helpers, kept pure so the documented manual flow (Workspace reopen →
    /// last page; RememberLastAddress restore; reset-before-new-tab; settings-update reset) is unit testable
    /// without the SDK or a WebView2 environment.
    ///
    /// Invariants:
    /// * A recorded URL is bound to the exact workspace definition (fingerprint) it was recorded under: ID reuse
    ///   with different settings/toolbar config can never carry a URL over.
    /// * Recording only the newest committed URL keeps "one committed URL per browser instance" semantics.
    /// * A URL belonging to a workspace the user never actually entered (credential URLs!) must be wiped by
    ///   <see cref="Reset"/>/<see cref="ShouldResetOnDefinitionUpdate"/> instead.
    /// </summary>
    internal static class WorkspaceSessionState
    {
        /// <summary>
        /// A URL is stored only together with the fingerprint it was recorded under, and it is
        /// served only for that same fingerprint.
        /// </summary>
        private sealed class SessionEntry
        {
            public string Fingerprint;
            public string Url;
        }

        /// <summary>
        /// One entry per instance key, shared by the whole process; a new Record replaces the old
        /// entry.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, SessionEntry> _byInstanceKey =
            new ConcurrentDictionary<Guid, SessionEntry>();

        /// <summary>
        /// Records the most recent committed page URL for a browser identity, bound to the workspace definition
        /// fingerprint it was recorded under (normally <see cref="WebContentConfiguration.InstanceKey"/> →
        /// definition fingerprint). Overwrites any previous recording for the identity.
        /// </summary>
        public static void Record(Guid instanceKey, string fingerprint, string url)
        {
            // An empty key or a blank fingerprint or URL is ignored, and the stored URL is
            // trimmed.
            if (instanceKey == Guid.Empty || string.IsNullOrWhiteSpace(fingerprint) || string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            _byInstanceKey[instanceKey] = new SessionEntry { Fingerprint = fingerprint, Url = url.Trim() };
        }

        /// <summary>
        /// The URL recorded for the identity and definition <em>fingerprint</em>, or <c>null</c> when nothing
        /// matching was recorded — including the case where the recording was made under a different fingerprint
        /// (ID reuse with a changed workspace definition must start at the home address).
        /// </summary>
        public static string TryGetRecordedUrl(Guid instanceKey, string fingerprint)
        {
            if (instanceKey == Guid.Empty || string.IsNullOrWhiteSpace(fingerprint))
            {
                return null;
            }

            if (!_byInstanceKey.TryGetValue(instanceKey, out SessionEntry entry))
            {
                return null;
            }

            // A recording made for a different definition must never be served.
            if (!string.Equals(entry.Fingerprint, fingerprint, StringComparison.Ordinal) || string.IsNullOrWhiteSpace(entry.Url))
            {
                return null;
            }

            return entry.Url;
        }

        /// <summary>
        /// Manual-reset bookkeeping: drops any recording for the identity no matter which fingerprint it was made
        /// under. Callers must wipe browser user data whenever this returned <c>true</c>.
        /// </summary>
        public static bool Reset(Guid instanceKey)
        {
            if (instanceKey == Guid.Empty)
            {
                return false;
            }

            SessionEntry removed;
            // Returns true only when an entry was actually removed.
            return _byInstanceKey.TryRemove(instanceKey, out removed);
        }

        /// <summary>
        /// URL the restored tab should open. Runtime navigation history (recorded URL) >
        /// persisted last address (only when <paramref name="rememberLastAddress"/>) > configured home address.
        /// Callers must not blank an in-memory hidden tab's existing URL before this preference is applied.
        /// </summary>
        public static string ResolveRestoreAddress(string recordedUrl, string persistedLastAddress, bool rememberLastAddress, string homeAddress)
        {
            // A blank recorded URL falls through; the persisted address is used only when
            // rememberLastAddress is set, and the home address may itself be null.
            if (!string.IsNullOrWhiteSpace(recordedUrl))
            {
                return recordedUrl;
            }

            if (rememberLastAddress && !string.IsNullOrWhiteSpace(persistedLastAddress))
            {
                return persistedLastAddress;
            }

            return homeAddress;
        }

        /// <summary>
        /// Whether an updated source property snapshot represents a changed workspace definition, so a live
        /// browser must drop its state and restart from its (possibly new) home page.
        /// </summary>
        public static bool ShouldResetOnDefinitionUpdate(string previousFingerprint, string updatedFingerprint)
        {
            // A blank new fingerprint never triggers a reset; a null previous fingerprint counts
            // as empty, so the first non-blank fingerprint does trigger one.
            if (string.IsNullOrWhiteSpace(updatedFingerprint))
            {
                return false;
            }

            return !string.Equals(previousFingerprint ?? string.Empty, updatedFingerprint, StringComparison.Ordinal);
        }
    }
}
