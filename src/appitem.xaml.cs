/*
 * Handles mouse input on one app row whose DataContext is an AppModel. A click on the image flips
 * the app's notify state on the server, and the setting image edits its group notify setting. A
 * left double click opens the edit window and a click on the text lists its cameras. Server
 * refusals and exceptions appear in message boxes.
 */
using GalsaVex.Resources;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalsaVex
{
    /// <summary>
    /// Interaction logic for appitem.xaml
    /// </summary>
    public partial class AppItem : UserControl
    {
        public AppItem()
        {
            InitializeComponent();
        }

        private void Image_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var appModel = this.DataContext as AppModel;


                // Sends the opposite of the current state: an app with notifications on (IsNotify
                // true) sends unnotify "1", and a muted app sends "0".
                var data = new { client_id = appModel.client_id, unnotify = appModel.IsNotify ? "1" : "0" };
                var result = HttpController.SendPostRequest("/app/update?skey=YOUR_SKEY", data, null, 5000);

                // The local value changes only after the server accepts it. Setting unnotify also
                // raises the icon, color and opacity properties bound to the row.
                if (result.Result == RESULT_ENUM.RS_OK)
                {
                    appModel.unnotify = appModel.IsNotify ? "1" : "0";
                }
                else
                {
                    MessageBox.Show(result.Data.ToString());

                }
            }
            catch (Exception ex)
            {
                // This also covers a DataContext that is not an AppModel, since appModel is then
                // null and reading client_id throws.
                MessageBox.Show(ex.Message);
            }
        }



        private void UserControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var win = new EditAppWindow(this.DataContext as AppModel);
                win.ShowDialog();
            }
        }

        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var win = new CameraListWindow(this.DataContext as AppModel);
            win.ShowDialog();
        }

        private void SettingImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var appModel = this.DataContext as AppModel;
                // The dialog receives the current setting, the client id used as the setting key,
                // and the app name.
                GroupNotifySettingWindow dialog = new GroupNotifySettingWindow(appModel.AppSetting, appModel.client_id, appModel.name, true);
                dialog.ShowDialog();
                // A null NewSetting leaves the stored setting and icon untouched.
                if (dialog.NewSetting != null)
                {
                    appModel.UpdateSetting(dialog.NewSetting);

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


    }
}
