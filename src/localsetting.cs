/*
 * Keeps per-group setting strings in group_setting.json in the application's base directory,
 * loaded lazily into one static list. Every lookup and save takes the same lock and loads first. A
 * save then writes the whole list back to the file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace GalsaVex
{
    public static class LocalSetting
    {
        /// <summary>
        /// Stays null until the first load and is non-null after any load.
        /// </summary>
        private static List<LocalGroupSetting> _groupSettings = null;
        private static object _lock = new object();
        /// <summary>
        /// Set when reading or parsing the file throws, which makes the next LoadGroupSettings try
        /// the file again.
        /// </summary>
        private static bool _loadFailed = false;

        public static string FindGroupSetting(string groupID)
        {
            lock (_lock)
            {
                LoadGroupSettings();
                // Returns null when no entry has this group id.
                return _groupSettings.Find(new Predicate<LocalGroupSetting>((x) => x.GroupID == groupID))?.Setting;
            }
        }

        public static void SaveGroupSetting(string groupID,string setting)
        {
            lock (_lock)
            {
                LoadGroupSettings();
                // Updates the first entry with this group id in place, or adds a new one, so
                // repeated saves for one id keep a single entry.
                var check = _groupSettings.Find(new Predicate<LocalGroupSetting>((x) => x.GroupID == groupID));
                if (check != null) check.Setting = setting;
                else
                    _groupSettings.Add(new LocalGroupSetting() { GroupID = groupID, Setting = setting });
                SaveGroupSettings();
            }
        }

        static void SaveGroupSettings()
        {
            try
            {
                // Write errors are swallowed, and the in-memory list keeps the change for the rest
                // of the run.
                var json = JsonConvert.SerializeObject(_groupSettings);
                File.WriteAllText(GetLocalGroupSettingFile(), json);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Must run under _lock. After it returns _groupSettings is never null, even when the file
        /// is missing, unreadable or holds JSON null. An unreadable file is read again on the next
        /// call, so a save does not overwrite the settings that could not be read.
        /// </summary>
        static void LoadGroupSettings()
        {
            // Once a load has succeeded, later calls return at once.
            if (_groupSettings != null && !_loadFailed) return;
            try
            {
                var jsonFile = GetLocalGroupSettingFile();
                if (File.Exists(jsonFile))
                {
                    // A file that holds JSON null leaves the list null here, and the finally block
                    // replaces it.
                    _groupSettings = JsonConvert.DeserializeObject<List<LocalGroupSetting>>(File.ReadAllText(jsonFile));
                }
                _loadFailed = false;


            }
            catch (Exception)
            {
                _loadFailed = true;
            }
            finally
            {
                if (_groupSettings == null) _groupSettings = new List<LocalGroupSetting>(); 
            }
        }

        private static string GetLocalGroupSettingFile()
        {
            // The file sits beside the application's binaries, not in a per-user folder.
            var rootFolder = AppDomain.CurrentDomain.BaseDirectory;
            var jsonFile = Path.Combine(rootFolder, "group_setting.json");
            return jsonFile;
        }
    }
}
