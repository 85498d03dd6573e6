// Stand-in for ZalnoviaNotifications (the maker's SDK: local and push notifications): the game only creates it; it schedules and shows nothing.
/// <summary>
/// The notification service of a device that shows no notifications.
/// </summary>
public class ZalnoviaNotifications : ZalnoviaService<ZalnoviaNotifications>
{
}
