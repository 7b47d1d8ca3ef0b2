namespace Bravatec.Core.Models.Api
{
    /// <summary>
    /// One page of an API list.
    /// </summary>
    public class PagedResult
    {
    }
}
