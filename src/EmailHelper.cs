/*
 * Holds the models for group notification settings and sends mail with them. A group loads its
 * settings lazily from local storage by id as JSON, and falls back to defaults when nothing is
 * stored or parsing fails. UpdateSetting saves new JSON and drops the cached copy so the next read
 * reloads it. EmailSetting checks addresses, port and required fields, showing a message box on
 * failure. EmailHelper builds an SMTP message from those settings, sending either on the caller's
 * thread or on a background thread that logs errors.
 */
using GalsaVex.Resources;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Mail;
using System.Windows;

namespace GalsaVex
{
    public class GroupModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string company_name { get; set; }
        public System.Collections.Generic.List<AppModel> Apps { get; set; } = new System.Collections.Generic.List<AppModel>();
        /// <summary>
        /// Kept out of JSON so the raw settings text is not serialized along with the group.
        /// </summary>
        [JsonIgnore]
        public string setting { get; set; }
        /// <summary>
        /// Cache behind GroupSetting; null means not loaded yet.
        /// </summary>
        private GroupSettingModel _groupSetting;
        public GroupSettingModel GroupSetting
        {
            // Assignments are ignored; the value comes only from local storage.
            set { }
            get
            {
                // Loads once, then reuses the result until UpdateSetting clears it.
                if (_groupSetting == null)
                {
                    try
                    {
                        setting = LocalSetting.FindGroupSetting(id);
                        if (!string.IsNullOrEmpty(setting))
                        {
                            _groupSetting = JsonConvert.DeserializeObject<GroupSettingModel>(setting);
                        }
                    }
                    catch { }
                    finally
                    {
                        // Any lookup or JSON error, or an empty stored string, ends with a default
                        // GroupSettingModel, so the getter never returns null.
                        if (_groupSetting == null) _groupSetting = new GroupSettingModel();
                    }
                }

                return _groupSetting;
            }
        }

