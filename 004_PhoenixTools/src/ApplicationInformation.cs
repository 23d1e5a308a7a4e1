using System;
using System.IO;
using System.Reflection;

namespace PhoenixTools;

/// <summary>
/// Version, build date and embedded resources of this program.
/// </summary>
public static class ApplicationInformation
{
    private static readonly Assembly Executing = Assembly.GetExecutingAssembly();

    /// <summary>Gets the assembly version of the program.</summary>
    public static Version ExecutingAssemblyVersion => Executing.GetName().Version;

    /// <summary>Gets when the program file was built (its last write time).</summary>
    public static DateTime CompileDate => File.GetLastWriteTime(Executing.Location);

    /// <summary>Returns the program's file version, e.g. "2.5.31.0".</summary>
    public static string GetApplicationVersion() =>
        Executing.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? ExecutingAssemblyVersion.ToString();

    /// <summary>
    /// Opens a resource embedded in the program, named relative to the root namespace (e.g.
    /// "Resources.time_zones.txt"); null when there is none.
    /// </summary>
    public static Stream GetResourceStream(string name) =>
        Executing.GetManifestResourceStream(typeof(ApplicationInformation).Namespace + "." + name);
}
