/*
 * Bundles three lists into one object; each starts as null, so callers must assign it before
 * reading or adding items.
 */
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    class MultiUserStatsIndividual
    {
        public List<GenericLink> l_GroupedCourses { get; set; } = null;
        public List<HPCCMultiUserStatsResult> l_QueryResult { get; set; } = null;
        public List<ValidProduct> l_UserValidProducts { get; set; } = null;
    }
}
