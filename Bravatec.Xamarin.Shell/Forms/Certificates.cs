using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A course the account uses, with its icon and image.
    /// </summary>
    public class ProductsUsed
    {
        public int ProductId { get; set; }
        public int CustomCourseId { get; set; }
        public string Title { get; set; }
        public string IconUrl { get; set; }
        public string ImageUrl { get; set; }
        public bool Active { get; set; }
    }

    public class Events_View
    {
        public int EventCourseId { get; set; }
        public string CourseName { get; set; }
    }

    /// <summary>
    /// A pass of a course, custom course or event by a multi user; FakedPass 1 means it was passed elsewhere.
    /// </summary>
    public class GetMultiUserPassDatesResult
    {
        public int MultiUserId { get; set; }
        public int ProductId { get; set; }
        public int CustomCourseId { get; set; }
        public int EventCourseId { get; set; }
        public DateTime PassDate { get; set; }
        public int FakedPass { get; set; }
        public int? CertId { get; set; }
    }

    public class GetSingleUserPassDatesResult
    {
        public int SingleId { get; set; }
        public int ProductId { get; set; }
        public DateTime PassDate { get; set; }
    }

    public class OnlineCertificatesConfigResult
    {
        public int ProductId { get; set; }
    }

    public class CheckCourseHasOnlineCertificateResult
    {
        public int HasOnlineCertificate { get; set; }
    }

    public class MultiUserSummary
    {
        public int MultiUserId { get; set; }
        public int MultiId { get; set; }
        public string Title { get; set; }
        public string Firstname { get; set; }
        public string Surname { get; set; }
        public int? VirtualUser { get; set; }
        public string FullName { get; set; }
    }

    /// <summary>
    /// An object of a table, as the service's object lists take it.
    /// </summary>
    public class Object_Type_Id
    {
        public string __type { get; set; }
        public int Object_Id { get; set; }
        public int Type_Id { get; set; }
    }

    public enum FOUNDATION_TABLE
    {
        PRODUCTS = 1
    }

    public enum FoundationActivityTypes
    {
        CERTS_COURSES_SEARCH_TEXT = 1
    }

    /// <summary>
    /// The platform's loading overlay.
    /// </summary>
    public interface ILoadingOverlayControl
    {
        void ShowOverlay();
        void HideOverlay();
        bool IsOverlayVisible();
        void ChangeOverlayText(string text);
    }

    public interface IShareable
    {
        void OpenShareIntent(string url);
    }
}
