/*
 * Exercises OnlineDataManager's calls against the in-memory server, whose address Host reads from
 * SERVER_ADDRESS. Every test shares that one server, so each uses its own owner phone number, and
 * lists that filter by owner hold only that test's groups. The tests check the "OK" and "Unknown
 * ..." replies, the messages given for empty fields without any request, and the retries and
 * single report when no server answers. The last test points the app at a closed port and puts the
 * address back in its finally block.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace AndroidNotification
{
    public class ServerTests
    {
        /// <summary>
        /// Touching Host.App runs Host's static constructor, which starts the app and sets the
        /// server address the calls below use.
        /// </summary>
        private readonly MainActivity app = Host.App;

        /// <summary>
        /// Adds a group whose owner, Olga, is also its first member, and gives its id.
        /// </summary>
        private static string AddGroup(string ownerPhoneNo) => Host.AddGroup(ownerPhoneNo, "Olga", ownerPhoneNo);

        [Fact]
        public void GroupsAreListedRenamedAndDeleted()
        {
            // The owner number 5145550200 is used by no other test, which is what lets
            // Assert.Single below find exactly this group.
            string groupId = AddGroup("5145550200");

            MyGroup group = Assert.Single(OnlineDataManager.GetGroupList("5145550200").Cast<MyGroup>());
            Assert.Matches("^[0-9]+$", group.GroupId);
            Assert.Equal("Family", group.GroupName);
            Assert.Equal("Olga", group.OwnerName);
            Assert.Equal("5145550200", group.OwnerPhoneNo);

            // The name is sent with spaces but listed without them; the server stores the name as
            // sent, so the trimming is expected of OnlineDataManager.
            Assert.Equal("OK", OnlineDataManager.ChangeGroupName(" Cousins ", groupId));
            Assert.Equal("Cousins", Assert.Single(OnlineDataManager.GetGroupList("5145550200").Cast<MyGroup>()).GroupName);

            Assert.Equal("OK", OnlineDataManager.DeleteGroup(groupId));
            Assert.Empty(OnlineDataManager.GetGroupList("5145550200"));
            // A second delete finds no group with that id, so the server answers "Unknown group."
            // instead of "OK".
            Assert.Equal("Unknown group.", OnlineDataManager.DeleteGroup(groupId));
            Assert.Equal("Unknown group.", OnlineDataManager.ChangeGroupName("Cousins", groupId));
        }

        [Fact]
        public void MembersAreAddedRenamedAndDeletedWithNotices()
        {
            string groupId = AddGroup("5145550300");

            // Bob joins with os 0, while the helper added the owner with os 1, which the next
            // asserts tell apart.
            Assert.Equal("OK", OnlineDataManager.AddMember(groupId, "Bob", "5145550301", 0));
            MyMember bob = OnlineDataManager.GetMembers(groupId).Cast<MyMember>().Single(m => m.PhoneNo == "5145550301");
            Assert.Equal("Bob", bob.Name);
            Assert.Equal(0, bob.OS);
            Assert.Equal(1, OnlineDataManager.GetMembers(groupId).Cast<MyMember>().Single(m => m.PhoneNo == "5145550300").OS);
            // Posting the add notice puts a message in the group, checked with the delete notice
            // further down.
            Assert.Equal("OK", OnlineDataManager.PostAddMemberOperation(groupId, "5145550301", "Bob"));

            Assert.Equal("OK", OnlineDataManager.UpdateMemberName("Robert", "5145550301"));
            Assert.Equal("Robert", OnlineDataManager.GetMemberName("5145550301"));

            Assert.Equal("OK", OnlineDataManager.DeleteGroupMember(groupId, "5145550301"));
            Assert.DoesNotContain(OnlineDataManager.GetMembers(groupId).Cast<MyMember>(), m => m.PhoneNo == "5145550301");
            Assert.Equal("OK", OnlineDataManager.PostDeleteMemberOperation(groupId, "5145550301", "Robert"));

            // The notices carry the name passed to each call, Bob then Robert, with the phone
            // number written as 514-555-0301, oldest first.
            Assert.Equal(
                new[] { "Bob (514-555-0301) has been added.", "Robert (514-555-0301) has been deleted." },
                OnlineDataManager.GetMessages(groupId).Cast<MyMessage>().Select(m => m.Content));

            // The member is already gone, so the server's RemoveAll removes none and its
            // KeyNotFoundException becomes the "Unknown member." reply.
            Assert.Equal("Unknown member.", OnlineDataManager.DeleteGroupMember(groupId, "5145550301"));
            Assert.Equal("Unknown member.", OnlineDataManager.UpdateMemberName("Nobody", "5145550399"));
            // A number the server never saw has no stored name and gives an empty string.
            Assert.Equal(string.Empty, OnlineDataManager.GetMemberName("5145550399"));
            // The server numbers groups from 1 upward, so group "0" never exists.
            Assert.Equal("Unknown group.", OnlineDataManager.AddMember("0", "Bob", "5145550301", 1));
        }

        [Fact]
        public void MessagesAndRepliesAreListedBothWaysAndDeleted()
        {
            string groupId = AddGroup("5145550400");

            Assert.Equal("OK", OnlineDataManager.AddNewMessage(groupId, "5145550400", "First"));
            // GetMaxMessageId gives the id just added, because tests run one at a time and nothing
            // else posts in between.
            long firstId = OnlineDataManager.GetMaxMessageId();
            Assert.Equal("OK", OnlineDataManager.AddReplyMessage(groupId, firstId, "5145550400", "Reply"));
            long replyId = OnlineDataManager.GetMaxMessageId();
            Assert.True(replyId > firstId);

            MyMessage[] messages = OnlineDataManager.GetMessages(groupId).Cast<MyMessage>().ToArray();
            Assert.Equal(new[] { firstId, replyId }, messages.Select(m => m.MessageId));
            Assert.Equal(new[] { "First", "Reply" }, messages.Select(m => m.Content));
            Assert.Equal(firstId, messages[1].ParentMessageId);
            Assert.Equal(groupId, messages[1].GroupId);
            Assert.Equal("Family", messages[1].GroupName);
            Assert.Equal("Olga", messages[1].OwnerName);
            Assert.Equal("5145550400", messages[1].OwnerPhoneNo);
            Assert.Equal("5145550400", messages[1].MemberId);
            // The sender is the owner, whom the helper also added as the member Olga, so both
            // names are Olga.
            Assert.Equal("Olga", messages[1].MemberName);
            // The server keeps creationTime as it receives it, so this format is the one
            // OnlineDataManager sends.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", messages[1].CreationTime);

            // The notification list holds the same messages, newest first.
            Assert.Equal(new[] { replyId, firstId }, OnlineDataManager.GetMessagesNotification(groupId).Cast<MyMessage>().Select(m => m.MessageId));

            Assert.Equal("OK", OnlineDataManager.DeleteMessage(replyId));
            Assert.Equal(firstId, Assert.Single(OnlineDataManager.GetMessages(groupId).Cast<MyMessage>()).MessageId);
            Assert.Equal("Unknown message.", OnlineDataManager.DeleteMessage(replyId));
            // A reply to a deleted message is refused because the server looks for the parent in
            // the same group first.
            Assert.Equal("Unknown message.", OnlineDataManager.AddReplyMessage(groupId, replyId, "5145550400", "Reply"));
            Assert.Equal("Unknown group.", OnlineDataManager.AddNewMessage("0", "5145550400", "First"));
        }

        [Fact]
        public void EmptyFieldsGiveTheirMessageWithoutARequest()
        {
            // Every request prints an "Accessing" line, so its absence shows that none of the
            // empty-field calls reached the server.
            Assert.DoesNotContain("Accessing", Host.Capture(EmptyFieldsGiveTheirMessage));
        }

        private static void EmptyFieldsGiveTheirMessage()
        {
            // A name made only of spaces counts as empty.
            Assert.Equal("The group name is required.", OnlineDataManager.AddGroup(" ", "5145550100"));
            Assert.Equal("The group owner's phone number is required.", OnlineDataManager.AddGroup("Family", ""));
            Assert.Equal("The group name is required.", OnlineDataManager.ChangeGroupName("", "1"));
            Assert.Equal("The group id is required.", OnlineDataManager.ChangeGroupName("Family", " "));
            Assert.Equal("The group id is required.", OnlineDataManager.AddMember("", "Bob", "5145550301", 1));
            Assert.Equal("The member name is required.", OnlineDataManager.AddMember("1", "", "5145550301", 1));
            Assert.Equal("The member phone number is required.", OnlineDataManager.AddMember("1", "Bob", "", 1));
            Assert.Equal("The member name is required.", OnlineDataManager.UpdateMemberName("", "5145550301"));
            Assert.Equal("The member phone number is required.", OnlineDataManager.UpdateMemberName("Bob", ""));
            Assert.Equal("The group id is required.", OnlineDataManager.AddNewMessage("", "5145550301", "Hi"));
            Assert.Equal("The message is required.", OnlineDataManager.AddNewMessage("1", "5145550301", " "));
            Assert.Equal("The member phone number is required.", OnlineDataManager.AddNewMessage("1", "", "Hi"));
            // An id of 0 counts as missing for both a parent message and a message to delete.
            Assert.Equal("The parent message id is required.", OnlineDataManager.AddReplyMessage("1", 0, "5145550301", "Hi"));
            Assert.Equal("The group id is required.", OnlineDataManager.DeleteGroup(""));
            Assert.Equal("The member id is required.", OnlineDataManager.DeleteGroupMember("1", ""));
            Assert.Equal("The message id is required.", OnlineDataManager.DeleteMessage(0));
            // Empty keys give empty lists and an empty name rather than a message.
            Assert.Empty(OnlineDataManager.GetGroupList(""));
            Assert.Empty(OnlineDataManager.GetMembers(""));
            Assert.Empty(OnlineDataManager.GetMessages(""));
            Assert.Equal(string.Empty, OnlineDataManager.GetMemberName(""));
        }

        [Fact]
        public void UnreachableServerIsTriedThriceAndReportedOnce()
        {
            // Port 0 lets the system pick a free port; stopping the listener right away leaves
            // that port with nothing listening, so connections are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Cleared so that the error checked below can only come from this test's calls.
            MainActivity.FirstConnectionError = string.Empty;
            // Every call goes to the closed port until the finally block restores the address.
            SettingManager.ServerAddress = "localhost:" + closedPort;

            try
            {
                string added = null;
                string name = null;
                string output = Host.Capture(() =>
                {
                    added = OnlineDataManager.AddGroup("Family", "5145550100");
                    name = OnlineDataManager.GetMemberName("5145550100");
                });

                Assert.Equal(3, Regex.Matches(output, "Accessing https://localhost:" + closedPort + "/wp/wp-content/plugins/add-group.php").Count);
                Assert.NotEqual("OK", added);
                // The second call fails too and gives the same text, yet only one dialog is
                // printed across both calls.
                Assert.Equal(added, name);
                Assert.Contains(added, output);
                Assert.Single(Regex.Matches(output, "Dialog Information: "));
                // The first error is kept with the endpoint it came from, quoted and followed by
                // PLEASE TRY AGAIN.
                Assert.Equal("'" + added + "' when accessing add-group.php. PLEASE TRY AGAIN.", MainActivity.FirstConnectionError);
            }
            finally
            {
                // Restored in finally so that later tests reach the server even when an assert
                // here fails.
                SettingManager.ServerAddress = Host.ServerAddress;
                MainActivity.FirstConnectionError = string.Empty;
            }
        }
    }
}
