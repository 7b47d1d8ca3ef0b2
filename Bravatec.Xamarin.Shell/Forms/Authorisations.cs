using System;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A checklist item of the account.
    /// </summary>
    public class Authorisations
    {
        public int AuthorisationId { get; set; }
        public DateTime? Due_Date { get; set; }
    }

    /// <summary>
    /// A checklist group (folder); a group with no parent has ParentGroupId 0.
    /// </summary>
    public class AuthorisationGroups
    {
        public decimal AuthorisationGroupId { get; set; }
        public decimal ParentGroupId { get; set; }
        public string Description { get; set; }
        public int Expired { get; set; }
        public int? DisplayOrder { get; set; }

        public int GetAuthorisationGroupIdAsInt()
        {
            return (int)AuthorisationGroupId;
        }
    }

    /// <summary>
    /// A checklist item assigned to a multi user, with its sign-offs.
    /// </summary>
    public class AuthorisationAssignV2
    {
        public int AuthorisationAssignId { get; set; }
        public int MultiUserAuthorisationAssignId { get; set; }
        public int AuthorisationId { get; set; }
        public int AuthorisationGroupID { get; set; }
        public decimal MultiUserId { get; set; }
        public string Description { get; set; }
        public int? Allowcomments { get; set; }
        public bool Manager_Only { get; set; }
        public int? ShowNAOption { get; set; }
        public int? NA { get; set; }
        public DateTime? NADate { get; set; }
        public DateTime? SelfAuthDate { get; set; }
        public DateTime? AuthorisedDate { get; set; }
        public int? AuthorisedById { get; set; }
        public string Authoriser_Full_Name { get; set; }
        public DateTime? Start_Date { get; set; }
        public Authorisations Authorisation { get; set; } = new Authorisations();
        public AuthorisationAssign authorisationAssign { get; set; } = new AuthorisationAssign();
        public string AuthorisationGroup { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? DueTime { get; set; }
        public int? AuthDisplayOrder { get; set; }
        public int? GroupDisplayOrder { get; set; }
        public bool SignedOffTickAll { get; set; }
        public bool bRemove { get; set; }
    }

    /// <summary>
    /// The configuration of the checklist item an assignment is of.
    /// </summary>
    public class AuthorisationAssign
    {
        public Generic_Configuration Auth { get; set; }
    }

    /// <summary>
    /// A comment on an assigned checklist item; Comment holds non-ASCII characters as \uXXXX.
    /// </summary>
    public class AuthorisationAssignComment
    {
        public int Id { get; set; }
        public int AuthorisationAssignId { get; set; }
        public string Comment { get; set; }
        public bool Archived { get; set; }
        public int Create_Id { get; set; }
        public DateTime Create_Date { get; set; }
        public string Firstname { get; set; }
        public string Surname { get; set; }
    }

    /// <summary>
    /// A team member with his checklist counts.
    /// </summary>
    public class MultiUserAuthsSummary
    {
        public int MultiUserId { get; set; }
        public string Firstname { get; set; }
        public string Surname { get; set; }
        public AuthorisationAssignToolCount aat_Count { get; set; }
    }

    public class AuthorisationAssignToolCount
    {
        public int MultiUserId { get; set; }
        public int Number_of_outstanding_authorisation_assigns { get; set; }
        public int Number_of_authorisations_Assigned { get; set; }
    }

    /// <summary>
    /// An object that waits on another (table 88: a pathway item) being complete.
    /// </summary>
    public class Generic_Dependency
    {
        public int? Object_Id { get; set; }
        public int Dependency_Generic_Configuration_Table_Id { get; set; }
        public int Dependency_Value { get; set; }
    }

    public class Generic_Permission
    {
    }

    public class AddedBage
    {
    }

    public static class ObjectExtentions
    {
        /// <summary>
        /// Whether the value is one of the values given.
        /// </summary>
        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }
    }

    /// <summary>
    /// A date the user picks; DateChangedFunc is told each new value.
    /// </summary>
    public class DateTimePicker : ContentView
    {
        private readonly DatePicker _date = new DatePicker();

        public DateTimePicker()
        {
            Content = _date;
            _date.DateSelected += (s, e) => DateChangedFunc?.Invoke(e.NewDate);
        }

        public Action<DateTime> DateChangedFunc { get; set; }

        public void SetDateTimeValue(DateTime value)
        {
            _date.Date = value;
        }
    }

    /// <summary>
    /// A list row that shows one item of type T.
    /// </summary>
    public class DefaultListViewCell_New<T> : ViewCell
    {
    }

    /// <summary>
    /// A stack of the texts of a checklist row.
    /// </summary>
    public class StackLayoutExtended : StackLayout
    {
    }
}
