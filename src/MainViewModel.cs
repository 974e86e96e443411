/*
 * Holds the bindable state behind the main window: filter choices, the reload countdown and totals
 * text, the group list for the group picker, and the lost-camera alert switch. The window passes a
 * render callback to the constructor. The setters of AppStatus, AppType, AppNotify and AppGroup
 * call that callback, so the list re-renders on each change. Two files next to the executable keep
 * state across runs: the presence of notify_lost_cam.conf holds the camera-alert switch, and
 * last_app_status.conf holds per-client status as JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace GalsaVex
{
    public class MainViewModel : BindableBase
    {
        /// <summary>
        /// Render callback taken in the constructor and invoked through OnFilter by the filter
        /// setters.
        /// </summary>
        private Action filter; 

        /// <summary>
        /// Countdown text in mm:ss form, written once a second by the window's timer thread through
        /// the UI dispatcher.
        /// </summary>
        private string _reloadTimeCount = "01:59";
        public string ReloadTimeCount
        {
            get { return _reloadTimeCount; }
            set
            {
                _reloadTimeCount = value;
                OnPropertyChanged("ReloadTimeCount");
            }
        }

        private string _totalItems = "0 items";
        public string TotalITems
        {
            get { return _totalItems; }
            set
            {
                _totalItems = value;
                OnPropertyChanged("TotalITems");
            }
        }


        private int _appStatus = 0;
        public int AppStatus
        {
            get { return _appStatus; }
            set
            {
                _appStatus = value;
                OnPropertyChanged("AppStatus");
                OnFilter();
            }
        }

        private int _appType = 0;
        public int AppType
        {
            get { return _appType; }
            set
            {
                _appType = value;
                OnPropertyChanged("AppType");
                OnFilter();
            }
        }

        private int _appNotify = 0;
        public int AppNotify
        {
            get { return _appNotify; }
            set
            {
                _appNotify = value;
                OnPropertyChanged("AppNotify");
                OnFilter();
            }
        }

        /// <summary>
        /// Setting the search key does not re-run the filter; the window applies it when Return is
        /// pressed in the search box.
        /// </summary>
        private string _searchKey = string.Empty;

        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                OnPropertyChanged("SearchKey");
            }
        }

        /// <summary>
        /// An empty string means no group filter; it matches the id of the "All" entry that
        /// SetGroups puts first.
        /// </summary>
        private string _appGroup = "";

        public string AppGroup
        {
            get { return _appGroup; }
            set
            {
                _appGroup = value;
                OnPropertyChanged("AppGroup");
                OnFilter();
            }
        }

        private ObservableCollection<GroupModel> _groups = new ObservableCollection<GroupModel>();

        public ObservableCollection<GroupModel> Groups
        {
            get { return _groups; }
            set
            {
                _groups = value;
                OnPropertyChanged("Groups");
            }
        }

        private bool _notifyLostConnectCamera;

        public bool NotifyLostConnectCamera
        {
            get { return _notifyLostConnectCamera; }
            set
            {
                _notifyLostConnectCamera = value;
                OnPropertyChanged("NotifyLostConnectCamera");
                // The flag file is written or deleted on every assignment, even when the value is
                // unchanged.
                HandleWhenNotifyLostCameraChanged();
            }
        }
           
        public MainViewModel(Action onFilter)
        {
            filter = onFilter;
            // Assigns the backing field directly so startup only reads the flag, without the
            // setter writing or deleting the file.
            _notifyLostConnectCamera = File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "notify_lost_cam.conf"));
        }

        /// <summary>
        /// Only the file's existence is ever checked, so its text content carries no meaning.
        /// Errors from writing or deleting are caught and ignored.
        /// </summary>
        private void HandleWhenNotifyLostCameraChanged()
        {
            try
            {
                string file_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "notify_lost_cam.conf");

                if (_notifyLostConnectCamera)
                {
                    File.WriteAllText(file_path, "aa");
                }
                else
                {
                    File.Delete(file_path);
                }
            }
            catch { }
        }

        private void OnFilter()
        {
            filter();
        }

        /// <summary>
        /// Falls back to an empty map when the file is missing or when reading or parsing throws.
        /// </summary>
        public Dictionary<string, ClientStatusInfo> LoadLastAppStatus()
        {
            try
            {
                string file_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "last_app_status.conf");
                if (!File.Exists(file_path))
                {
                    return new Dictionary<string, ClientStatusInfo>();
                }

                return JsonConvert.DeserializeObject<Dictionary<string, ClientStatusInfo>>(File.ReadAllText(file_path));
            }
            catch
            {
                return new Dictionary<string, ClientStatusInfo>();
            }
        }

        /// <summary>
        /// Overwrites the whole file with the current map; any exception is caught and ignored.
        /// </summary>
        public void SaveLastAppStatus(Dictionary<string, ClientStatusInfo> lastAppStatus)
        {
            try
            {
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "last_app_status.conf"), JsonConvert.SerializeObject(lastAppStatus));
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the list in place, so the bound ObservableCollection instance is kept. The
        /// "All" entry with id "" is added even when groups is null, as after a failed group fetch.
        /// </summary>
        public void SetGroups(List<GroupModel> groups)
        {
            Groups.Clear();
            Groups.Add(new GroupModel()
            {
                id = "",
                name = "All"
            });
          
            if (groups == null) return;

            foreach (GroupModel g in groups)
            {
                Groups.Add(g);
            }
        }
    }

    /// <summary>
    /// Per-client snapshot stored in last_app_status.conf. The window compares it with fresh data
    /// to detect offline and back-online changes and newly lost cameras.
    /// </summary>
    public class ClientStatusInfo
    {
        public bool IsOnline { get; set; }
        public string[] LostCam { get; set; }
        
        /// <summary>
        /// Parameterless constructor lets the JSON deserializer create instances.
        /// </summary>
        public ClientStatusInfo()
        {
        }

        /// <summary>
        /// Copies the reference to the app's LostCam array, not its elements.
        /// </summary>
        public ClientStatusInfo(AppModel app)
        {
            this.IsOnline = app.IsOnline;
            this.LostCam = app.LostCam;
        }
    }
}
