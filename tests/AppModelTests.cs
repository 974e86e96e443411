/*
 * These xUnit tests pin down how AppModel turns the raw strings it receives into derived values:
 * version numbers, search and filter matches, type labels, camera lists and tooltips, disk and RAM
 * text, and the AnyDesk ID. They also check NotifyAppInfo.ToMsg and MainViewModel's filter
 * callback and group list. Each AppModel is built with object initialisers and read straight back,
 * so the tests follow the path from raw field to derived property.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace GalsaVex.Tests
{
    public class AppModelTests
    {
        /// <summary>
        /// Builds a JSON array of count cameras with ids 1..count, names camN and addresses
        /// 192.0.2.N; count 2 gives cam1 and cam2.
        /// </summary>
        private static string CameraJson(int count)
        {
            return "[" + string.Join(",", Enumerable.Range(1, count).Select(i => "{\"id\":\"" + i + "\",\"name\":\"cam" + i + "\",\"ip_address\":\"192.0.2." + i + "\"}")) + "]";
        }

        [Fact]
        public void VersionIsComparedAsANumber()
        {
            // The expected packing puts each part after the first in four decimal digits: 4*10^12
            // + 9*10^4 + 3 = 4000000090003.
            Assert.Equal(4000000090003, new AppModel() { current_version = "4.0.9.3" }.Version);
            Assert.True(new AppModel() { current_version = "4.1.0.0" }.Version > new AppModel() { current_version = "4.0.10.0" }.Version);
            // A version with three parts, and a null version, both give 0.
            Assert.Equal(0, new AppModel() { current_version = "4.0.9" }.Version);
            Assert.Equal(0, new AppModel().Version);
        }

        [Fact]
        public void SearchMatchesIdVersionOrText()
        {
            var app = new AppModel() { client_id = "c-42", current_version = "4.0.9.3", name = "North Gate", note = "Main road", anydesk = "123456-1" };
            // client_id must match in full ("c-4" fails), name and note match ignoring case, and
            // the AnyDesk value matches by substring.
            Assert.True(app.ContainsKey("c-42"));
            Assert.False(app.ContainsKey("c-4"));
            Assert.True(app.ContainsKey("4.0.9.3"));
            Assert.True(app.ContainsKey("north"));
            Assert.True(app.ContainsKey("ROAD"));
            Assert.True(app.ContainsKey("3456"));
            Assert.False(app.ContainsKey("south"));
        }

        [Fact]
        public void TypeAndNotifyFilters()
        {
            var alpr = new AppModel() { app_type = 1, alpr_country_code = "VN", is_vms = "0" };
            var vms = new AppModel() { app_type = 1, alpr_country_code = "0", is_vms = "1" };
            var jpLpr = new AppModel() { app_type = 5, is_vms = "1" };
            var crossSync = new AppModel() { app_type = 11 };

            // Filter indexes: 0 accepts any app, 1 is ALPR (country code not "0"), 2 is VMS, 3 is
            // app_type 5 and 4 is app_type 11.
            Assert.Equal(new[] { true, true, false, false, false }, Enumerable.Range(0, 5).Select(alpr.ContainsAppType));
            Assert.Equal(new[] { true, false, true, false, false }, Enumerable.Range(0, 5).Select(vms.ContainsAppType));
            // An app_type 5 app with is_vms "1" still fails filter 2.
            Assert.Equal(new[] { true, false, false, true, false }, Enumerable.Range(0, 5).Select(jpLpr.ContainsAppType));
            Assert.Equal(new[] { true, false, false, false, true }, Enumerable.Range(0, 5).Select(crossSync.ContainsAppType));

            var notifying = new AppModel() { unnotify = "0" };
            var muted = new AppModel() { unnotify = "1" };
            // Notify indexes: 0 accepts any app, 1 is unnotify "0" and 2 is unnotify "1".
            Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(notifying.ContainsNotify));
            Assert.Equal(new[] { true, false, true }, Enumerable.Range(0, 3).Select(muted.ContainsNotify));
            Assert.EndsWith("/notification.png", notifying.NotificationIcon);
            Assert.EndsWith("/unnotification.png", muted.NotificationIcon);
        }

        [Fact]
        public void AppTypeText()
        {
            Assert.Equal("ALPR - VMS", new AppModel() { app_type = 1, is_vms = "1" }.AppType);
            Assert.Equal("ALPR", new AppModel() { app_type = 1, alpr_country_code = "JP" }.AppType);
            Assert.Equal("VMS", new AppModel() { app_type = 1, alpr_country_code = "0", is_vms = "1" }.AppType);
            // ALPR with country code "0" and no VMS flag has no label at all.
            Assert.Null(new AppModel() { app_type = 1, alpr_country_code = "0" }.AppType);
            Assert.Equal("JP LPR", new AppModel() { app_type = 5 }.AppType);
            Assert.Equal("Cross sync", new AppModel() { app_type = 11 }.AppType);
            // GetAppTypeText capitalises differently from AppType for the same app, so the two are
            // not interchangeable.
            Assert.Equal("Cross Sync", new AppModel() { app_type = 11 }.GetAppTypeText());
        }

        [Fact]
        public void CamerasAndLostCameras()
        {
            // The camera JSON is HTML-encoded here, so the model must decode it before parsing;
            // LostConnectCamera counts every id in lost_cam, including 9, which matches no camera.
            var app = new AppModel() { cameras = System.Net.WebUtility.HtmlEncode(CameraJson(2)), lost_cam = "2,9" };
            Assert.Equal(new[] { "cam1", "cam2" }, app.Cameras.Select(x => x.name));
            Assert.Equal("192.0.2.2", app.Cameras[1].ip_address);
            Assert.Equal("Total 2 cam, ", app.TotalCamera);
            Assert.Equal("1. cam1\n2. cam2", app.CameraTooltip);
            Assert.Equal(new[] { "2", "9" }, app.LostCam);
            Assert.Equal(2, app.LostConnectCamera);
            Assert.Equal("1. cam2\n....", app.LostConnectCameraTooltip);

            // Malformed camera JSON and a null lost_cam give empty lists and an empty tooltip
            // instead of throwing.
            var bad = new AppModel() { cameras = "[{not json" };
            Assert.Empty(bad.Cameras);
            Assert.Empty(bad.LostCam);
            Assert.Equal(string.Empty, bad.CameraTooltip);
        }

        [Fact]
        public void TooltipsStopAtFiveCameras()
        {
            // With six cameras, both tooltips list the first five and then end with "....".
            var app = new AppModel() { cameras = CameraJson(6), lost_cam = "1,2,3,4,5,6" };
            string five = "1. cam1\n2. cam2\n3. cam3\n4. cam4\n5. cam5\n....";
            Assert.Equal(five, app.CameraTooltip);
            Assert.Equal(five, app.LostConnectCameraTooltip);
        }

        [Fact]
        public void DiskAndRamText()
        {
            // Drive records are split on "aa" and fields on "pp". E (free "x") and F (one field)
            // are dropped. The expected totals fit whole-TB truncation by 1024: 4000 gives 3TB,
            // 2000 gives 1TB, and 2100 free in all gives 2TB.
            var app = new AppModel() { disk = "Cpp100pp500aaDpp2000pp4000aaEppxpp1aaFpp1", ram = "8589934592" };
            Assert.Equal(new[] { "C", "D" }, app.SpaceInfo.Select(x => x.Name));
            Assert.Equal(100, app.SpaceInfo[0].FreeGB);
            Assert.Equal(500, app.SpaceInfo[0].TotalGB);
            Assert.Equal("2TB", app.FreeSpace);
            Assert.Equal("Drive: C  Total space: 500GB  Free space: 100GB\nDrive: D  Total space: 3TB  Free space: 1TB", app.FreeSpaceTooltip);
            // 8589934592 bytes is 8 * 1024^3, shown with the current culture's "F" format.
            Assert.Equal(8.ToString("F") + "GB", app.FreeRam);

            // A RAM value that is not a number, or a missing disk value, gives empty text.
            var empty = new AppModel() { ram = "lots" };
            Assert.Equal(string.Empty, empty.FreeRam);
            Assert.Equal(string.Empty, empty.FreeSpace);
            Assert.Empty(empty.SpaceInfo);
        }

        [Fact]
        public void AnydeskIdIsThePartBeforeTheDash()
        {
            Assert.Equal("123456789", new AppModel() { anydesk = "123456789-1" }.AnydeskId);
            // A null anydesk gives an empty ID.
            Assert.Equal(string.Empty, new AppModel().AnydeskId);
        }

        [Fact]
        public void NoticesJoinInOrder()
        {
            var app = new AppModel();
            // ToMsg joins the messages in list order with no separator, so each message carries
            // its own newline.
            var notices = new List<NotifyAppInfo>() { new NotifyAppInfo(0, app, "A is offline\n"), new NotifyAppInfo(2, app, "cam lost\n") };
            Assert.Equal("A is offline\ncam lost\n", NotifyAppInfo.ToMsg(notices));
            Assert.Equal("", NotifyAppInfo.ToMsg(new List<NotifyAppInfo>()));
        }

        [Fact]
        public void FilterCallbackRunsForCombosNotForSearchText()
        {
            int filtered = 0;
            // Each of the four combo setters calls the callback once; SearchKey does not.
            var viewModel = new MainViewModel(() => filtered++);
            viewModel.AppStatus = 1;
            viewModel.AppType = 4;
            viewModel.AppNotify = 2;
            viewModel.AppGroup = "2";
            Assert.Equal(4, filtered);
            viewModel.SearchKey = "gate";
            Assert.Equal(4, filtered);

            // SetGroups always puts an "All" entry with id "" first, and null leaves only that
            // entry.
            viewModel.SetGroups(new List<GroupModel>() { new GroupModel() { id = "2", name = "North" } });
            Assert.Equal(new[] { "", "2" }, viewModel.Groups.Select(x => x.id));
            Assert.Equal("All", viewModel.Groups[0].name);
            viewModel.SetGroups(null);
            Assert.Single(viewModel.Groups);
        }
    }
}
