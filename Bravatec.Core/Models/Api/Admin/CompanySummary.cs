namespace Bravatec.Core.Models.Api.Admin
{
    /// <summary>
    /// The base of SiteSummary.
    /// </summary>
    public class CompanySummary : Base
    {
    }

    /// <summary>
    /// The base of SiteDetail; a detail carries the summary too.
    /// </summary>
    public class CompanyDetail : CompanySummary
    {
    }
}
