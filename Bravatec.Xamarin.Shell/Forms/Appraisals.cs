using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An appraisal assigned to an employee, with his line manager and manager; archived once ArchivedDate is set.
    /// </summary>
    public class AppraisalAssignView
    {
        public int AppraisalAssignId { get; set; }
        public int AppraisalId { get; set; }
        public string AppraisalTerm { get; set; }
        public string AppraisalStatus { get; set; }
        public int EmployeeMultiUserId { get; set; }
        public string Employee { get; set; }
        public int LineManagerMultiUserId { get; set; }
        public int ManagerMultiUserId { get; set; }
        public DateTime? ArchivedDate { get; set; }
    }

    /// <summary>
    /// A question of an appraisal, which documents can be attached to.
    /// </summary>
    public class AppraisalQuestions
    {
        public int AppraisalQuestionId { get; set; }
    }

    /// <summary>
    /// A document attached to an item (DocumentType "Appraisal": an appraisal assignment or question).
    /// </summary>
    public class Documents
    {
        public int DocumentId { get; set; }
        public int Active { get; set; }
        public string AzureUrl { get; set; }
        public string FileName { get; set; }
        public int CreateId { get; set; }
        public int ItemId { get; set; }
        public string DocumentType { get; set; }
    }
}

namespace Bravatec.Xamarin.Cache
{
    internal class NamespacePlaceholder
    {
    }
}
