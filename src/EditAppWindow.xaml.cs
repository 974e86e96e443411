/*
 * Opens an edit dialog for an app record. The dialog works on a deep copy, made by sending the
 * record through JSON into a view model that also holds the group choices, so edits do not touch
 * the caller's object until the server accepts them. On save, the edited fields are posted to the
 * update endpoint. Only an OK result copies them back onto the original record and closes the
 * window. A failure or exception is shown in a message box and leaves the original unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GalsaVex
{
    /// <summary>
    /// Interaction logic for EditAppWindow.xaml
    /// </summary>
    public partial class EditAppWindow : Window
    {
        /// <summary>
        /// The caller's record, written only after a successful update.
        /// </summary>
        private AppModel _appModel;

        public EditAppWindow(AppModel appModel)
        {
            InitializeComponent();
            _appModel = appModel;
            // Serializing and then deserializing yields a separate EditAppViewModel with the same
            // JSON-visible fields, so the bindings edit that copy.
            EditAppViewModel appModelViewModel = JsonConvert.DeserializeObject<EditAppViewModel>(JsonConvert.SerializeObject(appModel));
            appModelViewModel.SetGroups(MainWindow.allGroups);
            this.DataContext = appModelViewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DataContext is the EditAppViewModel set in the constructor, which derives from
                // AppModel, so this cast succeeds.
                var newAppModel = this.DataContext as AppModel;
                // The anydesk value sent is AnydeskId followed by "-1"; for example, AnydeskId
                // "123" gives "123-1".
                newAppModel.anydesk = newAppModel.AnydeskId + "-" + "1";

                var dataPost = new
                {
                    client_id = newAppModel.client_id,
                    name = newAppModel.name,
                    note = newAppModel.note,
                    note2 = newAppModel.note2,
                    anydesk = newAppModel.anydesk,
                    group_id = newAppModel.group_id
                };

                // Blocks the UI thread until the request returns or its 5000 ms default timeout
                // ends.
                var res = HttpController.SendPostRequest("/app/update?skey=YOUR_SERVER_KEY", dataPost);
                if (res.Result == RESULT_ENUM.RS_OK)
                {
                    _appModel.note = newAppModel.note;
                    _appModel.name = newAppModel.name;
                    _appModel.anydesk = newAppModel.anydesk;
                    _appModel.note2 = newAppModel.note2;
                    _appModel.group_id = newAppModel.group_id;
                    Close();
                }
                else
                {
                    MessageBox.Show(res.Data.ToString());
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// Adds a Groups list to the app fields so the edit form can offer a group picker.
    /// </summary>
    public class EditAppViewModel : AppModel
    {
        private System.Collections.ObjectModel.ObservableCollection<GroupModel> _groups = new System.Collections.ObjectModel.ObservableCollection<GroupModel>();
        public System.Collections.ObjectModel.ObservableCollection<GroupModel> Groups
        {
            get { return _groups; }
            set { _groups = value; OnPropertyChanged("Groups"); }
        }

        public void SetGroups(System.Collections.Generic.List<GroupModel> groups)
        {
            Groups.Clear();
            // A fixed "None" entry with id "1" always comes first; passing null leaves only that
            // entry.
            Groups.Add(new GroupModel() { id = "1", name = "None" });
            if (groups != null)
            {
                foreach (var item in groups)
                {
                    Groups.Add(item);
                }
            }
        }
    }
}
