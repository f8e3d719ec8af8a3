using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

/// <summary>Provides values from the version control system at the time of compilation.</summary>
[ExcludeFromCodeCoverage, GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.3.37.35081")]
internal static class ThisAssembly
{
	/// <summary>The assembly version.</summary>
	internal const string AssemblyVersion = "8.2.0.0";

	/// <summary>The assembly file version.</summary>
	internal const string AssemblyFileVersion = "8.2.1459.0";

	/// <summary>The assembly informational version.</summary>
	internal const string AssemblyInformationalVersion = "8.2.1459+fa7d2a41eb";

	/// <summary>The assembly name.</summary>
	internal const string AssemblyName = "EsentInterop";

	/// <summary>The assembly title.</summary>
	internal const string AssemblyTitle = "EsentInterop";

	/// <summary>The assembly configuration.</summary>
	internal const string AssemblyConfiguration = "ZaltaVex Desktop Client - Release";

	/// <summary>The git commit ID of HEAD at time of build.</summary>
	internal const string GitCommitId = "fa7d2a41ebde1a1925ed90f6feeb6ab264e5f3fa";

	/// <summary>The git commit date of HEAD at time of build.</summary>
	internal static readonly System.DateTime GitCommitDate = new System.DateTime(637574593120000000l, System.DateTimeKind.Utc);

	/// <summary>A value indicating whether this build is from a publicly-tagged release.</summary>
	internal const bool IsPublicRelease = false;

	/// <summary>A value indicating whether this build is made available on a public feed.</summary>
	internal const bool IsPrerelease = false;

	/// <summary>The root namespace.</summary>
	internal const string RootNamespace = "EsentInterop";
}
