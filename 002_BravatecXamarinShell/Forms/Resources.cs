using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A resource of the library: a file stored as {ResourceId}_{FileName}, or a web address in FileName.
    /// </summary>
    public class Resources
    {
        public int ResourceId { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public string ResourceType { get; set; }
        public int? ResourceCategoryId { get; set; }
        public int? MultiId { get; set; }
        public bool? Active { get; set; }
        public DateTime? AmendDate { get; set; }
        public string Category { get; set; }
        public string DefaultMedia { get; set; }
        public int? DisplayOrder { get; set; }
        public int? ReviewMonths { get; set; }
        public int? ThumbnailResourceId { get; set; }
    }
}
