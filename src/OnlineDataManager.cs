/*
 * Wraps each server endpoint in a static method that builds an HTTPS GET URL on the host chosen by
 * GetServerAddress, sends it, and turns the reply into either a plain string or a list of entities
 * read by position from parsed JSON. Methods that take input check it first and return a message
 * or an empty result, without any request, when it is empty or out of range. Every request runs in
 * the same loop: up to three tries with a 10-second timeout, waits of 1 and then 2 seconds between
 * tries, and handling after the third failure. That handling logs the error; if
 * MainActivity.FirstConnectionError is still empty, it also stores a message there and shows a
 * dialog on MainActivity.CurrentInstance. While that shared field holds a value, later final
 * failures in any method here are only logged. The methods do not depend on each other, except
 * that PostAddMemberOperation and PostDeleteMemberOperation go through AddNewMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AndroidNotification {
    /// <summary>
    /// Holds no state of its own: every member is static, and each network method reads the server
    /// address again when called, so a changed setting takes effect on the next call.
    /// </summary>
    public class OnlineDataManager {
        /// <summary>
        /// Picks the host in three steps: the in-memory SettingManager value, then the stored
        /// "ServerAddress" setting read through SqliteManager, then a built-in default. The first
        /// non-empty value wins, so an empty string in either source falls through to the next
        /// step.
        /// </summary>
        private static String GetServerAddress() {
            String sa = SettingManager.ServerAddress;
            if (String.IsNullOrEmpty(sa)) {
                sa = SqliteManager.SelectSetting("ServerAddress");
                if (String.IsNullOrEmpty(sa)) {
                    sa = "messaging2.groupchat.example";
                }
            }

            return sa;
        }

        /// <summary>
        /// Returns the groups for a phone number, or an empty list when the number is null or
        /// empty. Each try starts from an empty list, so if all three tries fail, the list holds
        /// whatever the last try parsed before it failed.
        /// </summary>
        public static List<MyBaseEntity> GetGroupList(String phoneNo) {
            // The list is created before the empty check, so callers get a list rather than null
            // even for empty input.
            List<MyBaseEntity> ls = new List<MyBaseEntity>();
            if (String.IsNullOrEmpty(phoneNo))
                return ls;

            String sa = GetServerAddress();
            // Only the phone number is escaped. For example, "+1 555" becomes "%2B1%20555", so a
            // plus sign or a space reaches the server as data and is not read as URL syntax.
            String url = "https://" + sa + "/wp/wp-content/plugins/get-group-list.php?phoneNo=" + Uri.EscapeDataString(phoneNo);

            // In this retry loop, a try that finishes falls through to the break after the catch,
            // and a failing try reaches continue, which skips that break. At worst, three
            // 10-second timeouts plus 1 + 2 seconds of waiting pass before the method returns,
            // about 33 seconds in all.
            for (Int32 i = 1; i <= 3; i++) {
                try {
                    // Without this, records that an earlier failed try had already added would
                    // stay in the list, and a later successful try would add them a second time.
                    ls.Clear();
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    // Timeout is in milliseconds and bounds GetResponse, so 10000 allows 10
                    // seconds per try.
                    request.Timeout = 10000;
                    // A non-success HTTP status makes GetResponse throw a WebException, so the
                    // catch below handles it like a network error and it uses up one of the three
                    // tries.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    // The body is read in full before Close, because closing the response also
                    // closes the stream being read.
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    Object jobj = DataUtil.JsonConvertStringToObject(inputBuffer);
                    // If the reply is not a JSON array, records is null and the foreach throws.
                    // That counts as a failed try and is retried like a network error.
                    IEnumerable<JToken> records = jobj as IEnumerable<JToken>;
                    foreach (JToken record in records) {
                        // One MyGroup per record. A record with fewer than four properties leaves
                        // the remaining fields at whatever MyGroup sets them to by default.
                        MyGroup g = new MyGroup();

                        // Fields are taken by position, not by name. Each object's properties must
                        // arrive in the order name, owner name, owner phone, group id, and any
                        // properties after the fourth are ignored.
                        Int32 j = 1;
                        foreach (JToken item in record) {
                            // For a property, First is its value, so s is the value's text; the
                            // property name itself is never compared.
                            String s = item.First.ToString();

                            switch (j) {
                                case 1: g.GroupName = s; break;
                                case 2: g.OwnerName = s; break;
                                case 3: g.OwnerPhoneNo = s; break;
                                case 4: g.GroupId = s; break;
                            }

                            j++;
                        }

                        // The add comes after the inner loop, so a record is stored only once all
                        // its properties are read. An exception part-way through drops that record
                        // and ends the try.
                        ls.Add(g);
                    }
                }
                catch (Exception ex) {
                    // Only the first two failures wait: 1 second after try 1 and 2 seconds after
                    // try 2. Thread.Sleep blocks the calling thread for that time.
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        // After the third failure the exception is only logged here. The method
                        // still returns ls, with whatever the failed try had parsed.
                        Console.WriteLine(ex.Message);
                        // FirstConnectionError is read and written by every method in this class.
                        // Once any of them sets it, later final failures elsewhere skip the dialog
                        // for as long as the field stays non-empty.
                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing get-group-list.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            // The dialog uses MainActivity.CurrentInstance as its context. Because
                            // SetCancelable(false) is set, it can only be closed with the Ok
                            // button, whose handler does nothing beyond the default close.
                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    // Skips the break below so the loop starts the next try; after the third try,
                    // the loop condition ends the loop instead.
                    continue;
                }

                // Reached only when the try block completes without an exception, so the reply
                // from that try is the one kept.
                break;
            }

            return ls;
        }

        /// <summary>
        /// Returns one string for every outcome: a validation message when an input is blank after
        /// trimming, the server's reply with line breaks removed, or, after three failed tries, the
        /// last exception's message. Both arguments must be non-null, because Trim is called before
        /// the empty checks.
        /// </summary>
        public static String AddGroup(String groupName, String ownerPhoneNo) {
            String err = "";

            groupName = groupName.Trim();
            ownerPhoneNo = ownerPhoneNo.Trim();
            // The checks run in order, so with both inputs blank the group name message is
            // returned. No request is sent in either case.
            if (String.IsNullOrEmpty(groupName))
                return "The group name is required.";

            if (String.IsNullOrEmpty(ownerPhoneNo))
                return "The group owner's phone number is required.";

            String sa = GetServerAddress();
            // Values are trimmed before escaping, so " Team A " is sent as groupName=Team%20A. The
            // owner phone number is escaped separately as a second parameter.
            String url = "https://" + sa + "/wp/wp-content/plugins/add-group.php?groupName=" + Uri.EscapeDataString(groupName) + "&ownerPhoneNo=" + Uri.EscapeDataString(ownerPhoneNo);

            // err is overwritten only by a try that completes, so after the loop it holds either
            // that reply or, if all three tries failed, the exception text set in the catch.
            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    // Removing CR and LF before Trim turns a reply such as "OK\r\n" into "OK". It
                    // also joins a multi-line reply into one line.
                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    err = inputBuffer.Trim();
                }
                catch (Exception ex) {
                    // The wait grows with the try number (1 second, then 2) before the request is
                    // sent again with the same URL.
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        // The exception text replaces err, so callers get it in the same string as
                        // a server reply and can only tell the two apart by its content.
                        err = ex.Message;

                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            // The stored and shown text names the endpoint script, not the full
                            // URL, so the group name and phone number do not appear in the dialog.
                            String s = "'" + ex.Message + "' when accessing add-group.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return err;
        }

        /// <summary>
        /// Follows the same pattern as AddGroup. It trims and requires both inputs, sends them to
        /// change-group-name.php, and returns the reply, a validation message or the last exception
        /// message.
        /// </summary>
        public static String ChangeGroupName(String groupName, String groupId) {
            String err = "";

            groupName = groupName.Trim();
            groupId = groupId.Trim();
            if (String.IsNullOrEmpty(groupName))
                return "The group name is required.";

            // Reached only when groupName is non-blank. A blank name is reported first even if the
            // id is also blank.
            if (String.IsNullOrEmpty(groupId))
                return "The group id is required.";

            String sa = GetServerAddress();
            // The query puts groupId first and groupName second. Both are escaped after trimming,
            // so a name containing "&" cannot split into another parameter.
            String url = "https://" + sa + "/wp/wp-content/plugins/change-group-name.php?groupId=" + Uri.EscapeDataString(groupId) + "&groupName=" + Uri.EscapeDataString(groupName);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    // The reply is returned as text and not interpreted here; any meaning of its
                    // content is left to the caller.
                    err = inputBuffer.Trim();
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        // Returned only when all three tries failed; an earlier failed try never
                        // leaves its message in err once a later try succeeds.
                        err = ex.Message;

                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing change-group-name.php. PLEASEY TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return err;
        }

        /// <summary>
        /// Trims groupId, memberName and memberPhoneNo and requires each, checked in that order.
        /// The os value is not checked and is sent as a decimal integer.
        /// </summary>
        public static String AddMember(String groupId, String memberName, String memberPhoneNo, Int32 os) {
            String err = "";

            groupId = groupId.Trim();
            memberName = memberName.Trim();
            memberPhoneNo = memberPhoneNo.Trim();
            if (String.IsNullOrEmpty(groupId))
                return "The group id is required.";

            if (String.IsNullOrEmpty(memberName))
                return "The member name is required.";

            if (String.IsNullOrEmpty(memberPhoneNo))
                return "The member phone number is required.";

            String sa = GetServerAddress();
            // Fills the query in the order groupId, memberPhoneNo, memberName, os. For example,
            // groupId "7", phone "5551234", name "Ann Lee" and os 1 give
            // groupId=7&memberPhoneNo=5551234&memberName=Ann%20Lee&os=1.
            String url = String.Format("https://{0}/wp/wp-content/plugins/add-member.php?groupId={1}&memberPhoneNo={2}&memberName={3}&os={4}",
                sa, Uri.EscapeDataString(groupId), Uri.EscapeDataString(memberPhoneNo), Uri.EscapeDataString(memberName), os);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    // Same cleanup as the other write methods: line breaks are removed and the
                    // remaining text is trimmed before it is returned.
                    err = inputBuffer.Trim();
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        err = ex.Message;

                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            // Unlike the other methods, this message contains the full URL, so the
                            // escaped group id, phone number and name appear in
                            // FirstConnectionError and in the dialog text.
                            String s = "'" + ex.Message + "' when accessing " + url;
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return err;
        }

        /// <summary>
        /// Builds a notice such as "Ann (&lt;formatted phone&gt;) has been deleted." and posts it
        /// with AddNewMessage under the member's own phone number, returning that method's result.
        /// The template text is never blank, so the content check there cannot fail. A blank phone
        /// number is still rejected there, and memberPhoneNo must be non-null for its Trim.
        /// </summary>
        public static String PostDeleteMemberOperation(String groupId, String memberPhoneNo, String memberName) {
            String content = memberName + " (" + DataUtil.FormatPhone(memberPhoneNo) + ") has been deleted.";
            return AddNewMessage(groupId, memberPhoneNo, content);
        }

        /// <summary>
        /// Same as PostDeleteMemberOperation, except that the notice ends with "has been added."
        /// </summary>
        public static String PostAddMemberOperation(String groupId, String memberPhoneNo, String memberName) {
            String content = memberName + " (" + DataUtil.FormatPhone(memberPhoneNo) + ") has been added.";
            return AddNewMessage(groupId, memberPhoneNo, content);
        }

        /// <summary>
        /// Trims the three inputs and checks the group id, then the content, then the phone number,
        /// returning the first message that applies. For example, a blank content and a blank phone
        /// number give "The message is required.". Each call attaches a creation time taken from
        /// DataUtil.GetCurrentDateTime.
        /// </summary>
        public static String AddNewMessage(String groupId, String memberPhoneNo, String content) {
            String err = "";

            groupId = groupId.Trim();
            memberPhoneNo = memberPhoneNo.Trim();
            content = content.Trim();
            if (String.IsNullOrEmpty(groupId))
                return "The group id is required.";

            if (String.IsNullOrEmpty(content))
                return "The message is required.";

            if (String.IsNullOrEmpty(memberPhoneNo))
                return "The member phone number is required.";

            // The time is taken once, before the URL and the loop, so all three tries send the
            // same creationTime value.
            String creationTime = DataUtil.GetCurrentDateTime();

            String sa = GetServerAddress();
            // The URL is built once, so every retry repeats exactly the same request, with the
            // same content and timestamp.
            String url = "https://" + sa + "/wp/wp-content/plugins/add-new-message.php?groupId=" + Uri.EscapeDataString(groupId) +
                "&memberPhoneNo=" + Uri.EscapeDataString(memberPhoneNo) + "&content=" + Uri.EscapeDataString(content) + "&creationTime=" + creationTime;

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    // On success, the cleaned reply is returned to the caller, including to
                    // PostAddMemberOperation and PostDeleteMemberOperation.
                    err = inputBuffer.Trim();
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        err = ex.Message;

                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            // This text is shown only if no earlier final failure has already
                            // filled FirstConnectionError.
                            String s = "'" + ex.Message + "' when accessing add-new-message.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return err;
        }

        /// <summary>
        /// Works like AddNewMessage, with one extra check: parentMessageId must be at least 1. That
        /// check runs last, so a blank content with an id of 0 returns the content message.
        /// </summary>
        public static String AddReplyMessage(String groupId, Int64 parentMessageId, String memberPhoneNo, String content) {
            String err = "";

            groupId = groupId.Trim();
            memberPhoneNo = memberPhoneNo.Trim();
            content = content.Trim();
            if (String.IsNullOrEmpty(groupId))
                return "The group id is required.";

            if (String.IsNullOrEmpty(content))
                return "The message is required.";

            if (String.IsNullOrEmpty(memberPhoneNo))
                return "The member phone number is required.";

            // An id of 0 or any negative id is rejected without a request; 1 is the smallest id
            // accepted.
            if (parentMessageId < 1)
                return "The parent message id is required.";

            // Captured once before the loop, so retries resend the same creation time.
            String creationTime = DataUtil.GetCurrentDateTime();

            String sa = GetServerAddress();
            // parentMessageId is written as a plain integer between groupId and memberPhoneNo; for
            // example, 42 becomes parentMessageId=42. The string values are escaped.
            String url = String.Format("https://{0}/wp/wp-content/plugins/add-reply-message.php?groupId={1}&parentMessageId={2}&memberPhoneNo={3}&content={4}&creationTime={5}",
                sa, Uri.EscapeDataString(groupId), parentMessageId, Uri.EscapeDataString(memberPhoneNo), Uri.EscapeDataString(content), creationTime);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    // The cleaned server reply becomes the return value once a try completes.
                    err = inputBuffer.Trim();
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        err = ex.Message;

                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing add-reply-message.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return err;
        }

        /// <summary>
        /// Sends a new display name for a phone number. No group id is involved, so the change is
        /// keyed by the phone number alone. The name comes first among the arguments, but the URL
        /// puts memberPhoneNo first.
        /// </summary>
        public static String UpdateMemberName(String memberName, String memberPhoneNo) {
            String err = "";

            memberName = memberName.Trim();
            memberPhoneNo = memberPhoneNo.Trim();
            if (String.IsNullOrEmpty(memberName))
                return "The member name is required.";

            // Both values are required after trimming. The name is checked first, so with both
            // blank the name message is returned.
            if (String.IsNullOrEmpty(memberPhoneNo))
                return "The member phone number is required.";

            String sa = GetServerAddress();
            // Both values are escaped, so a name like "José & Co" is sent as one parameter value.
            String url = "https://" + sa + "/wp/wp-content/plugins/update-member-name.php?memberPhoneNo=" + Uri.EscapeDataString(memberPhoneNo) + "&memberName=" + Uri.EscapeDataString(memberName);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    // The reply is passed back unchanged apart from line-break removal and
                    // trimming.
                    err = inputBuffer.Trim();
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        err = ex.Message;

                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing update-member-name.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return err;
        }

        /// <summary>
        /// Returns the highest message id reported by the server. If every try fails, the starting
        /// value maxMessageId is returned unchanged.
        /// </summary>
        public static Int64 GetMaxMessageId() {
            // Returned both when a reply is the number 14 and when no try yields a parsable
            // number, so callers cannot tell the two cases apart.
            Int64 maxMessageId = 14;

            String sa = GetServerAddress();
            // The URL has no query parameters, so every call sends the same request.
            String url = "https://" + sa + "/wp/wp-content/plugins/get-last-message-id.php";

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    // For example, a reply of "120\r\n" becomes "120" and parses to 120, while an
                    // empty reply or "abc" leaves maxMessageId as it was.
                    String s = inputBuffer.Trim();

                    // A reply that is not a number keeps the previous maxMessageId and still counts
                    // as a successful try, so no retry happens. Only network or read errors trigger
                    // a retry.
                    try {
                        maxMessageId = Int64.Parse(s);
                    }
                    catch { }
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            // Only network or read failures reach this point; a reply that will
                            // not parse never does.
                            String s = "'" + ex.Message + "' when accessing get-last-message-id.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return maxMessageId;
        }

        /// <summary>
        /// Returns the messages of one group, or an empty list for a null or empty id. Like
        /// GetGroupList, it can keep partial results when the last try fails.
        /// </summary>
        public static List<MyBaseEntity> GetMessages(String groupId) {
            // Created before the empty check, so a null or empty groupId returns an empty list,
            // not null.
            List<MyBaseEntity> ls = new List<MyBaseEntity>();
            if (String.IsNullOrEmpty(groupId))
                return ls;

            String sa = GetServerAddress();
            // The group id is escaped but not trimmed, so surrounding spaces are sent as %20.
            String url = "https://" + sa + "/wp/wp-content/plugins/get-messages.php?groupId=" + Uri.EscapeDataString(groupId);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    // Dropping records from a failed earlier try keeps a successful retry from
                    // returning them twice.
                    ls.Clear();
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    Object jobj = DataUtil.JsonConvertStringToObject(inputBuffer);
                    IEnumerable<JToken> records = jobj as IEnumerable<JToken>;
                    // Each record becomes one MyMessage, filled by position from up to ten
                    // properties in the order of the cases below; any properties after the tenth
                    // are ignored.
                    foreach (JToken record in records) {
                        MyMessage o = new MyMessage();

                        Int32 j = 1;
                        foreach (JToken item in record) {
                            // The value text of the j-th property; the property name is not
                            // checked, so the server must keep the field order.
                            String s = item.First.ToString();

                            switch (j) {
                                // A non-numeric id throws here. That aborts the whole try and is
                                // retried from an empty ls.
                                case 1: o.MessageId = Int64.Parse(s); break;
                                // ParentMessageId is parsed in the same way, so a non-numeric
                                // parent id also ends the try and causes a retry.
                                case 2: o.ParentMessageId = Int64.Parse(s); break;
                                case 3: o.GroupId = s; break;
                                case 4: o.GroupName = s; break;
                                case 5: o.OwnerName = s; break;
                                case 6: o.OwnerPhoneNo = s; break;
                                case 7: o.Content = s; break;
                                case 8: o.CreationTime = s; break;
                                case 9: o.MemberId = s; break;
                                // Positions 3 to 10 are copied as text with no checks, so they
                                // cannot make a try fail.
                                case 10: o.MemberName = s; break;
                            }

                            j++;
                        }

                        // Added only after all its properties are read, so a parse failure leaves
                        // no half-filled message in the list.
                        ls.Add(o);
                    }
                }
                catch (Exception ex) {
                    // A parse failure waits and retries just like a network error, even though the
                    // same reply may fail again.
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing get-messages.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return ls;
        }

        /// <summary>
        /// Applies the same request-and-parse logic as GetMessages to
        /// get-messages-notification.php. It uses the same ten-position layout and the same Int64
        /// parsing of the first two positions, and it can also keep partial results after a final
        /// failure.
        /// </summary>
        public static List<MyBaseEntity> GetMessagesNotification(String groupId) {
            List<MyBaseEntity> ls = new List<MyBaseEntity>();
            if (String.IsNullOrEmpty(groupId))
                return ls;

            String sa = GetServerAddress();
            String url = "https://" + sa + "/wp/wp-content/plugins/get-messages-notification.php?groupId=" + Uri.EscapeDataString(groupId);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    // Clears results left by a failed try, so a successful retry does not return
                    // duplicates.
                    ls.Clear();
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    Object jobj = DataUtil.JsonConvertStringToObject(inputBuffer);
                    IEnumerable<JToken> records = jobj as IEnumerable<JToken>;
                    foreach (JToken record in records) {
                        MyMessage o = new MyMessage();

                        Int32 j = 1;
                        foreach (JToken item in record) {
                            String s = item.First.ToString();

                            switch (j) {
                                // A non-numeric value at position 1 or 2 throws, and the whole
                                // record set is fetched again on the next try.
                                case 1: o.MessageId = Int64.Parse(s); break;
                                case 2: o.ParentMessageId = Int64.Parse(s); break;
                                case 3: o.GroupId = s; break;
                                case 4: o.GroupName = s; break;
                                case 5: o.OwnerName = s; break;
                                case 6: o.OwnerPhoneNo = s; break;
                                case 7: o.Content = s; break;
                                case 8: o.CreationTime = s; break;
                                case 9: o.MemberId = s; break;
                                case 10: o.MemberName = s; break;
                            }

                            j++;
                        }

                        // Each finished record is added in the order the server sent it; no
                        // sorting takes place.
                        ls.Add(o);
                    }
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing get-messages-notification.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return ls;
        }

        /// <summary>
        /// Returns the members of one group as MyMember objects, three positions per record: phone
        /// number, name, then an OS flag. Returns an empty list for a null or empty group id.
        /// </summary>
        public static List<MyBaseEntity> GetMembers(String groupId) {
            List<MyBaseEntity> ls = new List<MyBaseEntity>();
            if (String.IsNullOrEmpty(groupId))
                return ls;

            String sa = GetServerAddress();
            String url = "https://" + sa + "/wp/wp-content/plugins/get-members.php?groupId=" + Uri.EscapeDataString(groupId);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    // Starts each try from an empty list, so a failed partial read is not carried
                    // into a successful retry.
                    ls.Clear();
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    Object jobj = DataUtil.JsonConvertStringToObject(inputBuffer);
                    IEnumerable<JToken> records = jobj as IEnumerable<JToken>;
                    foreach (JToken record in records) {
                        MyMember m = new MyMember();

                        Int32 j = 1;
                        foreach (JToken item in record) {
                            String s = item.First.ToString();

                            switch (j) {
                                case 1: m.PhoneNo = s; break;
                                case 2: m.Name = s; break;
                                // Only the text "1", after trimming, maps to 1. Anything else,
                                // such as "", "0", "2" or " 1 " beyond the trimmed form, maps to
                                // 0, so this position never makes a try fail.
                                case 3:
                                    if (s.Trim() == "1")
                                        m.OS = 1;
                                    else
                                        m.OS = 0;
                                    break;
                            }

                            j++;
                        }

                        // Added after its properties are read. Records with fewer than three
                        // properties keep MyMember's defaults for the missing fields.
                        ls.Add(m);
                    }
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing get-members.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return ls;
        }

        /// <summary>
        /// Returns "" for a null or empty phone number, the server's cleaned reply as the name, or,
        /// after three failed tries, the last exception message in place of a name. Unlike the
        /// write methods, the phone number is not trimmed before the empty check.
        /// </summary>
        public static String GetMemberName(String phoneNo) {
            String name = "";
            if (String.IsNullOrEmpty(phoneNo))
                return name;

            String sa = GetServerAddress();
            String url = "https://" + sa + "/wp/wp-content/plugins/get-member-name.php?phoneNo=" + Uri.EscapeDataString(phoneNo);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    // An empty reply gives an empty name, the same result as a null or empty phone
                    // number.
                    name = inputBuffer.Trim();
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        // Callers receive this exception text exactly as if it were the member's
                        // name.
                        name = ex.Message;

                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing get-member-name.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return name;
        }

        /// <summary>
        /// Trims and requires the group id, then returns delete-group.php's reply, a validation
        /// message or the last exception message, like the other write methods.
        /// </summary>
        public static String DeleteGroup(String groupId) {
            String res = "";

            groupId = groupId.Trim();
            if (String.IsNullOrEmpty(groupId))
                return "The group id is required.";

            String sa = GetServerAddress();
            String url = "https://" + sa + "/wp/wp-content/plugins/delete-group.php?groupId=" + Uri.EscapeDataString(groupId);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    // A completed try stores the reply whatever it says; only exceptions cause a
                    // retry.
                    res = inputBuffer.Trim();
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        // Returned in the same string as a server reply after the third failed
                        // try.
                        res = ex.Message;

                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing delete-group.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return res;
        }

        /// <summary>
        /// Trims both ids and checks the group id before the member id; with both blank, the group
        /// id message is returned.
        /// </summary>
        public static String DeleteGroupMember(String groupId, String memberId) {
            String res = "";

            groupId = groupId.Trim();
            memberId = memberId.Trim();
            if (String.IsNullOrEmpty(groupId))
                return "The group id is required.";

            if (String.IsNullOrEmpty(memberId))
                return "The member id is required.";

            String sa = GetServerAddress();
            // Each id is escaped on its own, so the two values cannot run into each other in the
            // query.
            String url = "https://" + sa + "/wp/wp-content/plugins/delete-group-member.php?groupId=" + Uri.EscapeDataString(groupId) + "&memberId=" + Uri.EscapeDataString(memberId);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    // The cleaned reply is returned on the first try that completes.
                    res = inputBuffer.Trim();
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        res = ex.Message;

                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing delete-group-member.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return res;
        }

        /// <summary>
        /// An id of 0 or below is rejected without a request. The id is written into the URL as a
        /// decimal integer; for example, 305 gives messageId=305.
        /// </summary>
        public static String DeleteMessage(Int64 messageId) {
            String res = "";

            if (messageId <= 0)
                return "The message id is required.";

            String sa = GetServerAddress();
            String url = String.Format("https://{0}/wp/wp-content/plugins/delete-message.php?messageId={1}", sa, messageId);

            for (Int32 i = 1; i <= 3; i++) {
                try {
                    Console.WriteLine("Accessing " + url);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader1 = new StreamReader(response.GetResponseStream());
                    String inputBuffer = reader1.ReadToEnd();
                    response.Close();

                    Console.WriteLine(String.Format("inputBuffer.Length of {0} = {1} characters read.", url, inputBuffer.Length));

                    inputBuffer = inputBuffer.Replace("\n", "");
                    inputBuffer = inputBuffer.Replace("\r", "");
                    // As with the other delete methods, the reply is returned as text for the
                    // caller to interpret.
                    res = inputBuffer.Trim();
                }
                catch (Exception ex) {
                    if (i == 1 || i == 2) {
                        System.Threading.Thread.Sleep(i * 1000);
                    }
                    else {
                        Console.WriteLine(ex.Message);
                        // After three failed tries, the caller receives the exception message in
                        // place of a reply.
                        res = ex.Message;

                        if (String.IsNullOrEmpty(MainActivity.FirstConnectionError)) {
                            String s = "'" + ex.Message + "' when accessing delete-message.php. PLEASE TRY AGAIN.";
                            MainActivity.FirstConnectionError = s;

                            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(MainActivity.CurrentInstance);
                            dialog.SetTitle("Information");
                            dialog.SetMessage(s);
                            dialog.SetPositiveButton("Ok", (sender, args) => { });
                            dialog.SetCancelable(false);
                            dialog.Show();
                        }
                    }
                    continue;
                }

                break;
            }

            return res;
        }
    }
}
