/*
 * Drives the main window. A background thread counts seconds and, on each cycle, has the UI thread
 * fetch groups and clients over HTTP, render them grouped and filtered, and send alerts for status
 * changes. allApps is the shared client list: LoadApps replaces it under lockCS, and rendering and
 * alerting read it through CloneApps. NotifyApps compares each client with lastAppStatus, the
 * snapshot loaded from and saved to disk by the view model, and produces offline, back-online and
 * lost-camera messages. SendNotifiAsync then routes each message to the client's own Discord or
 * mail target, else to its group's, else to a shared Discord message.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalsaVex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Type-1 clients whose Version is below this are left out of allApps in LoadApps.
        /// </summary>
        private const long MIN_VERSION_SUPPORT = 4000000090003;
        /// <summary>
        /// Seconds counted by AutoLoadAppTimerProc between reloads; also the counter's starting
        /// value and the basis of the countdown text.
        /// </summary>
        private const int AUTO_RELOAD_APPS_TIMES = 120;

        /// <summary>
        /// Static and fetched only while null. CloneGroups clears and refills the Apps list of
        /// these same objects on each render.
        /// </summary>
        public static List<GroupModel> allGroups;
        private List<AppModel> allApps = new List<AppModel>();
        private MainViewModel viewModel;
        private bool _isAppExited;
        /// <summary>
        /// Keyed by client_id. NotifyApps updates it and writes it back to disk at the end of each
        /// run.
        /// </summary>
        private Dictionary<string, ClientStatusInfo> lastAppStatus = new Dictionary<string, ClientStatusInfo>();

        /// <summary>
        /// Guards allApps between the rewrite in LoadApps and the copies made by CloneApps.
        /// </summary>
        private object lockCS = new object();

        public MainWindow()
        {
            InitializeComponent();
            viewModel = new MainViewModel(HandleFilter);
            // Loads the saved snapshot before the first reload, so a client already recorded as
            // offline is not reported again after a restart.
            lastAppStatus = viewModel.LoadLastAppStatus();
            this.DataContext = viewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AutoLoadAppTimer();
        }

        /// <summary>
        /// Skips rendering while filterContent is disabled, which LoadApps does for the span of a
        /// load; LoadApps renders once the new list is in.
        /// </summary>
        private void HandleFilter()
        {
            if (!filterContent.IsEnabled)
                return;

            RenderApps();
        }

        private void AutoLoadAppTimer()
        {
            // Background thread, so it does not keep the process alive after the window closes.
            new Thread(new ThreadStart(AutoLoadAppTimerProc))
            {
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// The counter starts at the limit, so the first pass reloads at once. Trace: the reload
        /// pass resets it to 0 and shows 02:00. The next passes compare 0 through 119, step it to 1
        /// through 120 and show 01:59 down to 00:00. The pass that compares 120 reloads again. The
        /// loop ends within a second of _isAppExited being set.
        /// </summary>
        private void AutoLoadAppTimerProc()
        {
            int countReloadAppTime = AUTO_RELOAD_APPS_TIMES; // init

            while (!_isAppExited)
            {
                if (countReloadAppTime++ >= AUTO_RELOAD_APPS_TIMES)
                {
                    countReloadAppTime = 0;
                    // LoadApps touches controls, so it runs on the UI thread. Because it is async
                    // void, Invoke returns at its first await rather than at the end of the load.
                    this.Dispatcher.Invoke(LoadApps);
                }

                this.Dispatcher.Invoke(() =>
                {
                    viewModel.ReloadTimeCount = GetReloadTimeCount(countReloadAppTime);
                });

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Builds alerts from changes since the last run. Type codes: 0 offline, 1 back online, 2
        /// camera lost. Group-routed messages go into notifies, keyed by group_id. Back-online
        /// messages for clients with their own setting go into appNotifies, keyed by client_id, at
        /// most one per client.
        /// </summary>
        private void NotifyApps()
        {
            List<AppModel> clonedApps = CloneApps();

            if (clonedApps.Count == 0)
                return;

            Dictionary<string, List<NotifyAppInfo>> notifies = new Dictionary<string, List<NotifyAppInfo>>();

            Dictionary<string, string> appNotifies = new Dictionary<string, string>();

            foreach (AppModel app in clonedApps)
            {
                // offline notification
                if (!app.IsOnline && app.IsNotify)
                {
                    // Alerts only on a change. A client already recorded as offline was reported
                    // before and is skipped. A client with no record yet alerts and gets a new
                    // record.
                    if (lastAppStatus.ContainsKey(app.client_id))
                    {
                        if (lastAppStatus[app.client_id].IsOnline == app.IsOnline)
                        {
                            continue;
                        }
                    }

                    if (!lastAppStatus.ContainsKey(app.client_id))
                    {
                        lastAppStatus.Add(app.client_id, new ClientStatusInfo(app));
                    }
                    else
                    {
                        lastAppStatus[app.client_id].IsOnline = app.IsOnline;
                    }


                    // The last online time is shifted back seven hours and turned into whole
                    // seconds since 1970-01-01, then placed in the <t:...> tag of the message.
                    int time = (int)app.last_online_time.Value
                        .AddHours(-7)
                        .Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

                    if (!notifies.ContainsKey(app.group_id))
                    {
                        notifies.Add(app.group_id, new List<NotifyAppInfo>());
                    }

                    notifies[app.group_id].Add(new NotifyAppInfo(0,
                        app,
                        string.Format("[{4}] {0} ({1}) client is offline!. Last online time was: {2}, <t:{3}>\n",
                        app.name,
                        app.note,
                        GetDayOfWeekName(app.last_online_time.Value.DayOfWeek),
                        time,
                        app.GetAppTypeText())));
                }

                // online notification
                if (app.IsOnline && app.IsNotify)
                {
                    // Back-online alerts need a record that says offline, so a client first seen
                    // online is not announced here. The record is set to online even when neither
                    // setting below asks for a message.
                    if (lastAppStatus.ContainsKey(app.client_id) && !lastAppStatus[app.client_id].IsOnline)
                    {
                        lastAppStatus[app.client_id].IsOnline = true;
                        var ownGroup = allGroups?.Find(x => x.id == app.group_id);

                        // Group route: taken only when the client's group is found in allGroups
                        // and its setting asks for online messages.
                        if (ownGroup != null && ownGroup.GroupSetting.SendOnlineNotifi)
                        {
                            int time = (int)app.last_online_time.Value
                                .AddHours(-7)
                                .Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                            
                            if (!notifies.ContainsKey(app.group_id))
                            {
                                notifies.Add(app.group_id, new List<NotifyAppInfo>());
                            }

                            notifies[app.group_id].Add(new NotifyAppInfo(1, app, string.Format("[{3}] Client {0} ({1}) was online again at: <t:{2}>\n",
                                app.name,
                                app.note,
                                time, app.GetAppTypeText())));
                        }

                        // Client route: stored once per client in appNotifies. SendNotifiAsync
                        // drops it when a type-1 message for that client is already queued.
                        if (app.AppSetting.IsActive && app.AppSetting.SendOnlineNotifi)
                        {
                            int time = (int)app.last_online_time.Value
                                 .AddHours(-7)
                                 .Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

                            if (!appNotifies.ContainsKey(app.client_id))
                            {
                                appNotifies.Add(app.client_id, string.Format("[{3}] Client {0} ({1}) was online again at: <t:{2}>\n",
                                    app.name,
                                    app.note,
                                    time, app.GetAppTypeText()));
                            }
                        }
                    }
                }

                // Camera lost connect notification
                if (app.IsOnline
                    && app.IsNotify
                    && viewModel.NotifyLostConnectCamera)
                {
                    // Lost-camera alerts need an online client with notifications on and the view
                    // model's camera switch set. For a recorded client, only cameras missing from
                    // the stored LostCam alert: stored [a], now [a, b] alerts b only. Lost ids not
                    // found in Cameras give no message.
                    if (lastAppStatus.ContainsKey(app.client_id))
                    {
                        foreach (string newLostCamId in app.LostCam)
                        {
                            if (!lastAppStatus[app.client_id].LostCam.Contains(newLostCamId))
                            {
                                CameraInfo camera = app.Cameras.Find(x => x.id == newLostCamId);

                                if (camera != null)
                                {
                                    if (!notifies.ContainsKey(app.group_id))
                                    {
                                        notifies.Add(app.group_id, new List<NotifyAppInfo>());
                                    }

                                    notifies[app.group_id].Add(new NotifyAppInfo(2, app, string.Format("[CAMERA] Camera {0} ({1}) of client {2} ({3}) has lost connection\n",
                                        camera.name,
                                        camera.ip_address,
                                        app.name,
                                        app.note
                                        )));
                                }
                            }
                        }

                        // Stores the current list, so a camera that recovers and is lost again
                        // alerts once more.
                        lastAppStatus[app.client_id].LostCam = app.LostCam;
                    }
                    else
                    {
                        foreach (string newLostCamId in app.LostCam)
                        {
                            CameraInfo camera = app.Cameras.Find(x => x.id == newLostCamId);

                            if (camera != null)
                            {
                                if (!notifies.ContainsKey(app.group_id))
                                {
                                    notifies.Add(app.group_id, new List<NotifyAppInfo>());
                                }

                                notifies[app.group_id].Add(new NotifyAppInfo(2, app, string.Format("[CAMERA] Camera {0} ({1}) of client {2} ({3}) has lost connection\n",
                                    camera.name,
                                    camera.ip_address,
                                    app.name,
                                    app.note
                                    )));
                            }
                        }

                        // First sighting of an online client. Its lost cameras, if any, all
                        // alert, and the client is recorded.
                        lastAppStatus.Add(app.client_id, new ClientStatusInfo(app));
                    }
                }
            }

            // Messages are sent only when some exist, but the snapshot is saved on every run that
            // has clients, so the file matches the changes made above.
            if (notifies.Count > 0 || appNotifies.Count > 0)
            {
                SendNotifiAsync(notifies, appNotifies, clonedApps);
            }
            
            viewModel.SaveLastAppStatus(lastAppStatus);
        }

        /// <summary>
        /// Per group, msg and msgMail start as copies of the group's list. A message whose client
        /// has an active setting with a Discord target, or with a valid mail, is taken out of the
        /// matching copy and queued per client instead. What is left goes to the group's Discord or
        /// mail. Discord leftovers of a group without its own Discord are joined into fullMsg for
        /// the single-argument DiscordHelper.Send; mail leftovers of a group without valid mail are
        /// not sent.
        /// </summary>
        private void SendNotifiAsync(Dictionary<string, List<NotifyAppInfo>> notifies, Dictionary<string, string> appNotifies, List<AppModel> apps)
        {
            Dictionary<string, List<NotifyAppInfo>> sendAppDiscord = new Dictionary<string, List<NotifyAppInfo>>();
            Dictionary<string, List<NotifyAppInfo>> sendAppMail = new Dictionary<string, List<NotifyAppInfo>>();
         
            string fullMsg = "";

            foreach (var item in notifies)
            {
                List<NotifyAppInfo> msg = NotifyAppInfo.CloneList(item.Value);
                List<NotifyAppInfo> msgMail = NotifyAppInfo.CloneList(item.Value);

                foreach (var notify in item.Value)
                {
                    if (notify.App.AppSetting.IsActive && !string.IsNullOrWhiteSpace(notify.App.AppSetting.Discord))
                    {
                        // NotifyAppInfo does not override Equals, so Remove matches by reference;
                        // the copy holds the same instances. A group list [A, B] where only A's
                        // client has a Discord target leaves msg as [B].
                        msg.Remove(notify);

                        if (!sendAppDiscord.ContainsKey(notify.App.client_id))
                        {
                            sendAppDiscord.Add(notify.App.client_id, new List<NotifyAppInfo>());
                        }

                        sendAppDiscord[notify.App.client_id].Add(notify);
                    }

                    if (notify.App.AppSetting.IsActive && notify.App.AppSetting.IsValidMail(false))
                    {
                        msgMail.Remove(notify);

                        if (!sendAppMail.ContainsKey(notify.App.client_id))
                        {
                            sendAppMail.Add(notify.App.client_id, new List<NotifyAppInfo>());
                        }

                        sendAppMail[notify.App.client_id].Add(notify);
                    }
                }

                var ownGroup = allGroups?.Find(x => x.id == item.Key);

                if (msg.Count > 0 && ownGroup != null && !string.IsNullOrWhiteSpace(ownGroup.GroupSetting.Discord))
                {
                    DiscordHelper.SendAsync(NotifyAppInfo.ToMsg(msg), ownGroup.GroupSetting.Discord);
                }
                else if (msg.Count > 0)
                {
                    fullMsg += "\n" + NotifyAppInfo.ToMsg(msg);
                }

                if (msgMail.Count > 0 && ownGroup != null && ownGroup.GroupSetting.IsValidMail(false))
                {
                    EmailHelper.SendAsync(ownGroup.GroupSetting, NotifyAppInfo.ToMsg(msgMail));
                }
            }


            // Sends the joined group leftovers before fullMsg is reused for client messages below.
            if (fullMsg.Length > 0)
            {
                DiscordHelper.Send(fullMsg);
            }

            fullMsg = "";

            // Merges appNotifies into the per-client queues. A type-1 message already queued from
            // the group pass is kept and the appNotifies one dropped, so a client gets one
            // back-online line per channel. A client without its own Discord target has the line
            // added to fullMsg; mail has no such fallback.
            if (appNotifies.Count > 0)
            {
                foreach (var item in appNotifies)
                {
                    AppModel app = apps.Find(x => x.client_id == item.Key);

                    if (app != null)
                    {
                        if (!string.IsNullOrWhiteSpace(app.AppSetting.Discord))
                        {
                            if (sendAppDiscord.ContainsKey(item.Key))
                            {
                                if (sendAppDiscord[item.Key].Find(x => x.Type == 1) == null)
                                {
                                    sendAppDiscord[item.Key].Add(new NotifyAppInfo(1, app, item.Value));
                                }
                            }
                            else
                            {
                                sendAppDiscord.Add(item.Key, new List<NotifyAppInfo>());
                                sendAppDiscord[item.Key].Add(new NotifyAppInfo(1, app, item.Value));
                            }
                        }
                        else
                        {
                            fullMsg += item.Value;
                        }

                        if (app.AppSetting.IsValidMail(false))
                        {
                            if (sendAppMail.ContainsKey(item.Key))
                            {
                                if (sendAppMail[item.Key].Find(x => x.Type == 1) == null)
                                {
                                    sendAppMail[item.Key].Add(new NotifyAppInfo(1, app, item.Value));
                                }
                            }
                            else
                            {
                                sendAppMail.Add(item.Key, new List<NotifyAppInfo>());
                                sendAppMail[item.Key].Add(new NotifyAppInfo(1, app, item.Value));
                            }
                        }
                    }
                }
            }

            // One Discord send per client, with all its queued lines joined by ToMsg.
            foreach (var notify in sendAppDiscord)
            {
                AppModel app = apps.Find(x => x.client_id == notify.Key);

                if (app != null && !string.IsNullOrWhiteSpace(app.AppSetting.Discord))
                {
                    DiscordHelper.SendAsync(NotifyAppInfo.ToMsg(notify.Value), app.AppSetting.Discord);
                }
            }


            // One mail per client, sent with the client's own setting.
            foreach (var notify in sendAppMail)
            {
                AppModel app = apps.Find(x => x.client_id == notify.Key);

                if (app != null && app.AppSetting.IsValidMail(false))
                {
                    EmailHelper.SendAsync(app.AppSetting, NotifyAppInfo.ToMsg(notify.Value));
                }
            }


            // Shared Discord message holding the back-online lines of clients without their own
            // Discord target.
            if (fullMsg.Length > 0)
            {
                DiscordHelper.Send(fullMsg);
            }
        }


        /// <summary>
        /// Any value not matched above maps to "Sunday".
        /// </summary>
        private string GetDayOfWeekName(DayOfWeek d)
        {
            switch (d)
            {
                case DayOfWeek.Monday: return "Monday";
                case DayOfWeek.Tuesday: return "Tuesday";
                case DayOfWeek.Wednesday: return "Wednesday";
                case DayOfWeek.Thursday: return "Thursday";
                case DayOfWeek.Friday: return "Friday";
                case DayOfWeek.Saturday: return "Saturday";
                default: return "Sunday";
            }
        }

        /// <summary>
        /// Turns elapsed seconds into mm:ss remaining. Count 0 gives rd 120 and "02:00"; count 61
        /// gives rd 59 and "00:59".
        /// </summary>
        private string GetReloadTimeCount(int countReloadAppTime)
        {
            int rd = AUTO_RELOAD_APPS_TIMES - countReloadAppTime;
            int s = rd % 60;
            return (rd / 60).ToString().PadLeft(2, '0') + ":" + s.ToString().PadLeft(2, '0');
        }

        /// <summary>
        /// Copies the list under lockCS, so callers iterate without holding the lock while LoadApps
        /// may rewrite allApps. The AppModel objects themselves are shared.
        /// </summary>
        private List<AppModel> CloneApps()
        {
            List<AppModel> cloned = new List<AppModel>();

            lock (lockCS)
            {
                foreach (AppModel app in allApps)
                {
                    cloned.Add(app);
                }
            }

            return cloned;
        }

        /// <summary>
        /// Builds the groups to show from already filtered apps. The order is: "Offline clients"
        /// (id "-1") holding each offline client with notifications on, then each loaded group with
        /// matches, then "Unknow group" (id "0") for a null group_id or group_id "1". A client can
        /// appear both in the offline group and in its own. The two synthetic groups appear only
        /// when AppGroup is "".
        /// </summary>
        private List<GroupModel> CloneGroups(List<AppModel> apps)
        {
            List<GroupModel> groups = new List<GroupModel>();

            GroupModel offlineGroup = new GroupModel()
            {
                id = "-1",
                company_name = string.Empty,
                name = "Offline clients"
            };

            foreach (AppModel app in apps)
            {
                if (!app.IsOnline && app.IsNotify)
                {
                    offlineGroup.Apps.Add(app);
                }
            }

            if (offlineGroup.Apps.Count > 0 && viewModel.AppGroup == "")
            {
                groups.Add(offlineGroup);
            }

            if (allGroups != null)
            {
                foreach (GroupModel g in allGroups)
                {
                    // Clears each group, including ones skipped by the filter, so apps from an
                    // earlier render do not linger.
                    g.Apps.Clear();

                    if (viewModel.AppGroup != "" && viewModel.AppGroup != g.id)
                        continue;

                    foreach (AppModel app in apps)
                    {
                        if (app.group_id != null && app.group_id == g.id)
                        {
                            g.Apps.Add(app);
                        }
                    }

                    if (g.Apps.Count > 0)
                    {
                        groups.Add(g);
                    }
                }
            }

            GroupModel unknowGroup = new GroupModel()
            {
                id = "0",
                company_name = string.Empty,
                name = "Unknow group"
            };

            foreach (AppModel app in apps)
            {
                if (app.group_id == null || app.group_id == "1")
                {
                    unknowGroup.Apps.Add(app);
                }
            }

            if (unknowGroup.Apps.Count > 0 && viewModel.AppGroup == "")
            {
                groups.Add(unknowGroup);
            }

            return groups;
        }

        /// <summary>
        /// Runs on the UI thread. The loading panel is shown and the filters are disabled first, so
        /// filter changes made during the load do not render half-loaded data.
        /// </summary>
        private async void LoadApps()
        {
            loadingPanel.Visibility = Visibility.Visible;
            filterContent.IsEnabled = false;

            // Groups are fetched only while allGroups is null. LoadGroupsAsync returns null on
            // failure, so a failed fetch is tried again on the next reload, and SetGroups still
            // shows the "All" entry.
            if (allGroups == null)
            {
                allGroups = await LoadGroupsAsync();
                viewModel.SetGroups(allGroups);
            }

            List<AppModel> apps = await LoadAppsAsync();

            // Keeps type-1 clients that meet MIN_VERSION_SUPPORT and are not the one excluded
            // client_id, plus each type-5 and type-11 client. All other types are dropped.
            lock (lockCS)
            {
                allApps.Clear();

                foreach (AppModel app in apps)
                {
                    if (app.app_type == 1 && app.Version >= MIN_VERSION_SUPPORT && app.client_id != "37ca8008-0750-47a7-a1b2-9e0073378f6a")
                    {
                        allApps.Add(app);
                    }
                    else if (app.app_type == 5)
                    {
                        allApps.Add(app);
                    }
                    else if (app.app_type == 11)
                    {
                        allApps.Add(app);
                    }
                }
            }


            // Renders before alerting; both work on copies taken from the list just filled.
            RenderApps();
            NotifyApps();

            loadingPanel.Visibility = Visibility.Hidden;
            filterContent.IsEnabled = true;

            // For example, 10 clients with 7 online reads "Total 10 clients - 7 online - 3 offline
            // ".
            viewModel.TotalITems = string.Format("Total {0} clients - {1} online - {2} offline ", allApps.Count,
                allApps.Where(x => x.IsOnline).Count(),
                allApps.Where(x => !x.IsOnline).Count());
        }

        /// <summary>
        /// Keeps the apps that pass every active filter: 0 in AppStatus, AppType or AppNotify and
        /// an empty SearchKey mean no filter. The panel is rebuilt with one GroupBox per group,
        /// headed by the GroupModel, and one AppItem per client. With no clients loaded, it returns
        /// before touching mainContent.
        /// </summary>
        private void RenderApps()
        {
            List<AppModel> clonedApps = CloneApps();

            if (clonedApps.Count == 0)
                return;

            List<AppModel> apps = new List<AppModel>();

            foreach (AppModel app in clonedApps)
            {
                if (viewModel.AppStatus != 0 && !app.ContainsStatus(viewModel.AppStatus))
                    continue;

                if (viewModel.AppType != 0 && !app.ContainsAppType(viewModel.AppType))
                    continue;

                if (viewModel.AppNotify != 0 && !app.ContainsNotify(viewModel.AppNotify))
                    continue;

                if (!string.IsNullOrEmpty(viewModel.SearchKey) && !app.ContainsKey(viewModel.SearchKey))
                    continue;

                apps.Add(app);
            }

            List<GroupModel> groups = CloneGroups(apps);

            mainContent.Children.Clear();

            foreach (GroupModel g in groups)
            {
                GroupBox group = new GroupBox();
                group.Header = g;
                group.HorizontalAlignment = HorizontalAlignment.Stretch;

                WrapPanel wrap = new WrapPanel();
                wrap.HorizontalAlignment = HorizontalAlignment.Left;
                wrap.VerticalAlignment = VerticalAlignment.Top;
                wrap.Margin = new Thickness(1);

                foreach (AppModel app in g.Apps)
                {
                    AppItem app1 = new AppItem();
                    app1.DataContext = app;
                    wrap.Children.Add(app1);
                }

                group.Content = wrap;

                mainContent.Children.Add(group);
            }
        }

        /// <summary>
        /// Runs the request on a worker thread. A non-OK result yields an empty list, so the next
        /// load empties allApps.
        /// </summary>
        private Task<List<AppModel>> LoadAppsAsync()
        {
            return Task<List<AppModel>>.Factory.StartNew(() =>
            {
                FQResult result = HttpController.SendGetRequest("/app/all", null, null, 5000);

                if (result.Result == RESULT_ENUM.RS_OK)
                {
                    return JsonConvert.DeserializeObject<List<AppModel>>(result.Data.ToString());
                }

                return new List<AppModel>();
            });
        }

        /// <summary>
        /// Removes the group with id "6" from the result and returns null on a non-OK result.
        /// </summary>
        private Task<List<GroupModel>> LoadGroupsAsync()
        {
            return Task<List<GroupModel>>.Factory.StartNew(() =>
            {
                FQResult result = HttpController.SendGetRequest("/group/all", null, null, 5000);

                if (result.Result == RESULT_ENUM.RS_OK)
                {
                    return JsonConvert.DeserializeObject<List<GroupModel>>(result.Data.ToString()).Where(x => x.id != "6").ToList();
                }

                return null;
            });
        }

        // Event handlers

        private void Image_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Manual reload. It does not reset the countdown, so the timer still reloads on its
            // own schedule.
            LoadApps();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Read by the timer loop, which stops at its next check.
            _isAppExited = true;
        }

        /// <summary>
        /// Return applies the current search text, since changing SearchKey alone does not
        /// re-render.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                HandleFilter();
            }
        }

        private void SettingImage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked image carries its GroupModel in Tag; a click without one does nothing.
            var group = (sender as System.Windows.Controls.Image).Tag as GroupModel;

            if (group == null)
                return;

            GroupNotifySettingWindow win = new GroupNotifySettingWindow(group.GroupSetting,
                group.id,
                group.name,
                false);
            win.ShowDialog();

            // NewSetting stays null unless the dialog produced a setting. A new setting is passed
            // to UpdateSetting on the matching entry in allGroups, the list the alert routing
            // looks groups up in.
            if (win.NewSetting != null)
            {
                if (allGroups != null && allGroups.Find(x => x.id == group.id) != null)
                {
                    allGroups.Find(x => x.id == group.id).UpdateSetting(win.NewSetting);
                }
            }
        }
    }
}
