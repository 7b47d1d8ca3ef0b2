using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A resource (document, image, video or link) of the account's bookshelf; FileName is a stored file's name or a
    /// web address.
    /// </summary>
    public class Resources
    {
        public int ResourceId { get; set; }
        public int MultiId { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public string ResourceType { get; set; }
        public string Category { get; set; }
        public int? ResourceCategoryId { get; set; }
        public int? DisplayOrder { get; set; }
        public bool Active { get; set; }
        public bool DefaultMedia { get; set; }
        public int? ThumbnailResourceId { get; set; }
        public int? ReviewMonths { get; set; }
        public DateTime? AmendDate { get; set; }
    }
}
