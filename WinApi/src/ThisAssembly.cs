#pragma warning disable SA1300

using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.5.113.2217")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(638325401300000000L, System.DateTimeKind.Utc);
    internal const string AssemblyConfiguration = "ZaltaVex Desktop Client - Release";
    internal const string AssemblyFileVersion = "9.2.2157.0";
    internal const string AssemblyInformationalVersion = "9.2.2157+5b4954246f";
    internal const string AssemblyName = "WinApi";
    internal const string AssemblyTitle = "WinApi";
    internal const string AssemblyVersion = "9.2.0.0";
    internal const string GitCommitId = "5b4954246fed96338ced330e95b6724589fd2de8";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "WinApi";
}
