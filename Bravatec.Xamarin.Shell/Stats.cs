using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The pages of the Stats host.
    /// </summary>
    public enum StatsPage
    {
        MyStats,
        DescStats
    }

    /// <summary>
    /// The stats: the user's own (StatsIndividual) and, for a manager, his team's (StatsDescendantsV2), one page at a
    /// time, chosen with the StatsNavButtons at the top of each. Loads the courses used that both pages name.
    /// </summary>
    public class Stats : CarouselPage
    {
        private readonly DataManager DataManager;
        private StatsDescendantsV2 p_DescStats;

        public Stats(DataManager dm)
        {
            DataManager = dm;
            Title = "Stats";
            if (dm.l_ProductsUsed.Count == 0)
            {
                dm.DataAccess.GetData("GetProductsUsed", new List<Param> { new Param("Session", dm.SessionId) }, result =>
                {
                    try
                    {
                        dm.l_ProductsUsed = dm.DataAccess.GetList<ProductsUsed>(result, true).Where(w => w.Active).ToList();
                    }
                    catch (System.Exception ex)
                    {
                        dm.GenericFaultHandling(ex);
                    }
                });
            }
            Children.Add(new StatsIndividual(dm, this, dm.MultiUser?.MultiUserId ?? 0, dm.MultiUser != null ? dm.MultiUser.Firstname + " " + dm.MultiUser.Surname : dm.SingleUser?.Firstname + " " + dm.SingleUser?.Surname, null, true));
        }

        /// <summary>
        /// Shows one of the pages; the team's is made the first time it is asked for.
        /// </summary>
        internal void ShowPage(StatsPage page)
        {
            if (page == StatsPage.DescStats)
            {
                if (p_DescStats == null)
                {
                    p_DescStats = new StatsDescendantsV2(DataManager, this);
                    Children.Add(p_DescStats);
                }
                CurrentPage = p_DescStats;
                p_DescStats.ScrollNavButtonIntoView(Width);
            }
            else
            {
                CurrentPage = Children[0];
            }
        }
    }
}
