/*
 * Builds a site list and a My Incidents button. A tap on either logs an activity and pushes
 * IncidentsList for that site. The sites come from DataManager.l_Sites when it already has
 * entries. Otherwise the GetSites procedure is called with the user's MultiId, and its result is
 * stored there and bound when it arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The sites whose incidents the user can see, each opening its incidents, and the user's own incidents. The
    /// sites load once per session into DataManager.l_Sites.
    /// </summary>
    public class IncidentsSites : ContentPage
    {
        private DataManager DataManager;
        private ListView lv_Sites;

        public IncidentsSites(DataManager dm)
        {
            DataManager = dm;
            Title = "Incidents";
            BackgroundColor = DataManager.Options.PageBackground;
            lv_Sites = new ListView { BackgroundColor = DataManager.Options.PageBackground, ItemTemplate = new DataTemplate(typeof(TextCell)) };
            lv_Sites.ItemTemplate.SetBinding(TextCell.TextProperty, "SiteName");
            lv_Sites.ItemTemplate.SetValue(TextCell.TextColorProperty, DataManager.Options.DarkText);
            lv_Sites.ItemTapped += (sender, e) =>
            {
                // Clearing the selection removes the tap highlight, so the same site can be tapped
                // again and no stale selection is left.
                lv_Sites.SelectedItem = null;
                DataManager.RecordActivity(34, "Incidents - Sites - Selected SiteId:" + ((Site_View)e.Item).SiteId);
                Navigation.PushAsync(new IncidentsList(DataManager, (Site_View)e.Item, true));
            };
            var btn_MyIncidents = new BackgroundButton
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.PrimaryTextSize,
                Text = "My Incidents",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = DataManager.Options.MainButtonBorders,
                Margin = 3,
            };
            btn_MyIncidents.Clicked += (sender, e) =>
            {
                DataManager.RecordActivity(34, "Incidents - Sites - My Incidents Button");
                // FirstOrDefault gives null when no loaded site has the user's SiteId, for example
                // while GetSites has not yet answered or when SiteId is null.
                Navigation.PushAsync(new IncidentsList(DataManager, DataManager.l_Sites.FirstOrDefault(f => f.SiteId == DataManager.MultiUser.SiteId), false));
            };
            Content = new StackLayout { Children = { lv_Sites, btn_MyIncidents } };
            // Only a non-empty list counts as loaded, so an empty result fetches again on the next
            // visit; l_Sites must not be null here.
            if (DataManager.l_Sites.Count > 0)
            {
                lv_Sites.ItemsSource = DataManager.l_Sites;
                return;
            }
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId) }, (result) =>
            {
                // No particular callback thread is assumed; ItemsSource is UI state, so the list
                // is set on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        DataManager.l_Sites = DataManager.DataAccess.GetList<Site_View>(result, true);
                        lv_Sites.ItemsSource = DataManager.l_Sites;
                    }
                    catch (Exception e)
                    {
                        // If reading the result throws, l_Sites stays as it was and the list is
                        // not rebound.
                        DataManager.GenericFaultHandling(e);
                    }
                });
            });
        }
    }
}
