using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Provides information about this assembly, and allows strongly-typed access to certain build-time values.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.5.107.25444")]
[ExcludeFromCodeCoverage]
static partial class ThisAssembly {
    /// <summary>
    /// The label given to the Configuration used to build this Configuration.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The version to use for the AssemblyFileVersionAttribute.
    /// </summary>
    internal const string AssemblyFileVersion = "1.7.9.38731";

    /// <summary>
    /// The version to use for the AssemblyInformationalVersion.
    /// </summary>
    internal const string AssemblyInformationalVersion = "1.7.9+974b24dcfe";

    /// <summary>
    /// The name to use for the AssemblyName.
    /// </summary>
    internal const string AssemblyName = "ICDTextAnalyzers";

    /// <summary>
    /// The title to use for the AssemblyName attribute.
    /// </summary>
    internal const string AssemblyTitle = "ICDTextAnalyzers";

    /// <summary>
    /// The version to use for the AssemblyVersionAttribute.
    /// </summary>
    internal const string AssemblyVersion = "1.7.0.0";

    /// <summary>
    /// The full SHA-1 Git commit ID of the build.
    /// </summary>
    internal const string GitCommitId = "974b24dcfe17754251ddd70bc58579da2b45460c";

    /// <summary>
    /// The root namespace of the project.
    /// </summary>
    internal const string RootNamespace = "ICDTextAnalyzers";

    /// <summary>
    /// The date of the commit indicated by <see cref="GitCommitId"/>, as an ISO 8601 formatted string.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639044414700000000, System.DateTimeKind.Utc);

    /// <summary>
    /// A value indicating whether this build was identified as a "release" build.
    /// </summary>
    /// <remarks>
    /// A build is considered to be a "release" build if all the following conditions apply.
    /// <list type="bullet">
    /// <item>The "PublicRelease" MSBuild property is set to "true".</item>
    /// <item>The version has no prerelease tag (e.g. "-beta" or "-rc.1").</item>
    /// </list>
    /// </remarks>
    internal const bool IsPublicRelease = false;

    /// <summary>
    /// A value indicating whether this build has a prerelease tag, and isn't to be publicly shared.
    /// </summary>
    /// <remarks>
    /// Note that a build may yield a prerelease version and still have <see cref="IsPublicRelease"/> set to <c>true</c>.
    /// </remarks>
    internal const bool IsPrerelease = false;
}
