/// <summary>
/// Holds literal build constants for the assembly: its configuration, version strings, name, root
/// namespace, the source commit id, the commit timestamps as UTC ticks, and release flags. Nothing
/// here is computed, and the DateTime fields are built from fixed tick counts.
/// </summary>
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "1.0.2.30374";
    internal const string AssemblyInformationalVersion = "1.0.2+76a6067385";
    internal const string AssemblyName = "Resto.Front.Api.MiveVia";
    internal const string AssemblyVersion = "1.0.0.0";
    internal const string GitCommitId = "76a6067385f8239f2633ee4e84599625e17ca2e1";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal static readonly global::System.DateTime GitCommitAuthorDate = new global::System.DateTime(639306031550000000L, global::System.DateTimeKind.Utc);
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(639306031550000000L, global::System.DateTimeKind.Utc);
    internal const string RootNamespace = "Resto.Front.Api.MiveVia";
}
