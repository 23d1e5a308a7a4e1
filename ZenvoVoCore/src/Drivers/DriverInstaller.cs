using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ZenvoVo.Drivers;

/// <summary>
/// Checks for and installs one Windows driver package, known by its INF file name.
/// </summary>
public class DriverInstaller
{
    private readonly string _infName;

    /// <summary>Creates the installer of the driver package <paramref name="infName"/> (e.g. "agm4010.inf").</summary>
    public DriverInstaller(string infName)
    {
        _infName = infName;
    }

    // The package is looked for in the Drivers folder beside the program.
    private string PackagePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drivers", _infName);

    /// <summary>
    /// Returns whether the package is in the Windows driver store (listed under
    /// HKLM\SYSTEM\DriverDatabase\DriverInfFiles). Always false where there is no such registry.
    /// </summary>
    public bool IsInstalled()
    {
        using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\DriverDatabase\DriverInfFiles\" + _infName);
        return key != null;
    }

    /// <summary>
    /// Adds the package to the driver store and installs it with pnputil (asking for elevation),
    /// and waits for it.
    /// </summary>
    /// <returns>Whether pnputil reported success.</returns>
    /// <exception cref="FileNotFoundException">The package is not beside the program.</exception>
    public bool TryInstall()
    {
        if (!File.Exists(PackagePath))
        {
            throw new FileNotFoundException("Driver package not found", PackagePath);
        }

        var start = new ProcessStartInfo("pnputil.exe", $"/add-driver \"{PackagePath}\" /install")
        {
            UseShellExecute = true,
            Verb = "runas",
        };
        using var process = Process.Start(start);
        process.WaitForExit();
        return process.ExitCode == 0;
    }
}
