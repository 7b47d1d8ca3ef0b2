/*
 * Holds one displayed entry: heading, date, content, initials, type, an optional id and the
 * colours used to draw it.
 */
using Xamarin.Forms;
using System;

namespace Bravatec.Xamarin.Shell
{
    public class AuthActivity
    {
        public string EntryHeading;
        public DateTime EntryDate;
        public long Create_Id;
        public EntryType Type;
        public string EntryContent;
        public string EntryInitials;
        public int? EntryId;
        public bool NewPost = false;
        public Color BGColour;
        public Color HeaderColour;
    }
}
