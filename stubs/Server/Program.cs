// Stand-in for the group-messaging server: the PHP endpoints that OnlineDataManager calls, with
// their data kept in memory.
namespace AndroidNotification
{
    public class Program
    {
        private class Group
        {
            public long Id;
            public string Name;
            public string OwnerPhoneNo;
        }

        private class Member
        {
            public Group Group;
            public string PhoneNo;
            public int OS;
        }

        private class Message
        {
            public long Id;
            public long ParentId;
            public Group Group;
            public string PhoneNo;
            public string Content;
            public string CreationTime;
        }

        private static readonly object data = new object();
        private static readonly List<Group> groups = new List<Group>();
        private static readonly List<Member> members = new List<Member>();
        private static readonly List<Message> messages = new List<Message>();

        /// <summary>
        /// Members' names by phone number, the same in every group.
        /// </summary>
        private static readonly Dictionary<string, string> names = new Dictionary<string, string>();

        private static long lastGroupId;
        private static long lastMessageId;

        public static void Main(string[] args)
        {
            WebApplication app = WebApplication.Create(args);

            Map(app, "get-group-list", query => groups
                .Where(g => g.OwnerPhoneNo == query["phoneNo"] || members.Any(m => m.Group == g && m.PhoneNo == query["phoneNo"]))
                .Select(g => new { groupName = g.Name, ownerName = NameOf(g.OwnerPhoneNo), ownerPhoneNo = g.OwnerPhoneNo, groupId = g.Id })
                .ToList());

            Map(app, "add-group", query =>
            {
                groups.Add(new Group { Id = ++lastGroupId, Name = query["groupName"], OwnerPhoneNo = query["ownerPhoneNo"] });
                return "OK";
            });

            Map(app, "change-group-name", query => WithGroup(query, g => g.Name = query["groupName"]));

            Map(app, "add-member", query => WithGroup(query, g =>
            {
                names[query["memberPhoneNo"]] = query["memberName"];
                members.RemoveAll(m => m.Group == g && m.PhoneNo == query["memberPhoneNo"]);
                members.Add(new Member { Group = g, PhoneNo = query["memberPhoneNo"], OS = int.Parse(query["os"]) });
            }));

            Map(app, "update-member-name", query =>
            {
                if (!names.ContainsKey(query["memberPhoneNo"]))
                {
                    return "Unknown member.";
                }

                names[query["memberPhoneNo"]] = query["memberName"];
                return "OK";
            });

            Map(app, "get-member-name", query => NameOf(query["phoneNo"]));

            Map(app, "get-members", query => members
                .Where(m => m.Group.Id.ToString() == query["groupId"])
                .Select(m => new { phoneNo = m.PhoneNo, name = NameOf(m.PhoneNo), os = m.OS })
                .ToList());

            Map(app, "delete-group-member", query => WithGroup(query, g =>
            {
                if (members.RemoveAll(m => m.Group == g && m.PhoneNo == query["memberId"]) == 0)
                {
                    throw new KeyNotFoundException("Unknown member.");
                }
            }));

            Map(app, "delete-group", query => WithGroup(query, g =>
            {
                groups.Remove(g);
                members.RemoveAll(m => m.Group == g);
                messages.RemoveAll(m => m.Group == g);
            }));

            Map(app, "add-new-message", query => WithGroup(query, g => AddMessage(query, g, 0)));

            Map(app, "add-reply-message", query => WithGroup(query, g =>
            {
                if (!messages.Any(m => m.Group == g && m.Id.ToString() == query["parentMessageId"]))
                {
                    throw new KeyNotFoundException("Unknown message.");
                }

                AddMessage(query, g, long.Parse(query["parentMessageId"]));
            }));

            Map(app, "get-messages", query => MessagesOf(query).ToList());

            Map(app, "get-messages-notification", query => MessagesOf(query).Reverse().ToList());

            Map(app, "get-last-message-id", query => messages.Select(m => m.Id).DefaultIfEmpty(0).Max().ToString());

            Map(app, "delete-message", query => messages.RemoveAll(m => m.Id.ToString() == query["messageId"]) == 0 ? "Unknown message." : "OK");

            app.Run();
        }

        /// <summary>
        /// Answers GET /wp/wp-content/plugins/NAME.php with the reply made from its query, a text
        /// as it is and a list as JSON, one request at a time.
        /// </summary>
        private static void Map(WebApplication app, string name, Func<IQueryCollection, object> reply)
        {
            app.MapGet($"/wp/wp-content/plugins/{name}.php", (HttpRequest request) =>
            {
                lock (data)
                {
                    object result = reply(request.Query);
                    return result is string text ? Results.Text(text) : Results.Json(result);
                }
            });
        }

        /// <summary>
        /// Changes the group that groupId names and replies OK, or says what is unknown.
        /// </summary>
        private static string WithGroup(IQueryCollection query, Action<Group> change)
        {
            Group group = groups.FirstOrDefault(g => g.Id.ToString() == query["groupId"]);

            if (group == null)
            {
                return "Unknown group.";
            }

            try
            {
                change(group);
            }
            catch (KeyNotFoundException ex)
            {
                return ex.Message;
            }

            return "OK";
        }

        private static void AddMessage(IQueryCollection query, Group group, long parentId)
        {
            messages.Add(new Message
            {
                Id = ++lastMessageId,
                ParentId = parentId,
                Group = group,
                PhoneNo = query["memberPhoneNo"],
                Content = query["content"],
                CreationTime = query["creationTime"],
            });
        }

        /// <summary>
        /// A group's messages, oldest first.
        /// </summary>
        private static IEnumerable<object> MessagesOf(IQueryCollection query)
        {
            return messages
                .Where(m => m.Group.Id.ToString() == query["groupId"])
                .Select(m => new
                {
                    messageId = m.Id,
                    parentMessageId = m.ParentId,
                    groupId = m.Group.Id,
                    groupName = m.Group.Name,
                    ownerName = NameOf(m.Group.OwnerPhoneNo),
                    ownerPhoneNo = m.Group.OwnerPhoneNo,
                    content = m.Content,
                    creationTime = m.CreationTime,
                    memberId = m.PhoneNo,
                    memberName = NameOf(m.PhoneNo),
                });
        }

        private static string NameOf(string phoneNo)
        {
            return names.TryGetValue(phoneNo, out string name) ? name : string.Empty;
        }
    }
}
