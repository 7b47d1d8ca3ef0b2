/*
 * Plain data shapes for pathway groups, folders, items, icons and categories, plus product,
 * course, event, authorisation and link rows. None has behaviour, so each is filled property by
 * property. Properties typed int? or decimal? can be null. Unset properties keep their defaults:
 * 0, false, null, or DateTime.MinValue for Create_Date.
 */
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    public class GetPathwayResult
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    public class PathwayGroup
    {
        public int Pathway_Group_Id { get; set; }
        public string Description { get; set; }
        public bool Is_Member { get; set; }
    }

    public class PathwayFolder
    {
        /// <summary>
        /// Both ids are nullable, so a folder can exist without an Id or a parent; test HasValue
        /// rather than comparing with 0.
        /// </summary>
        public int? Id { get; set; }
        public int? Parent_Id { get; set; }
        public int Pathway_Group_Id { get; set; }
        public string Description { get; set; }
    }

    public class PathwayIcon
    {
        public int Id { get; set; }
        public string Icon { get; set; }
    }

    /// <summary>
    /// An item of a pathway folder; Action says what it opens, Action_Data which one.
    /// </summary>
    public class PathwayItem
    {
        public int Id { get; set; }
        public int Pathway_Group_Id { get; set; }
        /// <summary>
        /// Parent_Id and Category_Id may be null, while Pathway_Group_Id is a plain int that is 0
        /// when never set.
        /// </summary>
        public int? Parent_Id { get; set; }
        public int? Category_Id { get; set; }
        public string Action { get; set; }
        public string AlternativeAction { get; set; }
        public string Action_Data { get; set; }
        public string Description { get; set; }
        public bool ItemComplete { get; set; }
    }

    public class PathwayCategory
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    public class GetMultiUserResourcesViewedResult
    {
        public int ResourceId { get; set; }
    }

    public class MultiUsersValidUsers_Employees_View
    {
        public int ProductId { get; set; }
        public string CurrentStatus { get; set; }
        public decimal PercentageComplete { get; set; }
    }

    public class MultiUsersValidCustomCourses_View
    {
        public int CustomCoursesId { get; set; }
        public string CurrentStatus { get; set; }
        /// <summary>
        /// This is nullable, unlike the decimal of MultiUsersValidUsers_Employees_View, so null
        /// must be handled before the value is copied or compared.
        /// </summary>
        public decimal? PercentageComplete { get; set; }
    }

    public class ValidProduct
    {
        public int ProductId { get; set; }
        public int CustomCourseId { get; set; }
        public string CurrentStatus { get; set; }
        /// <summary>
        /// This is an int, whereas both view classes hold decimal; an explicit cast drops the
        /// fraction toward zero, so 66.7m becomes 66.
        /// </summary>
        public int PercentageComplete { get; set; }
    }

    public class EventConfig
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    public class CreateEventCoursesNamesResult
    {
        public int EventCourseId { get; set; }
        public string Description { get; set; }
    }

    public class AuthorisationsAssign_View
    {
        public int AuthorisationAssignId { get; set; }
        public int AuthorisationId { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A link between two configured objects.
    /// </summary>
    public class GenericLink
    {
        public int Id { get; set; }
        public int Object_Id { get; set; }
        public int Object_Generic_Configuration_Table_Id { get; set; }
        public int Generic_Configuration_Key_Id { get; set; }
        public int Link_Id { get; set; }
        public int Link_Generic_Configuration_Table_Id { get; set; }
        public string Link_Description { get; set; }
        public string Link_Additional { get; set; }
        public int Create_Id { get; set; }
        /// <summary>
        /// It is fully qualified because the file imports only System.Collections.Generic; an unset
        /// value is DateTime.MinValue, not null.
        /// </summary>
        public System.DateTime Create_Date { get; set; }
        public int Assign_Id { get; set; }
        public int Assigned_Id { get; set; }
    }
}
