/*
 * Holds one alert line with its client and a type code (0 offline, 1 back online, 2 camera lost,
 * as MainWindow sets them). Helpers make a shallow list copy, so items can be removed from the
 * copy alone, and join lines into one message.
 */
using System.Collections.Generic;

namespace GalsaVex
{
    public class NotifyAppInfo
    {
        public AppModel App { get; set; }
        public string Msg { get; set; }
        public short Type { get; set; }

        public NotifyAppInfo(short type, AppModel app, string msg)
        {
            Type = type;
            this.App = app;
            this.Msg = msg;
        }

        public static List<NotifyAppInfo> CloneList(List<NotifyAppInfo> src)
        {
            List<NotifyAppInfo> clone = new List<NotifyAppInfo>();

            foreach(NotifyAppInfo app in src)
            {
                clone.Add(app);
            }

            return clone;
        }

        /// <summary>
        /// Joins the lines as they are, adding no separators; an empty list yields "".
        /// </summary>
        public static string ToMsg(List<NotifyAppInfo> src)
        {
            string msg = "";

            foreach (NotifyAppInfo app in src)
            {
                msg += app.Msg;
            }

            return msg;
        }
    }
}
