/*
 * View model for one monitored app row. Raw fields with lower-case names (name, unnotify, disk,
 * ram, cameras, lost_cam, last_online_time and others) hold the source values, and display
 * properties derive text, brushes and icons from them. Most derived properties compute once on
 * first read and keep the result in a backing field, where null or -1 means not yet computed. The
 * unnotify setter raises change events for the properties that depend on it, and UpdateSetting
 * clears the setting caches before raising SettingIcon. The Contains methods act as filter
 * predicates for status, app type, notify state and a search key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace GalsaVex
{
    public class AppModel : BindableBase
    {
        string _name = "";
        public string name { 
            get { return _name; }
            set { _name = value; OnPropertyChanged("name");
            } 
        }
        string _unnotify = "0";
        public string unnotify { get { return _unnotify; }
            // The properties derived from IsNotify are raised here as well, because their own
            // setters ignore writes and raise nothing.
            set { _unnotify = value;
                OnPropertyChanged("unnotify");
                OnPropertyChanged("NotificationIcon");

                OnPropertyChanged("NameColor");
                OnPropertyChanged("AppOpacity");
                OnPropertyChanged("BgColor");
            } }
        /// <summary>
        /// True for a null, empty or "0" unnotify. Any other value, such as "1", means the app is
        /// muted.
        /// </summary>
        public bool IsNotify { get { return (string.IsNullOrEmpty(unnotify) || unnotify == "0"); } }
        public string is_vms { get; set; }
        public bool IsVMS
        {
            get
            {
                // Only app types 1 and 2 can be VMS, and only when is_vms is exactly "1"; an empty
                // or other value gives false.
                if (this.app_type == 1 || this.app_type == 2)
                {
                    if (!string.IsNullOrEmpty(is_vms)) return is_vms == "1";

                }
                return false;
            }
        }


        string _client_id = "";
        public string client_id { get { return _client_id; }
            set { _client_id = value;
                OnPropertyChanged("client_id");
            } }
        public DateTime? last_online_time { get; set; }

        string _last_online_time_tt = null;
        public string LastOnLineTimeTT
        {
            get
            {
                // Formatted once on first read, and an unset last_online_time gives an empty
                // string. In this custom format, "/" is the current culture's date separator.
                if(_last_online_time_tt == null)
                {
                    _last_online_time_tt = last_online_time!=null?last_online_time.Value.ToString("dd/MM/yyyy HH:mm:ss"):"";
                }    
                return _last_online_time_tt; }
        }


        string _current_version = "";
        public string current_version { get { return _current_version; }
            set { _current_version = value;
                OnPropertyChanged("current_version");
            } }
        string _note = "";
        public string note { get { return _note; } 
            set { _note = value; 
                OnPropertyChanged("note");
            } }
        string _note2 = "";
        public string note2 { get { return _note2; } set { _note2 = value; 
                OnPropertyChanged("note2");
            } }
        string _disk = "";
        public string disk { get { return _disk; } 
            set { _disk = value; 
                OnPropertyChanged("disk");
            } }
        string _ram = "";
        public string ram { get { return _ram; }
            set { _ram = value; 
                OnPropertyChanged("ram");
            } }

        string _cameras = "";
        public string cameras { get { return _cameras; } 
            set { _cameras = value; OnPropertyChanged("cameras");
            } }

        List<CameraInfo> _Cameras=null;
        public List<CameraInfo> Cameras
        {
            get
            {
                // Parsed once on first read and kept in _Cameras afterwards. An empty cameras
                // string, or any failure to decode or deserialize it, gives an empty list.
                if (_Cameras == null)
                {
                    if (string.IsNullOrEmpty(_cameras)) _Cameras = new List<CameraInfo>();
                    else
                    {
                        try
                        {
                            // The text is HTML-decoded first, so entity-encoded JSON, for example
                            // &quot; for quotes, still parses.
                            var decodeValue = System.Net.WebUtility.HtmlDecode(_cameras);
                            _Cameras = JsonConvert.DeserializeObject<List<CameraInfo>>(decodeValue);
                        }
                        catch
                        {
                            _Cameras = new List<CameraInfo>();
                        }
                    }
                }
                return _Cameras;
            }
        }

        string[] _LostCam=null;
        public string[] LostCam
        {
            get
            {
                // lost_cam is a comma-separated list of camera ids: "a,b" gives two entries and an
                // empty string gives none. Split keeps empty parts, so "a,,b" gives three.
                if(_LostCam == null)
                {
                    if (string.IsNullOrEmpty(_lost_cam)) _LostCam = new string[0];
                    else
                    {
                        _LostCam = _lost_cam.Split(',');
                    }
                }
                return _LostCam;
            }
            set { }
        }

        string _TotalCamera = null;
        public string TotalCamera
        {
            get
            {
                if (this._TotalCamera == null)
                {
                    // Produces text such as "Total 3 cam, " from the parsed camera count.
                    _TotalCamera = "Total " + Cameras.Count.ToString() + " cam, ";
                }
                return _TotalCamera;
            }
            set { }
        }

        string _cameraTooltip = null;
        public string CameraTooltip
        {
            get
            {
                // Lists at most the first five camera names, numbered from 1, one per line. With 7
                // cameras the text ends "5. name\n...."; with 3 the last newline is cut, giving
                // "1. a\n2. b\n3. c".
                if (this._cameraTooltip == null)
                {
                    _cameraTooltip = string.Empty;
                    var cams = this.Cameras;
                    int x = 0;
                    foreach (var item in cams)
                    {
                        _cameraTooltip += string.Format("{0}. {1}\n", x + 1, item.name);
                        // x counts the names written, and testing after the increment stops the
                        // loop once the fifth name is added.
                        if (++x >= 5) break;
                    }
                    // "...." shows that more cameras exist than were listed. An empty list leaves
                    // x at 0 and the tooltip empty.
                    if (x > 0 && x < cams.Count) _cameraTooltip += "....";
                    else if (_cameraTooltip.Length > 0) _cameraTooltip = _cameraTooltip.Substring(0, _cameraTooltip.Length - 1);
                }
                return _cameraTooltip;
            }
            set { }
        }
        int _LostConnectCamera = -1;
        public int LostConnectCamera
        {
            get
            {
                // -1 marks "not yet counted"; after the first read this holds the number of
                // entries in LostCam.
                if(_LostConnectCamera==-1)
                {
                    _LostConnectCamera= LostCam.Length;
                }     
                return _LostConnectCamera;
            }
            set
            {
                
            }
        }

        string _LostConnectCameraTooltip = null;
        public string LostConnectCameraTooltip
        {
            get
            {
                // Same format as CameraTooltip, but only for cameras whose id appears in LostCam,
                // in the order of Cameras.
                if (this._LostConnectCameraTooltip == null)
                {
                    _LostConnectCameraTooltip = string.Empty;
                    var cams = this.Cameras;
                    var lostCams = this.LostCam;
                    int x = 0;
                    foreach (var item in cams)
                    {
                        if (lostCams.Contains(item.id))
                        {
                            _LostConnectCameraTooltip += string.Format("{0}. {1}\n", x + 1, item.name);
                            if (++x >= 5) break;
                        }
                    }
                    // The comparison uses the number of lost ids, not the number of matched
                    // cameras. For example, with 5 names listed out of 6 lost ids, "...." is
                    // appended.
                    if (x > 0 && x < LostCam.Length) _LostConnectCameraTooltip += "....";
                    else if (_LostConnectCameraTooltip.Length > 0) _LostConnectCameraTooltip = _LostConnectCameraTooltip.Substring(0, _LostConnectCameraTooltip.Length - 1);
                }
                return _LostConnectCameraTooltip;
            }
            set { }
        }


        public System.Windows.Media.Brush LostConnectCameraColor
        {
            get
            {
                // Red when at least one lost camera is counted, otherwise black. The empty setter
                // ignores any value written to it.
                return LostConnectCamera > 0 ? Brushes.Red : Brushes.Black;
            }
            set { }
        }
        string _lost_cam = "";
        public string lost_cam { get { return _lost_cam; } 
            set { _lost_cam = value; OnPropertyChanged("lost_cam");
            } }

        string _group_id = "1";
        public string group_id { get { return _group_id; } 
            set { _group_id = value; OnPropertyChanged("group_id");
            } }
        string _freeRam = null;
        public string FreeRam
        {
            get
            {
                // ram is parsed as a byte count and shown in gigabytes. For example, "8589934592"
                // becomes 8, printed in fixed-point format and followed by "GB". An empty or
                // non-numeric ram gives an empty string.
                if (this._freeRam == null)
                {
                    if (string.IsNullOrEmpty(this._ram)) _freeRam = string.Empty;
                    else
                    {
                        long fr;
                        if (long.TryParse(this._ram, out fr))
                        {
                            _freeRam = ((float)fr / 1024 / 1024 / 1024).ToString("F") + "GB";
                        }
                        else _freeRam = string.Empty;
                    }
                }
                return _freeRam;
            }
            set { }
        }

        List<DiskSpaceInfo> _spaceInfo = null;
        public List<DiskSpaceInfo> SpaceInfo
        {
            get
            {
                // Built once from disk, where drives are separated by "aa" and each drive's fields
                // by "pp". For example, "C:pp120pp500aaD:pp30pp1000" gives C: with 120 GB free of
                // 500, and D: with 30 GB free of 1000.
                if (this._spaceInfo == null)
                {
                    _spaceInfo = new List<DiskSpaceInfo>();
                    if (!string.IsNullOrEmpty(this._disk))
                    {
                        var arrDrive = this._disk.Split(new string[] { "aa" }, StringSplitOptions.None);
                        foreach (var item1 in arrDrive)
                        {
                            if (!string.IsNullOrWhiteSpace(item1))
                            {
                                var a = item1.Split(new string[] { "pp" }, StringSplitOptions.None);
                                // A drive entry is skipped unless it has exactly three fields and
                                // both numbers parse as integers.
                                if (a.Length == 3)
                                {
                                    var name = a[0];
                                    int totalGb = 0;
                                    int freeGb = 0;
                                    // The second field is free space and the third is total space.
                                    if(int.TryParse(a[1],out freeGb)&&int.TryParse(a[2],out totalGb))
                                    {
                                        _spaceInfo.Add(new DiskSpaceInfo() { Name = name, FreeGB = freeGb, TotalGB = totalGb });
                                    }    
                                }
                            }
                        }
                    }


                }
                return _spaceInfo;
            }
        }

        string _freeSpace = null;
        public string FreeSpace
        {
            get
            {
                if (this._freeSpace == null)
                {
                    // Sums the free gigabytes of all parsed drives, so 120 and 30 give "150GB". A
                    // non-empty disk string with no valid drive gives "0GB".
                    if (string.IsNullOrEmpty(this._disk)) _freeSpace = string.Empty;
                    else
                    {
                        float space = 0;
                        foreach (var item in SpaceInfo)
                        {
                            space += item.FreeGB;
                        }

                        _freeSpace = GetSpaceValue(space);
                    }
                }
                return _freeSpace;
            }
            set { }
        }

        string _freeSpaceTooltip = null;
        public string FreeSpaceTooltip
        {
            get
            {
                if (this._freeSpaceTooltip == null)
                {
                    if (string.IsNullOrEmpty(this._disk)) _freeSpaceTooltip = string.Empty;
                    else
                    {
                        _freeSpaceTooltip = string.Empty;
                        var a = this.SpaceInfo;
                        foreach (var item in a)
                        {
                            // Each drive adds one line, for example "Drive: C:  Total space: 500GB
                            // Free space: 120GB".
                            _freeSpaceTooltip += "Drive: " + item.Name + "  Total space: " + GetSpaceValue(item.TotalGB) + "  Free space: " + GetSpaceValue(item.FreeGB) + "\n";
                        }

                        // When the text has no other leading or trailing white space, Trim removes
                        // just the final newline. The Substring length then equals the trimmed
                        // length, so the trimmed text is kept whole.
                        if (a.Count > 0 && _freeSpaceTooltip.Length > 0) _freeSpaceTooltip = _freeSpaceTooltip.Trim().Substring(0, _freeSpaceTooltip.Length - 1);

                    }
                }
                return _freeSpaceTooltip;
            }
        }

        /// <summary>
        /// Divides by 1024 up to three times while the value exceeds 1024, then truncates to a
        /// whole number. For example, 2048 gives "2TB" and 1536 gives "1TB", while exactly 1024
        /// stays "1024GB" because the test is strict.
        /// </summary>
        private string GetSpaceValue(float spaceGB)
        {
            var value = "GB";

            if (spaceGB > 1024)
            {
                spaceGB = spaceGB / 1024;
                value = "TB";
            }
            if (spaceGB > 1024)
            {
                spaceGB = spaceGB / 1024;
                value = "PB";
            }
            if (spaceGB > 1024)
            {
                spaceGB = spaceGB / 1024;
                value = "EB";
            }

            return ((int)spaceGB).ToString() + value;
        }

        public string alpr_country_code { get; set; }
        public bool IsALPR
        {
            get
            {
                // App type 1 counts as ALPR unless alpr_country_code is exactly "0", so a null
                // code still counts.
                return this.app_type == 1 && alpr_country_code != "0";

            }
        }
        public int app_type { get; set; }

        string _appType = null;
        public string AppType
        {
            get
            {
                if(_appType == null)
                {
                    // Type 1 gets a combined label, and types 5, 10 and 11 get fixed labels. Any
                    // other type, or a type 1 that is neither ALPR nor VMS, leaves _appType null,
                    // so the getter returns null and runs again on every read.
                    if (this.app_type == 1)
                    {
                        if (this.IsVMS && this.IsALPR) _appType = "ALPR - VMS";
                        else if (this.IsALPR) _appType = "ALPR";
                        else if (this.IsVMS) _appType = "VMS";
                    }
                    else if (app_type == 5) _appType = "JP LPR";
                    else if (app_type == 10) _appType = "Timekeeping";
                    else if(app_type==11) _appType="Cross sync";
                }    
                return _appType;
            }
            set { }
        }

        public string GetAppTypeText()
        {
            // Maps app_type alone to a label, without the VMS or ALPR checks; unmapped types, 10
            // included, give an empty string.
            return app_type switch
            {
                1 => "ALPR",
                5 => "JP LPR",
                11=>"Cross Sync",
                _ => ""
            };
        }
        string _anydesk = "";
        public string anydesk { get { return _anydesk; } 
            set { _anydesk = value; OnPropertyChanged("anydesk");
            } }

        string _anydeskId = null;
        public string AnydeskId
        {
            get
            {
                // Takes the text before the first '-': "123-abc" gives "123", and a value with no
                // '-' is returned whole. The setter replaces this cached value and raises the
                // change.
                if (_anydeskId == null)
                {
                    if (string.IsNullOrEmpty(_anydesk)) _anydeskId = string.Empty;
                    else
                    {
                        _anydeskId = _anydesk.Split('-')[0];
                    }
                }
                return _anydeskId;
            }
            set
            {
                _anydeskId = value;
                OnPropertyChanged("AnydeskId");
            }
        }

        long _version = -1;
        public long Version
        {
            get
            {
                if (_version == -1)
                {
                    if (string.IsNullOrEmpty(current_version)) _version = 0;
                    else
                    {
                        var a = current_version.Split('.');
                        if (a.Length != 4) _version = 0;
                        else
                        {
                            int f = Int32.Parse(a[0]);
                            int s = Int32.Parse(a[1]);
                            int c = Int32.Parse(a[2]);
                            int n = Int32.Parse(a[3]);
                            // The long literals make each product 64-bit, so f * 10^12 does not
                            // overflow int.
                            _version = f * 1000000000000L + s * 100000000L + c * 10000L + n;
                        }
                    }
                }
                return _version;
            }
        }

        string _status = null;
        public string Status
        {
            get
            {
                // Computed once. In a time zone whose display name contains "+07:00", an app is
                // Offline when it was last seen more than 11 minutes ago.
                if (_status == null)
                {
                    if(TimeZoneInfo.Local.DisplayName.Contains("+07:00"))
                    {
                        if (last_online_time != null && (DateTime.Now - (DateTime)last_online_time).TotalMinutes > 11) _status = "Offline";
                        else _status = "Online";

                    }    
                    else
                    {
                        // In other zones two hours are added first. For example, last seen at
                        // 10:00 with the clock at 12:15 gives 12:00, which is 15 minutes ago, so
                        // the app is Offline. A null last_online_time gives Online in both
                        // branches.
                        var updateTime = last_online_time != null ? last_online_time.Value.AddHours(2) : DateTime.Now;
                        if (last_online_time != null && (DateTime.Now - updateTime).TotalMinutes > 11) _status = "Offline";
                        else _status = "Online";
                    }    

                    // The status brush is set and announced only here or through its setter, so
                    // StatusColor stays null until Status is first read.
                    _statusColor = new SolidColorBrush(_status == "Online" ? Colors.Green : Colors.Red);
                    OnPropertyChanged("StatusColor");
                }
                return _status;
            }
            set { }
        }
        public bool IsOnline
        {
            get
            {
                return (this.Status == "Online");
            }
        }
        Brush _statusColor;
        public Brush StatusColor
        {
            get { return _statusColor; }
            set
            {
                _statusColor = value;
                OnPropertyChanged("StatusColor");
            }
        }
        public Brush NameColor
        {
            get
            {
                return IsNotify ? Brushes.Black : Brushes.DimGray;
            }
            set { }
        }
        public Brush BgColor
        {
            get
            {
                // Light gray for an app that is online or muted. Only an offline app with
                // notifications on gets the faint red, alpha 15 of 255.
                return (IsOnline || !IsNotify) ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 245, 245)) : new SolidColorBrush(System.Windows.Media.Color.FromArgb(15, 255, 0, 0));
            }
            set { }
        }


        public string NotificationIcon
        {
            get
            {
                return !IsNotify ? "pack://application:,,,/Resources/unnotification.png" : "pack://application:,,,/Resources/notification.png";
            }
            set { }
        }

        string _settingIcon = null;
        public string SettingIcon
        {
            get
            {
                if(_settingIcon==null)
                {
                    // Uses the filled icon when the stored group setting is active. The result
                    // stays cached until UpdateSetting clears it or the setter replaces it.
                    _settingIcon= this.AppSetting.IsActive ? "pack://application:,,,/Resources/setting_fill_icon.png" : "pack://application:,,,/Resources/setting_icon.png";
                }    
                return _settingIcon;
            }
            set
            {
                _settingIcon = value;
                OnPropertyChanged("SettingIcon");
            }
        }

        GroupSettingModel _appSetting;
        public GroupSettingModel AppSetting
        {
            get
            {
                if(_appSetting==null)
                {
                    try
                    {
                        // Looks up the JSON saved under this client_id. A missing entry or a parse
                        // failure leaves _appSetting null, and the finally block then substitutes
                        // an inactive default, so the getter never returns null.
                        var jsonSetting = LocalSetting.FindGroupSetting(client_id);
                        if (!string.IsNullOrEmpty(jsonSetting))
                        {
                            _appSetting = JsonConvert.DeserializeObject<GroupSettingModel>(jsonSetting);
                        }    
                    }
                    catch
                    {

                    }
                    finally
                    {
                        if(_appSetting==null)
                        {
                            _appSetting = new GroupSettingModel();
                            _appSetting.IsActive = false;
                        }    
                    }
                }    
                return _appSetting;
            }
            set { }
        }

        public double AppOpacity
        {
            get
            {
                return IsNotify ? 1.0 : 0.7;
            }
            set { }
        }


        /// <summary>
        /// Clears both caches and saves before raising SettingIcon, so a binding that rereads
        /// SettingIcon rebuilds AppSetting from the JSON just saved. Without the clearing, the old
        /// icon and setting would still be returned.
        /// </summary>
        public void UpdateSetting(string newSetting)
        {
            _settingIcon = null;
            _appSetting = null;
            LocalSetting.SaveGroupSetting(client_id, newSetting);
            OnPropertyChanged("SettingIcon");

        }

        public bool ContainsStatus(int status)
        {
            // Status filter codes: 1 keeps online apps, 2 keeps offline apps, and any other value
            // keeps every app.
            if (status == 1) return this.Status == "Online";
            if (status == 2) return this.Status == "Offline";
            return true;
        }
        public bool ContainsAppType(int appType)
        {
            // App type filter codes: 1 for ALPR, 2 for VMS, 3 for app type 5 and 4 for app type
            // 11; any other code matches every app.
            if (appType == 1) return this.IsALPR;
            if (appType == 2) return this.IsVMS;
            if (appType == 3) return this.app_type == 5;
            if (appType == 4) return this.app_type==11;
            return true;
        }
        public bool ContainsNotify(int val)
        {
            // Notify filter codes: 1 keeps apps with notifications on, 2 keeps muted apps, and any
            // other value keeps all.
            if (val == 1) return this.IsNotify;
            if (val == 2) return !this.IsNotify;
            return true;
        }
        public bool ContainsKey(string key)
        {
            // client_id and current_version must equal the key exactly. name, note and anydesk
            // match on a case-insensitive substring, so "cam" finds the name "Front CAM".
            if (this.client_id != null && this.client_id == key) return true;
            if (this.current_version != null && this.current_version == key) return true;
            if (this.name != null && this.name.ToLower().Contains(key.ToLower())) return true;
            if (this.note != null && this.note.ToLower().Contains(key.ToLower())) return true;
            if (this.anydesk != null && this.anydesk.ToLower().Contains(key.ToLower())) return true;
            return false;
        }
    }
}
