using Microsoft.Win32;
using System;
using System.IO;

namespace XMC
{
    /// <summary>
    /// Values shared by the settings classes. No WPF type is touched here, so they load under Mono.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The Windows accent colour as "#AARRGGBB", or Windows' default blue where it isn't set.
        /// </summary>
        public static readonly string SystemAccentColor =
            Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\DWM", "ColorizationColor", null) is int color
                ? "#" + color.ToString("X8")
                : "#FF0078D7";

        public const int TextMeterPercentWidth = 28;

        public static readonly string VersionString = typeof(Constants).Assembly.GetName().Version.ToString(3);

        public static readonly string XMetersUserDirPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "XMeters");

        /// <summary>
        /// The settings file that the band reads.
        /// </summary>
        public static readonly string XMetersConfigPath = Path.Combine(XMetersUserDirPath, "config.json");
    }
}
