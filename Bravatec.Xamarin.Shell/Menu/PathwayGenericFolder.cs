using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    /// <summary>
    /// A menu of a pathway's folders: each tile opens the items of its folder.
    /// </summary>
    public class PathwayGenericFolder : MenuData
    {
        public PathwayGenericFolder(DataManager dm, GetPathwayResult pathway, List<PathwayFolder> l_Folders, List<PathwayGroup> l_Groups, List<string> l_ActionTypes)
        {
            RenderOnCreation = true;
            foreach (var folder in l_Folders)
            {
                var group = l_Groups.FirstOrDefault(g => g.Pathway_Group_Id == folder.Pathway_Group_Id) ?? l_Groups.FirstOrDefault();
                var tile = new MenuTile { Title = folder.Description };
                tile.Clicked.Add((s, e) => Application.Current.MainPage.Navigation.PushAsync(new PathwayCarousel(dm, folder, group)));
                Tiles.Add(tile);
            }
        }
    }

    /// <summary>
    /// A menu of the categories of a pathway folder's items: each tile opens the folder's items.
    /// </summary>
    public class PathwayCategoryMenu : MenuData
    {
        public PathwayCategoryMenu(DataManager dm, List<PathwayCategory> l_Categories, PathwayFolder folder, PathwayGroup group)
        {
            RenderOnCreation = true;
            foreach (var category in l_Categories)
            {
                var tile = new MenuTile { Title = category.Description };
                tile.Clicked.Add((s, e) => Application.Current.MainPage.Navigation.PushAsync(new PathwayCarousel(dm, folder, group, category.Id)));
                Tiles.Add(tile);
            }
        }
    }

    /// <summary>
    /// The items of a pathway folder, optionally of one category, each marked when the user has completed it.
    /// </summary>
    public class PathwayCarousel : ContentPage
    {
        public PathwayCarousel(DataManager dm, PathwayFolder folder, PathwayGroup group, int? i_CategoryId = null)
        {
            Title = folder.Description;
            var items = dm.l_PathwayItems.Where(i => i.Parent_Id == folder.Id && (i_CategoryId == null || i.Category_Id == i_CategoryId));
            Content = new ListView { ItemsSource = items.Select(i => (i.ItemComplete ? "✓ " : "") + i.Description + " (" + (i.AlternativeAction ?? i.Action) + ")").ToList() };
        }
    }
}
