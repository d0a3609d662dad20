/*
 * One group's id and name, with its owner's name and phone number.
 */
namespace AndroidNotification
{
    public class MyGroup : MyBaseEntity
    {
        public string GroupId { get; set; }

        public string GroupName { get; set; }

        public string OwnerName { get; set; }

        public string OwnerPhoneNo { get; set; }
    }
}
