/*
 * Dialog that edits a group's notification settings. The constructor copies a GroupSettingModel
 * into the controls. Save builds a new model from the controls, checks it, and exposes it as JSON
 * in NewSetting only when it differs from the original. NewSetting stays null on cancel or an
 * unchanged save, so the caller can tell whether to store anything. Separate buttons send a test
 * Discord message or a test email with the values currently typed, without saving.
 */
using GalsaVex.Resources;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalsaVex
{
    public partial class GroupNotifySettingWindow : Window
    {
        /// <summary>
        /// The settings the dialog opened with, kept for the change comparison on save.
        /// </summary>
        GroupSettingModel _groupSetting;
        string _groupId;
        public string NewSetting { get; set; }

        public GroupNotifySettingWindow(GroupSettingModel groupSetting, string groupId, string groupName, bool isAppSetting)
        {
            _groupSetting = groupSetting;
            _groupId = groupId;
            InitializeComponent();

            Title = groupName;
            //activeCheckBox
            if (isAppSetting)
            {
                // For app settings the normally hidden active row is shown, so the window grows by
                // 50 to fit it.
                Height += 50;
                activeCheckBoxGrid.Visibility = Visibility.Visible;
                // The box is set before its handlers are attached, so this first value does not go
                // through them; UpdateIsEnable is called directly instead.
                activeCheckBox.IsChecked = groupSetting.IsActive;

                UpdateIsEnable(groupSetting.IsActive);
                activeCheckBox.Checked += ActiveCheckBox_Checked;
                activeCheckBox.Unchecked += ActiveCheckBox_Unchecked;
            }
            else
            {
                // For groups the active row stays hidden and checked, so saving always stores
                // IsActive as true.
                activeCheckBox.IsChecked = true;
            }

            //sendOnlineNotifiCheckbox
            sendOnlineNotifiCheckbox.IsChecked = groupSetting.SendOnlineNotifi;
            //discordWebhookUrlTextBox
            discordWebhookUrlTextBox.Text = groupSetting.Discord;
            //toEmailListTextBox
            toEmailListTextBox.Text = groupSetting.ToMailList;
            //fromEmailTextBox
            fromEmailTextBox.Text = groupSetting.FromMail;
            //smtpServerCombobox
            smtpServerCombobox.Text = groupSetting.SMTP;
            //portTextBox
            portTextBox.Text = groupSetting.Port.ToString();
            //securityCombobox
            securityCombobox.SelectedIndex = groupSetting.Security;
            //accountTextBox
            accountTextBox.Text = groupSetting.Account;
            //passwordBox
            passwordBox.Password = groupSetting.Password;
            subjectTextBox.Text = groupSetting.Subject;
            portTextBox.PreviewTextInput += PortTextBox_PreviewTextInput;
        }

        private void ActiveCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateIsEnable(false);
        }

        private void ActiveCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateIsEnable(true);
        }

        private void UpdateIsEnable(bool isEnable)
        {
            // Only direct children of rootStackPanel are toggled. The active row's own grid is
            // skipped so the box can be turned back on.
            foreach (var child in rootStackPanel.Children)
            {
                if (child is Grid)
                {
                    if ((child as Grid).Name != "activeCheckBoxGrid")
                        (child as Grid).IsEnabled = isEnable;
                }
                else if (child is StackPanel)
                {
                    (child as StackPanel).IsEnabled = isEnable;
                }
            }
        }

        /// <summary>
        /// Blocks any typed character that is not a digit. Pasted text does not pass through this
        /// event, so the handlers below still refuse a port that does not parse.
        /// </summary>
        private void PortTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Matches any non-digit; setting Handled stops that character from reaching the box.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]");
            e.Handled = regex.IsMatch(e.Text);
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Blank or non-numeric text, such as pasted letters, is refused before any model is
            // built.
            if (!int.TryParse(portTextBox.Text.Trim(), out int port))
            {
                MessageBox.Show("Port invalid");
                return;
            }

            if (discordWebhookUrlTextBox.Text.Trim().Length > 0 && !discordWebhookUrlTextBox.Text.Trim().StartsWith("https://"))
            {
                MessageBox.Show("Discord Webhook URL invalid");
                return;
            }

            if (subjectTextBox.Text.Trim().Length == 0)
            {
                MessageBox.Show("Please enter subject");
                return;
            }

            var setting = new GroupSettingModel();
            // A null (indeterminate) checkbox counts as unchecked.
            setting.SendOnlineNotifi = sendOnlineNotifiCheckbox.IsChecked.HasValue ? sendOnlineNotifiCheckbox.IsChecked.Value : false;
            setting.Discord = discordWebhookUrlTextBox.Text.Trim();
            setting.ToMailList = toEmailListTextBox.Text.Trim();
            setting.FromMail = fromEmailTextBox.Text.Trim();
            setting.SMTP = smtpServerCombobox.Text.Trim();
            setting.Port = port;
            setting.Security = securityCombobox.SelectedIndex;
            setting.Account = accountTextBox.Text.Trim();
            setting.Password = passwordBox.Password;
            setting.Subject = subjectTextBox.Text.Trim();
            setting.IsActive = activeCheckBox.IsChecked.HasValue && activeCheckBox.IsChecked.Value;

            // These checks allow blank addresses, so a group can be saved with no email set up.
            // The full IsValidMail check is used only for the test email.
            if (!setting.IsValidFromMail())
            {
                return;
            }
            if (!setting.IsValidToMailList())
            {
                return;
            }
            if (!setting.IsValidPort())
            {
                return;
            }
            var jsonstr = JsonConvert.SerializeObject(setting);
            // Compares the serialized JSON of the old and new models; both are GroupSettingModel,
            // so the property order matches. Equal text means nothing changed, and the window
            // closes with NewSetting left null.
            if (JsonConvert.SerializeObject(_groupSetting) == jsonstr)
            {
                Close();
                return;
            }

            NewSetting = jsonstr;
            Close();
        }

        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            //test discord
            string webhookUrl = discordWebhookUrlTextBox.Text.Trim();
            if (!webhookUrl.StartsWith("https://"))
            {
                MessageBox.Show("Webhook URL invalid");
                return;
            }

            // Runs on the UI thread, so the window waits for the reply.
            var res = DiscordHelper.Send("Test", webhookUrl);
            if (res.Result != RESULT_ENUM.RS_OK)
            {
                MessageBox.Show(res.Data.ToString());
                return;
            }

            MessageBox.Show("Successful!");
        }
        /// <summary>
        /// Uses IsValidMail, which requires every sending field. It sends synchronously, so any
        /// error appears at once in a message box.
        /// </summary>
        private void SendTestEmail_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!int.TryParse(portTextBox.Text.Trim(), out int port))
            {
                MessageBox.Show("Port invalid");
                return;
            }

            var setting = new EmailSetting();
            setting.ToMailList = toEmailListTextBox.Text.Trim();
            setting.FromMail = fromEmailTextBox.Text.Trim();
            setting.SMTP = smtpServerCombobox.Text.Trim();
            setting.Port = port;
            setting.Security = securityCombobox.SelectedIndex;
            setting.Account = accountTextBox.Text.Trim();
            setting.Password = passwordBox.Password;
            setting.Subject = subjectTextBox.Text.Trim();

            if (!setting.IsValidMail(true))
            {
                return;
            }

            try
            {
                EmailHelper.Send(setting, "Test");
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
    }
}
