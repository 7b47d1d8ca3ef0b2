namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The kinds of entry in a checklist item's activity.
    /// </summary>
    public enum EntryType
    {
        Authorisation,
        Comment,
        Evidence,
        Status
    }
}
