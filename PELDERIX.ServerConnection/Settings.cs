/*
 * Holds process-wide settings: the locally saved LocalSettings, the data and application folders,
 * and values read from the assembly or app config. CreateAndInitConfig must run before anything
 * reads LocalSetting. It migrates files out of the old per-user folder when no DataFolder is
 * configured, loads the JSON config file, or creates and saves a default one. The config file name
 * depends on ApiPath, so each backend environment keeps a separate file in the same data folder.
 * SaveConfig and SaveProxy write the current LocalSetting back as indented JSON.
 */
using PELDERIX.PrintAgent3.Models;
using log4net;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PELDERIX.ServerConnection
{
    public static class Settings
    {
        private const string AppName = "Print Agent 3";
        public static LocalSettings LocalSetting { get; set; }


        public static string ConfigFilePath
        {
            get
            {
                String environmentSuffix = "";
                String apiPath = ConfigurationManager.AppSettings["ApiPath"] ?? "https://dev-ps3.printagent.example";
                if (apiPath.Contains("-"))
                {
                    environmentSuffix = "-" + apiPath.Substring(0, apiPath.IndexOf("-")).Replace("https://", "").Replace("http://", "");
                }
                return DataFolder + "\\appconfig" + environmentSuffix + ".txt";
            }
        }

        /// <summary>
        /// Migration runs first so that a file moved from the old location is found at the new
        /// path. A missing file, or one that deserializes to null, is replaced by a new default
        /// LocalSettings that is saved at once. Invalid JSON throws out of this method.
        /// </summary>
        internal static void CreateAndInitConfig()
        {
            EventLogging.Write(ConfigFilePath);
            MigrateConfigFileLocation();
            if (File.Exists(ConfigFilePath))
            {
                LocalSetting = JsonConvert.DeserializeObject<LocalSettings>(File.ReadAllText(ConfigFilePath));
            }
            if (LocalSetting == null)
            {
                // Create
                LocalSetting = new PrintAgent3.Models.LocalSettings();
                SaveConfig();
            }
        }
        /// <summary>
        /// Runs only when no DataFolder is configured, because only then does DataFolder point at
        /// the machine-wide folder this method fills. It moves each file from the per-user local
        /// application data folder into that folder, then deletes the old folder.
        /// </summary>
        private static void MigrateConfigFileLocation()
        {
            if (ConfigurationManager.AppSettings["DataFolder"] != null) return;

            // for users that have earlier versions, they would have the appconfig in local app data folder. Need to move that over.
            try
            {
                DirectoryInfo oldDir = new System.IO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + AppName);
                if (oldDir.Exists)
                {
                    DirectoryInfo newDir = new System.IO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + AppName);
                    if (!newDir.Exists)
                    {
                        newDir.Create();
                    }
                    FileInfo[] files = oldDir.GetFiles();
                    foreach (FileInfo f in files)
                    {
                        // MoveTo throws if a file with the same name already exists at the target,
                        // which ends the migration with the remaining files left in place.
                        f.MoveTo(newDir.FullName + "\\" + f.Name);
                    }
                    // Delete without recursion succeeds only on an empty folder, so any subfolder
                    // sends control to the catch.
                    oldDir.Delete();
                }
            }
            catch
            {
                // do nothing, since we are planning on using DataFolder as fall back.
            }
        }

        /// <summary>
        /// Creates DataFolder if needed and overwrites the config file. Failures go to the console
        /// and trace output and are not thrown, so callers cannot tell that the save failed.
        /// </summary>
        public static void SaveConfig()
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(DataFolder);
                if (!dir.Exists)
                {
                    dir.Create();
                }

                var json = Newtonsoft.Json.JsonConvert.SerializeObject(LocalSetting, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(ConfigFilePath, json);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("========ERROR==========");
                Console.WriteLine(ex.Message);
                Trace.Write(ex);
            }
        }

        public static string AppFolder
        {
            get
            {
                // Takes the executing assembly's path up to its last backslash, which is the
                // folder holding this library.
                var info = new DirectoryInfo(Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\")));
                return info.FullName;
            }
        }

        public static string DataFolder
        {
            get
            {
                if (ConfigurationManager.AppSettings["DataFolder"] != null)
                {
                    return new DirectoryInfo(ConfigurationManager.AppSettings["DataFolder"]).FullName;
                }
                else
                {
                    var info = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + AppName);
                    return info.FullName;
                }
            }
        }
        /// <summary>
        /// Stores the proxy values and writes them to disk right away. The username is cleared when
        /// authentication is off, while password and domain are stored as given; Proxy ignores
        /// those two without a username.
        /// </summary>
        internal static void SaveProxy(bool useProxy, string proxy, string port, bool useAuthentication, string username, string password, string domain)
        {
            LocalSetting.HasProxy = useProxy;
            LocalSetting.ProxyServer = proxy;
            LocalSetting.ProxyPort = port;
            LocalSetting.ProxyUsername = useAuthentication ? username : null;
            LocalSetting.ProxyDomain = domain;
            LocalSetting.ProxyPassword = password;
            SaveConfig();
        }

        public static bool IsLinked { get; internal set; }
        public static PrintServerSharedModels.PrintAgentV3 PrintAgent { get; internal set; }
        public static string Version
        {
            get
            {
                // Uses the entry assembly, the service executable, and not this library. The value
                // is sent in the X-SS-Version header.
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Fixed value sent as the query parameter of the negotiate request.
        /// </summary>
        public static string Company
        {
            get
            {
                return "pelderix";
            }
        }
    }
}
