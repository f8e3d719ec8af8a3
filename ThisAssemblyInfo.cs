// Assembly attributes of EsentInterop and WinApi, taken from each project's ThisAssembly constants.
using System.Reflection;

[assembly: AssemblyVersion(ThisAssembly.AssemblyVersion)]
[assembly: AssemblyFileVersion(ThisAssembly.AssemblyFileVersion)]
[assembly: AssemblyInformationalVersion(ThisAssembly.AssemblyInformationalVersion)]
[assembly: AssemblyTitle(ThisAssembly.AssemblyTitle)]
[assembly: AssemblyConfiguration(ThisAssembly.AssemblyConfiguration)]
