/*
 * Reads and writes the program's settings as named values under one HKEY_CURRENT_USER subkey, with
 * every property going through the same private helpers. GetValue opens the key read-only and
 * falls back to the caller's default both when the key is missing and when the value is missing;
 * SetValue creates the key when needed. Booleans are stored as the integers 1 and 0, and a size is
 * stored as separate width and height values. The last two properties report facts about the
 * running process and the OS, not stored settings.
 */
using System;
using System.Drawing;
using Microsoft.Win32;

namespace Quarevel.Misc
{
    /// <summary>
    /// The program's settings, each kept under the current user's registry key, with a default when unset.
    /// </summary>
    public static class RegistryAccess
    {
        /// <summary>
        /// The key under HKEY_CURRENT_USER that holds the settings.
        /// </summary>
        public const string SettingsKey = @"Software\ZaltaNix";

        private static object GetValue(string name, object defaultValue)
        {
            // OpenSubKey returns null when the key does not exist yet, for example before any
            // setting was ever saved; the next line handles that case.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue);
            }
        }

        private static void SetValue(string name, object value)
        {
            // CreateSubKey opens the key for writing and creates it first if it is absent, so the
            // first save works on a fresh profile.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue(name, value);
            }
        }

        private static bool GetBool(string name, bool defaultValue)
        {
            // The default goes in as 1 or 0, so a missing value converts the same way a stored one
            // does. Any non-zero stored number reads as true; for example, 2 gives true.
            return Convert.ToInt32(GetValue(name, defaultValue ? 1 : 0)) != 0;
        }

        private static void SetBool(string name, bool value)
        {
            SetValue(name, value ? 1 : 0);
        }

        public static bool UseLightUISkin
        {
            get { return GetBool("UseLightUISkin", false); }
        }

        public static ESchemeType CurrentScheme
        {
            get { return UseLightUISkin ? ESchemeType.Light : ESchemeType.Dark; }
        }

        public static bool SaveSettingsWithImage
        {
            get { return GetBool("SaveSettingsWithImage", true); }
            set { SetBool("SaveSettingsWithImage", value); }
        }

        public static bool IsRealEstateMode
        {
            get { return GetBool("IsRealEstateMode", false); }
        }

        public static bool UseMemoryManager
        {
            get { return GetBool("UseMemoryManager", false); }
        }

        public static int ResizeSizeSelectedIndex
        {
            get { return Convert.ToInt32(GetValue("ResizeSizeSelectedIndex", 0)); }
            set { SetValue("ResizeSizeSelectedIndex", value); }
        }

        public static Size ResizeSizeCustomSize
        {
            get
            {
                // Each axis is stored under its own name and defaults to 0, so an unset custom
                // size reads as 0×0.
                return new Size(Convert.ToInt32(GetValue("ResizeSizeCustomWidth", 0)),
                    Convert.ToInt32(GetValue("ResizeSizeCustomHeight", 0)));
            }
            set
            {
                SetValue("ResizeSizeCustomWidth", value.Width);
                SetValue("ResizeSizeCustomHeight", value.Height);
            }
        }

        public static bool ToneMappingAdvancedSettingsDisclosed
        {
            get { return GetBool("ToneMappingAdvancedSettingsDisclosed", false); }
            set { SetBool("ToneMappingAdvancedSettingsDisclosed", value); }
        }

        /// <summary>
        /// True on Windows XP (NT 5.x) and older Windows.
        /// </summary>
        public static bool IsXpOrLower
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                // XP reports 5.1 and gives true, while Vista reports 6.0 and gives false. Non-NT
                // platforms always give false here.
                return os.Platform == PlatformID.Win32NT && os.Version.Major < 6;
            }
        }

        /// <summary>
        /// True when the process runs with 64-bit pointers, so that window message parameters are 64 bits wide.
        /// </summary>
        public static bool IsPlatform64Bits
        {
            get { return Environment.Is64BitProcess; }
        }
    }
}
