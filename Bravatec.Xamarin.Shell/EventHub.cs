namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The activity types the app records.
    /// </summary>
    public static class EventHub
    {
        public static int ButtonClickId { get; } = 1;
    }
}
