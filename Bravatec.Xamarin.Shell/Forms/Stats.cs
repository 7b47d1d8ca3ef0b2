using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The summary of a manager's team stats: how many are complete or not started, and the most and least accessed course.
    /// </summary>
    public class HPCCNextGenDescendantSummary
    {
        public int PercentCompliant { get; set; }
        public int PercentNotStarted { get; set; }
        public int NotStarted { get; set; }
        public string MostAccessed { get; set; }
        public int MostAccessedProductId { get; set; }
        public string LeastAccessed { get; set; }
        public int LeastAccessedProductId { get; set; }
    }

    /// <summary>
    /// A course of a team member with its status: "-1" complete, "-2" failed, "-3" not started, else in progress.
    /// </summary>
    public class HPCCCombinedDescendantsQuery
    {
        public int MultiUserId { get; set; }
        public string CurrentStatus { get; set; }
    }

    /// <summary>
    /// A team member with his course statuses, as the team stats draw him.
    /// </summary>
    public class ParentHPCCCombinedDescendants
    {
        public int MultiUserId { get; set; }
        public string NameText { get; set; }
        public string Surname { get; set; }
        public string Position { get; set; }
        public string Site { get; set; }
        public int NoOfFailedCourses { get; set; }
        public List<ProductsUsed> l_MultiProducts { get; set; }
        public List<HPCCCombinedDescendantsQuery> l_ProductStatuses { get; set; }
    }
}
