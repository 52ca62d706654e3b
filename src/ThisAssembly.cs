/// <summary>
/// Holds build metadata as constants: the build configuration, assembly and file version strings,
/// the assembly name, the source commit id with its author and commit timestamps in UTC, two
/// release flags and the root namespace, for code that reports which build is running.
/// </summary>
static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "0.1.113.45074";
    internal const string AssemblyInformationalVersion = "0.1.113+b01283655c";
    internal const string AssemblyName = "WebContent";
    internal const string AssemblyVersion = "0.1.0.0";
    internal const string GitCommitId = "b01283655c4c172714c11e51982968897c68e39e";
    internal static readonly global::System.DateTime GitCommitAuthorDate = new global::System.DateTime(639289844850000000L, global::System.DateTimeKind.Utc);
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(639289844850000000L, global::System.DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "WebContent";
}
