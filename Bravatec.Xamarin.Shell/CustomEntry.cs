/*
 * Subclasses the Xamarin.Forms Entry text input without adding any members, so it behaves like a
 * plain Entry.
 */
using Bravatec.Xamarin.Forms.ViewModels;

using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
        }
    }
}
