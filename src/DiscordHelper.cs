/*
 * Posts a message to a Discord webhook under the name "Monitoring", with 5000 as the last argument
 * of each request. Send without a URL uses the class's fixed webhook and discards the result. Send
 * with a URL returns the result. SendAsync posts from a background thread and logs a failure.
 */
using GalsaVex.Resources;

namespace GalsaVex
{
    public class DiscordHelper
    {
        private const string url = "https://discord.com/api/webhooks/YOUR_WEBHOOK_ID/YOUR_WEBHOOK_TOKEN";
        public static void Send(string msg)
        {
            
            HttpController.SendPostRequest(url, new { content = msg, username = "Monitoring", avatar_url = "" }, null, 5000);
        }
        public static FQResult Send(string msg, string webhookUrl)
        {
            return HttpController.SendPostRequest(webhookUrl, new { content = msg, username = "Monitoring", avatar_url = "" }, null, 5000);
        }

        /// <summary>
        /// Returns at once. Because the thread is a background thread, it does not keep the process
        /// alive.
        /// </summary>
        public static void SendAsync(string msg, string webhookUrl)
        {
            new System.Threading.Thread(() =>
            {
                var data = HttpController.SendPostRequest(webhookUrl, new { content = msg, username = "Monitoring", avatar_url = "" }, null, 5000);
                if (data.Result != RESULT_ENUM.RS_OK) LogHelper.Error("Send discord: " + data.Data.ToString());
            })
            { IsBackground = true }.Start();

            
        }

    }
}
