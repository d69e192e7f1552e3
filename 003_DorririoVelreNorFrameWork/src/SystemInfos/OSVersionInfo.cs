using System;

namespace Dorririo.VelreNor.FrameWork.SystemInfos
{
    /// <summary>
    /// Version checks of the running Windows (Vista is NT 6.0, Windows 7 is NT 6.1); false on any other system.
    /// </summary>
    public class OSVersionInfo
    {
        public static bool IsWindowsVistaOrGreater
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 0); }
        }

        public static bool IsWindows7OrGreater
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 1); }
        }
    }
}
