using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The base of the brand's app.
    /// </summary>
    public class App : Application
    {
    }

    /// <summary>
    /// Options offered in an action sheet, each with what it does.
    /// </summary>
    public class ActionSheetDialog
    {
        private readonly List<KeyValuePair<string, Action>> _items = new List<KeyValuePair<string, Action>>();

        public ActionSheetDialog(Options options)
        {
        }

        public void AddItem(string text, Action action)
        {
            _items.Add(new KeyValuePair<string, Action>(text, action));
        }

        /// <summary>
        /// Shows the sheet over the page and, once it has closed, does what the user picked; Cancel does nothing.
        /// </summary>
        public async void Show(Page page)
        {
            string chosen = await page.DisplayActionSheet(null, "Cancel", null, _items.Select(i => i.Key).ToArray());
            Action action = _items.FirstOrDefault(i => i.Key == chosen).Value;
            if (action != null)
            {
                Device.BeginInvokeOnMainThread(action);
            }
        }
    }

    public static class AuthorisationHelper
    {
        /// <summary>
        /// The activity entry of an item's latest evidence file.
        /// </summary>
        public static AuthActivity CreateAuthActivity(AuthorisationAssignV2 aav, Generic_Configuration auth, List<GenericLink> l_Files)
        {
            GenericLink gl_Latest = l_Files.OrderByDescending(f => f.Create_Date).First();
            return new AuthActivity
            {
                EntryDate = gl_Latest.Create_Date,
                Type = EntryType.Evidence,
                EntryContent = gl_Latest.Link_Description,
                EntryHeading = "Evidence uploaded",
                EntryId = gl_Latest.Link_Id,
                Create_Id = gl_Latest.Create_Id,
                BGColour = Color.FromHex("FAFAFB"),
                HeaderColour = Color.Black
            };
        }
    }
}

namespace Bravatec.Xamarin.Shell.Data
{
    /// <summary>
    /// The settings of the running session.
    /// </summary>
    public class DefaultSettings
    {
        public static DataManager Instance => DataManager.GetInstance();
    }
}
