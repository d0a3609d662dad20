namespace AndroidNotification
{
    public class MyMember : MyBaseEntity
    {
        public string PhoneNo { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 1 for Android, 0 for any other system.
        /// </summary>
        public int OS { get; set; }
    }
}
