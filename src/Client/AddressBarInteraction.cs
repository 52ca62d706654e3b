/*
 * Turns an Enter press in the address bar into an outcome. Repeated presses are ignored, an
 * address that parses into a navigation URI is accepted and clears any warning, and one that does
 * not parse stores a formatted warning message.
 */
using System;

namespace WebContent.Client
{
    internal sealed class AddressBarInteraction
    {
        private string _warningMessage;

        internal AddressEntryOutcome HandleEnter(string rawAddress, bool isRepeat, out Uri uri)
        {
            uri = null;

            // Repeats return before any parsing, so the stored warning stays as it was.
            if (isRepeat)
            {
                return AddressEntryOutcome.IgnoredRepeat;
            }

            if (WebContentConfiguration.TryCreateNavigationUri(rawAddress, out uri))
            {
                _warningMessage = null;
                return AddressEntryOutcome.Accepted;
            }

            _warningMessage = string.Format(Strings.InvalidAddressMessage, rawAddress);
            return AddressEntryOutcome.Rejected;
        }

        /// <summary>
        /// A warning stays active from a rejected address until the next accepted address or a
        /// ClearWarning call.
        /// </summary>
        internal bool IsWarningActive
        {
            get { return _warningMessage != null; }
        }

        internal string WarningMessage
        {
            get { return _warningMessage; }
        }

        internal void ClearWarning()
        {
            _warningMessage = null;
        }
    }
}
