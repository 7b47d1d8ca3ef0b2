/*
 * Shows the library as a scrolling DrawBookshelf. The view first loads every category for the
 * user's MultiId and keeps them in l_Categories. For each category it shows, it fetches that
 * category's resources and redraws from that list: a title, a Back button, buttons for the
 * sub-categories and the resources, or a "Nothing here yet" note. A resource whose FileName is
 * already a web address opens directly. Any other resource first gets its address from
 * GetAzureStorageUrl, and Open then marks it viewed and launches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The library of resources, by category.
    /// </summary>
    public class Bookshelf : ContentPage
    {
        public Bookshelf(DataManager dm, int i_CategoryId = 0, Forms.Menu.Menu menu = null, bool b_FromMenu = false, object o_Parent = null, object o_Category = null)
        {
            Title = "Library";
            // The ScrollView lets a long list of category and resource buttons scroll past the
            // screen.
            Content = new ScrollView { Content = new DrawBookshelf(dm, i_CategoryId, menu) };
        }
    }

    /// <summary>
    /// The library as a view: the shown category's sub-categories to drill into, then its resources, which open
    /// from their stored address (or their own web address) once the view is recorded.
    /// </summary>
    public class DrawBookshelf : ContentView
    {
        private readonly DataManager dataManager;
        private readonly int i_StartCategoryId;
        private readonly StackLayout sl_Shelf = new StackLayout { Padding = 10 };
        /// <summary>
        /// Filled once, when GetResourceCategoriesByMultiId answers; every level is filtered from
        /// this list, so drilling in makes no further category call.
        /// </summary>
        private List<ResourceCategories> l_Categories = new List<ResourceCategories>();

        public DrawBookshelf(DataManager dm, int i_CategoryId, Forms.Menu.Menu menu)
        {
            dataManager = dm;
            i_StartCategoryId = i_CategoryId;
            Content = sl_Shelf;
            // If there is no MultiUser, the MultiId parameter is sent as null.
            dm.DataAccess.CallProcedure(dm.SessionId, "GetResourceCategoriesByMultiId", new List<Param> { new Param("MultiId", dm.MultiUser?.MultiId) }, ar =>
            {
                try
                {
                    l_Categories = dm.DataAccess.GetList<ResourceCategories>(ar);
                    // The first category is shown only after the categories have arrived, because
                    // DrawCategory reads them for the title and the sub-categories.
                    ShowCategory(i_CategoryId);
                }
                catch (Exception ex)
                {
                    dm.GenericFaultHandling(ex);
                }
            });
        }

        private void ShowCategory(int i_CategoryId)
        {
            // Resources are fetched again each time a category is shown, including when Back is
            // tapped.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetResourcesByCategoryId", new List<Param> { new Param("ResourceCategoryId", i_CategoryId) }, ar =>
            {
                try
                {
                    var l_Resources = dataManager.DataAccess.GetList<Resources>(ar);
                    // Drawing is posted to the main thread because it replaces sl_Shelf's
                    // children.
                    Device.BeginInvokeOnMainThread(() => DrawCategory(i_CategoryId, l_Resources));
                }
                catch (Exception ex)
                {
                    dataManager.GenericFaultHandling(ex);
                }
            });
        }

        private void DrawCategory(int i_CategoryId, List<Resources> l_Resources)
        {
            // An id with no matching category, such as 0 for the top level, gives null, so the
            // title reads "Library" and no Back is offered.
            var category = l_Categories.FirstOrDefault(c => c.ResourceCategoryId == i_CategoryId);
            sl_Shelf.Children.Clear();
            sl_Shelf.Children.Add(new Label { Text = category != null ? category.Description : "Library", FontSize = dataManager.Options.LargeTextSize, FontFamily = dataManager.Options.TextFamilyBold, TextColor = dataManager.Options.DarkText });

            // Back appears only below the starting category. For example, if the view starts at 0
            // and shows category 12 with ParentId 5, Back shows 5.
            if (category != null && i_CategoryId != i_StartCategoryId)
            {
                AddButton("< Back", () => ShowCategory(category.ParentId));
            }
            // At id 0 this lists the top categories, whose ParentId is 0.
            foreach (var sub in l_Categories.Where(c => c.ParentId == i_CategoryId))
            {
                AddButton(sub.Description, () => ShowCategory(sub.ResourceCategoryId));
            }
            foreach (var resource in l_Resources)
            {
                AddButton(resource.Description, () => OpenResource(resource));
            }
            // A count of 1 means only the title was added. A level that has a Back button but is
            // otherwise empty therefore shows no note.
            if (sl_Shelf.Children.Count == 1)
            {
                sl_Shelf.Children.Add(new Label { Text = "Nothing here yet", TextColor = dataManager.Options.DarkGrey });
            }
        }

        private void AddButton(string text, System.Action clicked)
        {
            var button = new Button { Text = text, BackgroundColor = dataManager.Options.LightGrey, TextColor = dataManager.Options.DarkText };
            // Each button runs its own closure; the foreach variables sub and resource are
            // captured fresh on every pass, so each button opens its own target.
            button.Clicked += (s, e) => clicked();
            sl_Shelf.Children.Add(button);
        }

        /// <summary>
        /// A stored file's address comes from GetAzureStorageUrl, as Campus search opens one.
        /// </summary>
        private void OpenResource(Resources r)
        {
            if (r.FileName.ToLower().StartsWith("http://", StringComparison.Ordinal) || r.FileName.ToLower().StartsWith("https://", StringComparison.Ordinal))
            {
                Open(r, r.FileName);
                return;
            }
            // The stored name joins the id and the file name. For example, ResourceId 42 with
            // "guide.pdf" asks for "42_guide.pdf" in the "resources" container.
            dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
            {
                new Param("Session", dataManager.SessionId),
                new Param("ContainerName", "resources"),
                new Param("FileName", r.ResourceId + "_" + r.FileName)
            }, ar =>
            {
                try
                {
                    Open(r, dataManager.DataAccess.GetObject<StringResult>(ar).Value);
                }
                catch (Exception ex)
                {
                    dataManager.GenericFaultHandling(ex);
                }
            });
        }

        private void Open(Resources r, string url)
        {
            // The viewed mark is sent without waiting, and the address opens whatever that call
            // returns; its answer goes to MarkResourceViewedCompleted.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "MarkResourceViewed", new List<Param>
            {
                new Param("MultiUserId", dataManager.MultiUser.MultiUserId),
                new Param("ResourceId", r.ResourceId)
            }, dataManager.MarkResourceViewedCompleted);
            Device.BeginInvokeOnMainThread(() => Device.OpenUri(new Uri(url)));
        }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A category of the library; the top ones have ParentId 0.
    /// </summary>
    public class ResourceCategories
    {
        public int ResourceCategoryId { get; set; }
        /// <summary>
        /// Back passes this value to ShowCategory, so from a top category it returns to level 0.
        /// </summary>
        public int ParentId { get; set; }
        public string Description { get; set; }
    }
}
