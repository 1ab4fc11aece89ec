using System;

namespace RalveTra.Utils
{
    public static class ToolUtils
    {
        /// <summary>
        /// 0 on Unix, 1 on Windows.
        /// </summary>
        public static int UnixOrWindows => Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX ? 0 : 1;
    }
}
