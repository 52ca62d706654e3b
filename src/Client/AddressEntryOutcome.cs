namespace WebContent.Client
{
    /// <summary>Outcome of committing an address entry.</summary>
    internal enum AddressEntryOutcome
    {
        /// <summary>Navigation was requested.</summary>
        Accepted,
        /// <summary>The entry was refused.</summary>
        Rejected,
        /// <summary>The entry repeats the one already being loaded.</summary>
        IgnoredRepeat
    }
}
