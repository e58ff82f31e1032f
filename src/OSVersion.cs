/*
 * Reads the operating system caption and version once through a WMI query and caches them in
 * static fields. It maps the version to the profile folder suffix that Helper.SetUserProfileSource
 * appends to the template path.
 */
using System.Linq;
using System;
using System.Management;
namespace UOFF
{
    class OSVersion
    {
        /// <summary>
        /// Fills both cached values from the first Win32_OperatingSystem instance. A missing
        /// Version property falls back to 0.0.0.0.
        /// </summary>
        private static void init()
        {
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem"))
            {
                var set = mos.Get().OfType<ManagementObject>();
                caption = set.FirstOrDefault().GetPropertyValue("Caption").ToString() ?? "Unknown";
                version = new Version((set.FirstOrDefault().GetPropertyValue("Version") ?? "0.0.0.0").ToString());
            }
        }

        public static string Caption
        {
            get
            {
                // Either getter triggers init, which fills both fields, so the query runs at most
                // once while it succeeds.
                if (caption == null) init();
                return caption;
            }
        }

        public static Version Version
        {
            get
            {
                if (version == null)
                {
                    init();
                }
                return version;
            }

        }

        public static string ProfileExtension()
        {
            if (version == null) init();
            if (version.Major == 6)
            {
                if (version.Minor == 1)
                {
                    profileExtension= "v2";
                }
                else if(version.Minor == 3)    
                {
                    profileExtension = "v4";
                }
                else
                {
                    profileExtension = "notSupported";
                }
            }
            else if (version.Major == 10)
            {
                profileExtension = "v6";
            }
            else
            {
                profileExtension = "notSupported";
            }

            return profileExtension;
        }

        private static String caption = null;
        private static Version version = null;
        private static String profileExtension = null;
    }
}
