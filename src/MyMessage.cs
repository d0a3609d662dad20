namespace AndroidNotification
{
    /// <summary>
    /// A message of a group; MemberId is the sender's phone number.
    /// </summary>
    public class MyMessage : MyBaseEntity
    {
        public long MessageId { get; set; }

        public long ParentMessageId { get; set; }

        public string GroupId { get; set; }

        public string GroupName { get; set; }

        public string OwnerName { get; set; }

        public string OwnerPhoneNo { get; set; }

        public string Content { get; set; }

        public string CreationTime { get; set; }

        public string MemberId { get; set; }

        public string MemberName { get; set; }
    }
}
