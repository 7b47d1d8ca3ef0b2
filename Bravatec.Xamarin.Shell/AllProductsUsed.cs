namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Holds one product record as plain settable properties, with no validation, conversion or
    /// behaviour, so any caller can change any value after creation.
    /// </summary>
    public class AllProductsUsed
    {
        public int ProductId
        {
            set;
            get;
        }
        public int CustomCourseId
        {
            set;
            get;
        }
        public string Title
        {
            set;
            get;
        }
        public string Description
        {
            set;
            get;
        }
        public string Colour
        {
            set;
            get;
        }
        public string IconUrl
        {
            set;
            get;
        }
        public string ImageUrl
        {
            set;
            get;
        }
        /// <summary>
        /// Typed as int rather than bool, so any integer is accepted and nothing here limits it to
        /// particular values.
        /// </summary>
        public int HTML5Live
        {
            set;
            get;
        }
        /// <summary>
        /// Until assigned, this and the other int properties read 0 and the string properties read
        /// null.
        /// </summary>
        public int Active
        {
            set;
            get;
        }
        public string ScormLaunchUrl
        {
            set;
            get;
        }
        public string Category
        {
            set;
            get;
        }
    }
}
