/*
 * These tests cover the files the program keeps beside the executable: group_setting.json for
 * group and client settings, the notify_lost_cam.conf marker, last_app_status.conf and the monthly
 * log under logs. Group settings live in a process-wide static store that is loaded from the
 * shared file once and written back on each UpdateSetting. Random GUID ids keep the tests from
 * overwriting one another's entries in that shared file.
 */
using GalsaVex.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace GalsaVex.Tests
{
    /// <summary>
    /// The files the program keeps beside the executable, which here is the test output folder.
    /// </summary>
    public class LocalFileTests
    {
        /// <summary>
        /// Resolves a name against the base directory, where the program's own files are written
        /// during tests.
        /// </summary>
        private static string LocalFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        [Fact]
        public void GroupSettingIsSavedAndReadBack()
        {
            // A group with no saved entry still reports an active setting.
            string id = Guid.NewGuid().ToString();
            Assert.True(new GroupModel() { id = id }.GroupSetting.IsActive);

            var group = new GroupModel() { id = id };
            // UpdateSetting takes the settings as a JSON string and writes them to the shared file
            // at once.
            group.UpdateSetting(JsonConvert.SerializeObject(new GroupSettingModel() { Discord = "https://hook.test/1", SendOnlineNotifi = true }));

            Assert.Contains(id, File.ReadAllText(LocalFile("group_setting.json")));
            Assert.Equal("https://hook.test/1", group.GroupSetting.Discord);
            // A new instance with the same id reads the saved values back from the store.
            var other = new GroupModel() { id = id };
            Assert.True(other.GroupSetting.SendOnlineNotifi);
            Assert.Equal("https://hook.test/1", other.GroupSetting.Discord);
        }

        [Fact]
        public void SettingsUnreadableAtFirstLoadAreNotOverwritten()
        {
            string kept = Guid.NewGuid().ToString();
            new GroupModel() { id = kept }.UpdateSetting(JsonConvert.SerializeObject(new GroupSettingModel() { Discord = "https://hook.test/3" }));

            // Starts the process-wide store over, as at a new start, while the file is locked.
            typeof(LocalSetting).GetField("_groupSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // FileShare.None keeps the first load after the reset from reading the file, so the
            // store starts without the saved entries.
            using (File.Open(LocalFile("group_setting.json"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // The unreadable store gives the default Discord value "".
                Assert.Equal("", new GroupModel() { id = kept }.GroupSetting.Discord);
            }

            // A save for another group must not write the half-loaded store over the file; the
            // kept entry has to survive on disk and in memory.
            new GroupModel() { id = Guid.NewGuid().ToString() }.UpdateSetting(JsonConvert.SerializeObject(new GroupSettingModel()));
            Assert.Equal("https://hook.test/3", new GroupModel() { id = kept }.GroupSetting.Discord);
            Assert.Contains(kept, File.ReadAllText(LocalFile("group_setting.json")));
        }

        [Fact]
        public void ClientSettingIsInactiveUntilUpdated()
        {
            // Unlike a group, a client with no saved entry reports an inactive setting.
            var app = new AppModel() { client_id = Guid.NewGuid().ToString() };
            Assert.False(app.AppSetting.IsActive);
            Assert.EndsWith("/setting_icon.png", app.SettingIcon);

            var changed = new List<string>();
            app.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // UpdateSetting raises PropertyChanged for SettingIcon, so a bound view switches to
            // the filled icon.
            app.UpdateSetting(JsonConvert.SerializeObject(new GroupSettingModel() { Discord = "https://hook.test/2" }));

            Assert.Contains("SettingIcon", changed);
            Assert.True(app.AppSetting.IsActive);
            Assert.Equal("https://hook.test/2", app.AppSetting.Discord);
            Assert.EndsWith("/setting_fill_icon.png", app.SettingIcon);
        }

        [Fact]
        public void NotifyLostCameraIsAMarkerFile()
        {
            // The setting is stored only as whether the marker file exists, so a new view model
            // reads the same value.
            var viewModel = new MainViewModel(() => { });
            viewModel.NotifyLostConnectCamera = true;
            Assert.True(File.Exists(LocalFile("notify_lost_cam.conf")));
            Assert.True(new MainViewModel(() => { }).NotifyLostConnectCamera);

            viewModel.NotifyLostConnectCamera = false;
            Assert.False(File.Exists(LocalFile("notify_lost_cam.conf")));
        }

        [Fact]
        public void LastAppStatusRoundTrips()
        {
            var viewModel = new MainViewModel(() => { });
            // The status map is keyed by client id, and its lost camera ids come back in the same
            // order.
            viewModel.SaveLastAppStatus(new Dictionary<string, ClientStatusInfo>()
            {
                { "c1", new ClientStatusInfo() { IsOnline = false, LostCam = new[] { "3", "7" } } }
            });

            var status = viewModel.LoadLastAppStatus();
            Assert.False(status["c1"].IsOnline);
            Assert.Equal(new[] { "3", "7" }, status["c1"].LostCam);

            // A corrupt status file loads as an empty map and does not throw.
            File.WriteAllText(LocalFile("last_app_status.conf"), "{ not json");
            Assert.Empty(viewModel.LoadLastAppStatus());
        }

        [Fact]
        public void ErrorIsLoggedUnderLogs()
        {
            string marker = Guid.NewGuid().ToString();
            // Only the inner exception's message is expected in the log; the outer message must
            // not appear.
            LogHelper.Error(new Exception("outer " + marker, new Exception("inner " + marker)), "Send email: ");

            // The log goes to logs/ under a year_month file name, so each month starts a new file.
            string log = File.ReadAllText(LocalFile(Path.Combine("logs", DateTime.Now.ToString("yyyy_MM") + "_log.txt")));
            Assert.Contains("ERROR", log);
            Assert.Contains("inner " + marker, log);
            Assert.DoesNotContain("outer " + marker, log);
        }
    }
}
