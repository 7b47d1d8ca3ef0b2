namespace Bravatec.Xamarin.Shell.Droid
{
    /// <summary>
    /// The push settings of the app: the sender id and the notification hub it registers with.
    /// </summary>
    public static class Constants
    {
        public static string SenderID { get; set; }
        public static string NotificationHubPath { get; set; }
        public static string ConnectionString { get; set; }
    }
}
