using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A news item: its headline, text content (lines as Runs with LineBreaks) or media, and caption. GlobalNews 1 goes
    /// to everyone of the account; Active 0 is a media item still uploading. NewsMediaUrl is its uploaded media.
    /// </summary>
    public class News_View
    {
        public int NewsId { get; set; }
        public int MultiId { get; set; }
        public int CreateId { get; set; }
        public DateTime CreateDate { get; set; }
        public string NewsTitle { get; set; }
        public string NewsType { get; set; }
        public string NewsContent { get; set; }
        public string NewsMediaUrl { get; set; }
        public string Caption { get; set; }
        public int Active { get; set; }
        public int AllowComments { get; set; }
        public int GlobalNews { get; set; }
    }

    public class CreateNewsResult
    {
        public int NewsId { get; set; }
        public int TotalRecipients { get; set; }
    }

    /// <summary>
    /// Whom a news item goes to: a User, Position, Site or Division by its id, or MyStaff (Id 0: all the poster's staff).
    /// </summary>
    public class Recipient
    {
        public string Type { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
