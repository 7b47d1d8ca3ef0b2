namespace Bravatec.Core.Models
{
    /// <summary>
    /// The base of the search results and records; it adds nothing to NotifyChangedProperty.
    /// </summary>
    public class Base : NotifyChangedProperty
    {
    }
}
