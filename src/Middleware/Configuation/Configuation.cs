/*
 * Holds the product's constants and derived paths, and reads and writes its version data.
 * AppEnvironment places the data, log, version and lock paths under the common application data
 * folder, and places two executables in the application's base directory. VersionInfo reads and
 * writes XML with the same element names on both sides, so a saved file reads back unchanged.
 * KTMP3System takes the version value from a text file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Configuation
{
    public static class AppEnvironment
    {
        public const string ProductName = "ZenneVio Music Player";
        public const SourceLevels LoggerLevel = SourceLevels.Information;
        public const string DeviceDetectVendor = "ZenneVio";
        public const string DeviceDetectProduct = "KTMP3";
        public const string DeviceDescription = "ZenneVio music player";
        public const string FirmInfoFileName = "FirmInfo.ini";

        public static readonly string CommonAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductName);
        public static readonly string LogFolder = Path.Combine(CommonAppDataFolder, "Log");
        public static readonly string CurrentVersionInfoPath = Path.Combine(CommonAppDataFolder, "VersionInfo.xml");
        public static readonly string MainAppPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenneVioMusicPlayer.exe");
        public static readonly string UpdateToolPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateTool.exe");
        /// <summary>
        /// The lock depends only on whether the file exists: IsAppLocked checks for it, and
        /// AppUnlock deletes it, which does nothing if it is already gone.
        /// </summary>
        private static readonly string m_LockPath = Path.Combine(CommonAppDataFolder, "App.lock");

        public static void ShareFolder(string folder) => Directory.CreateDirectory(folder);

        public static bool IsAppLocked() => File.Exists(m_LockPath);

        public static void AppUnlock() => File.Delete(m_LockPath);

        public static void KillApplication(string path)
        {
            // Processes are matched by file name without extension, so a path ending in Tool.exe
            // kills every process named Tool.
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)))
            {
                process.Kill();
            }
        }

        public static void StartApplication(string path, string arguments = "") => Process.Start(path, arguments);
    }

    public class FirmwareInfo
    {
        public string Version { get; set; }
    }

    public class VersionInfo
    {
        private string m_Path;

        public bool AutoUpdate { get; private set; } = true;
        public FirmwareInfo FirmwareInfo { get; } = new FirmwareInfo();

        public VersionInfo(string path)
        {
            m_Path = path;
            // With no file, the defaults stand: AutoUpdate is true and Version is null. A file
            // that is present needs both the AutoUpdate and FirmwareInfo elements, because the
            // bool cast and the chained Element call fail when either is missing.
            if (File.Exists(path))
            {
                XElement root = XElement.Load(path);
                AutoUpdate = (bool)root.Element("AutoUpdate");
                FirmwareInfo.Version = (string)root.Element("FirmwareInfo").Element("Version");
            }
        }

        /// <summary>
        /// For example, the output is
        /// &lt;VersionInfo&gt;&lt;AutoUpdate&gt;true&lt;/AutoUpdate&gt;&lt;FirmwareInfo&gt;&lt;Version&gt;2.0&lt;/Version&gt;&lt;/FirmwareInfo&gt;&lt;/VersionInfo&gt;.
        /// A null Version is written as an empty element and reads back as an empty string.
        /// </summary>
        public void SaveVersionInfo() => new XElement("VersionInfo", new XElement("AutoUpdate", AutoUpdate),
            new XElement("FirmwareInfo", new XElement("Version", FirmwareInfo.Version))).Save(m_Path);
    }

    public class KTMP3System
    {
        public string Version { get; private set; }

        public KTMP3System(string path)
        {
            // Substring(8) skips the eight characters of "Version=", so "Version= 1.1 " gives
            // "1.1". A file with no such line makes First throw.
            Version = File.ReadAllLines(path).First(line => line.StartsWith("Version=")).Substring(8).Trim();
        }
    }
}
