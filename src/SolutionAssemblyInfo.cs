using System.Reflection;

[assembly: AssemblyVersion(SolutionVersion.DefaultAssemblyVersion)]
[assembly: AssemblyFileVersion(SolutionVersion.AssemblyFileVersion)]
[assembly: AssemblyInformationalVersion(SolutionVersion.AssemblyInformationalVersion)]
[assembly: AssemblyProduct(SolutionVersion.AssemblyProduct)]
[assembly: AssemblyCopyright(SolutionVersion.DefaultCopyright)]
