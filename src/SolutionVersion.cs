/// <summary>
/// Shared version and product strings; the three version constants are kept identical.
/// </summary>
internal static class SolutionVersion
{
	public const string DefaultAssemblyVersion = "1.5.35.5";
	
	public const string AssemblyFileVersion = "1.5.35.5";
	
	public const string AssemblyInformationalVersion = "1.5.35.5";
	
	public const string AssemblyProduct = "DVB-IPTV software decoder for movistar+ (v1.5 \"Kruger 60\" Alpha 3c)";
	
	public const string ProductVersion = "1.5 \"Kruger 60\" Alpha 3c";
	
	public const string DefaultCopyright = "Copyright (C) 2014-2015, TelsaNex and contributors";
}
