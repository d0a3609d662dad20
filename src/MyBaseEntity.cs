namespace AndroidNotification
{
    /// <summary>
    /// Base of the items that the server's lists give: groups, messages and members.
    /// </summary>
    public abstract class MyBaseEntity
    {
    }
}