        public void UpdateSetting(string newSetting)
        {
            setting = newSetting;
            // Clearing the cache forces the next GroupSetting read to go back to storage and pick
            // up the saved text.
            _groupSetting = null;
            LocalSetting.SaveGroupSetting(id, setting);
        }
    }

    public class EmailSetting
    {
        public string SMTP { get; set; } = "smtp.gmail.com";
        public int Port { get; set; } = 587;
        public string ToMailList { get; set; }
        public string FromMail { get; set; }
        public string Subject { get; set; } = "ALPR Monitoring";
        public int Security { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// An address counts as valid when MailAddress can parse it; any exception counts as
        /// invalid.
        /// </summary>
        private bool IsEmail(string emailaddress)
        {
            try
            {
                MailAddress m = new MailAddress(emailaddress);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A blank value passes here; only a non-blank value must parse as an address.
        /// </summary>
        public bool IsValidFromMail()
        {
            if (string.IsNullOrWhiteSpace(FromMail))
                return true;
            if (!IsEmail(FromMail))
            {
                MessageBox.Show("From email " + FromMail + " invalid");
                return false;
            }
            return true;
        }

        public bool IsValidToMailList()
        {
            if (string.IsNullOrWhiteSpace(ToMailList))
                return true;

            var arr = ToMailList.Split(new char[] { ',', '\n' });
            foreach (var a in arr)
            {
                if (!string.IsNullOrWhiteSpace(a))
                {
                    if (!IsEmail(a.Trim()))
                    {
                        MessageBox.Show("Email " + a + " invalid");
                        return false;
                    }
                }
            }
            return true;
        }

        public bool IsValidPort()
        {
            // Accepts ports 1 through 65534.
            if (Port <= 0 || Port >= 65535)
            {
                MessageBox.Show("Port invalid!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stricter than the single-field checks: every field needed to send is required. It
        /// returns false at the first failure and shows a message box only when showMsg is true.
        /// </summary>
        public bool IsValidMail(bool showMsg = true)
        {
            if (string.IsNullOrEmpty(ToMailList))
            {
                if (showMsg)
                    MessageBox.Show("Please enter to email list!");
                return false;
            }

            var arr = ToMailList.Split(new char[] { ',', '\n' });
            int count = 0;
            foreach (var a in arr)
            {
                if (!string.IsNullOrWhiteSpace(a))
                {
                    if (!IsEmail(a.Trim()))
                    {
                        if (showMsg) MessageBox.Show("Email " + a + " invalid");
                        return false;
                    }
                    count++;
                }
            }

            // A list made only of separators, such as ",\n", passes the empty check above but
            // holds no address, so it fails here.
            if (count == 0)
            {
                if (showMsg) MessageBox.Show("Please enter to email list!");
                return false;
            }

            if (string.IsNullOrEmpty(FromMail))
            {
                if (showMsg) MessageBox.Show("Please enter from mail!");
                return false;
            }

            if (string.IsNullOrEmpty(Subject))
            {
                if (showMsg) MessageBox.Show("Please enter subject!");
                return false;
            }

            if (!IsEmail(FromMail))
            {
                if (showMsg) MessageBox.Show("From email " + FromMail + " invalid");
                return false;
            }

            if (string.IsNullOrEmpty(SMTP))
            {
                if (showMsg) MessageBox.Show("Please enter SMTP Server!");
                return false;
            }

            if (Port <= 0 || Port >= 65535)
            {
                if (showMsg) MessageBox.Show("Port invalid!");
                return false;
            }
            if (string.IsNullOrEmpty(Account))
            {
                if (showMsg) MessageBox.Show("Please enter account!");
                return false;
            }
            if (string.IsNullOrEmpty(Password))
            {
                if (showMsg) MessageBox.Show("Please enter password!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the validators, this drops invalid entries silently instead of reporting them;
        /// ToMailList must not be null.
        /// </summary>
        public System.Collections.Generic.List<string> GetToMails()
        {
            var toMails = new System.Collections.Generic.List<string>();
            var arr = ToMailList.Split(new char[] { ',', '\n' });
            foreach (var a in arr)
            {
                if (!string.IsNullOrWhiteSpace(a) && IsEmail(a.Trim()))
                {
                    toMails.Add(a.Trim());
                }
            }
            return toMails;
        }
    }

    /// <summary>
    /// Adds the notification switches to the mail settings; this is the shape stored as JSON for
    /// each group.
    /// </summary>
    public class GroupSettingModel : EmailSetting
    {
        public bool IsActive { get; set; } = true;
        public string Discord { get; set; } = "";
        public bool SendOnlineNotifi { get; set; }
    }

    public class LocalGroupSetting
    {
        public string GroupID { get; set; }
        public string Setting { get; set; } //json content GroupSetting
    }

    public class EmailHelper
    {
        public static void Send(EmailSetting emailSetting, string msg)
        {
            using var client = new SmtpClient();
            client.Port = emailSetting.Port;
            client.Host = emailSetting.SMTP;
            // Security 0 turns on SSL; any other value leaves the client's default.
            if (emailSetting.Security == 0)
                client.EnableSsl = true;

            // 20000 ms, which is 20 seconds per send.
            client.Timeout = 20000;
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            client.UseDefaultCredentials = false;
            client.Credentials = new NetworkCredential(emailSetting.Account, emailSetting.Password);
            using MailMessage mail = new MailMessage();
            mail.From = new MailAddress(emailSetting.FromMail);

            var toMails = emailSetting.GetToMails();
            // Throws when no entry is a usable address, so callers get an error instead of a
            // message with no recipients.
            if (toMails.Count == 0)
            {
                throw new Exception(emailSetting.ToMailList + " invalid");
            }

            foreach (var to in toMails)
            {
                mail.To.Add(new MailAddress(to));
            }
            mail.Subject = emailSetting.Subject;
            mail.Body = msg;
            mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
            client.Send(mail);
        }

        public static void SendAsync(EmailSetting emailSetting, string msg)
        {
            // Runs Send on a new thread so the caller does not wait. Failures are only logged. As
            // a background thread, it does not keep the process alive at exit.
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                try
                {
                    Send(emailSetting, msg);
                }
                catch (Exception err)
                {
                    LogHelper.Error(err, "Send email: ");
                }
            });
            t.IsBackground = true;
            t.Start();
        }
    }
}
