using System;
using System.Linq;
using Newtonsoft.Json;

namespace AndroidNotification
{
    /// <summary>
    /// Formats and parses the dates, phone numbers, JSON and last-read ids that the app passes
    /// around as text.
    /// </summary>
    public class DataUtil
    {
        public static string FormatDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Now, as FormatDateTime gives it, with the space written as a URL query's "+", so that
        /// it needs no escaping.
        /// </summary>
        public static string GetCurrentDateTime()
        {
            return FormatDateTime(DateTime.Now).Replace(' ', '+');
        }

        /// <summary>
        /// Keeps the digits only; null gives an empty string.
        /// </summary>
        public static string TrimPhoneNo(string phoneNo)
        {
            return new string((phoneNo ?? string.Empty).Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// Ten digits become 514-555-0100; anything else is returned as it is.
        /// </summary>
        public static string FormatPhone(string phoneNo)
        {
            if (phoneNo != null && phoneNo.Length == 10 && phoneNo.All(char.IsDigit))
            {
                return $"{phoneNo.Substring(0, 3)}-{phoneNo.Substring(3, 3)}-{phoneNo.Substring(6)}";
            }

            return phoneNo;
        }

        public static object JsonConvertStringToObject(string json)
        {
            return JsonConvert.DeserializeObject(json);
        }

        public static string GetLastReadMessageValue()
        {
            return SqliteManager.SelectSetting("LastReadMessageId");
        }

        /// <summary>
        /// Reads the id stored for exactly that group from "g1===12;;; g2===40", or 0 when none is.
        /// </summary>
        public static long GetLastReadMessageId(string lastReadMessageValue, string groupId)
        {
            foreach (string line in lastReadMessageValue.Split(new string[] { ";;;" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] items = line.Trim().Split(new string[] { "===" }, StringSplitOptions.None);

                if (items.Length == 2 && items[0] == groupId && long.TryParse(items[1], out long lastReadMessageId))
                {
                    return lastReadMessageId;
                }
            }

            return 0;
        }

        /// <summary>
        /// The text of a message's notification, whose title is the message itself.
        /// </summary>
        public static string FormatMessage(MyMessage message)
        {
            return $"{message.GroupName} - {message.MemberName} ({FormatPhone(message.MemberId)}), {message.CreationTime}";
        }
    }
}
