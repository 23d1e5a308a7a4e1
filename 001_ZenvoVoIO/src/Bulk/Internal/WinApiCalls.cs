using System;
using System.Runtime.InteropServices;

namespace ZenvoVo.IO.Bulk.Internal;

internal static class WinApiCalls
{
    [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
    private static extern UInt32 _GetLastError();

    /// <summary>
    /// WinAPI GetLastError. Pointless to import to other framework implementations.
    /// </summary>
    public static UInt32 GetLastError()
    {
        // GetLastError exists only in kernel32, so on other platforms this returns 0 instead of
        // calling into a library that is not there.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return 0;

        // Read this right after the failing native call, since any later native call may overwrite
        // the thread's last error.
        return _GetLastError();
    }
}
