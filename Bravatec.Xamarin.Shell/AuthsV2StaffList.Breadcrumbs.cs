/*
 * Builds the breadcrumb bar for the staff authorisation list, styles each assignment's status
 * button, and handles a manager ticking or unticking an authorisation checkbox. DrawBreadCrumbs
 * reads the shared l_Breadcrumbs path. When a crumb is tapped it rewrites that path, clears the
 * passed StackLayout, sets s_ParentGroupId and redraws through GetHitLinks, or through
 * DrawStaffList for the home icon. GetStatusButton derives a status from dates, comments and
 * evidence held on s_ParentPage and colours the given button. ManagerAuthToggled checks several
 * blocking rules, calls a stored procedure, then updates the local assignment and the staff
 * summary's outstanding count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public partial class AuthsV2StaffList : MenuContainerPage
	{
		/// <summary>
		/// Returns a one-row grid. Column 0 holds the home icon, an optional "more" column follows,
		/// then one column per visible crumb. For example, a 400-wide page leaves 400 - 20 - 40 =
		/// 340 for crumbs; three crumbs need 450, so the bar is shortened and 340 / 150 = 2 crumbs
		/// stay visible while 3 - 2 = 1 is hidden.
		/// </summary>
		private Grid DrawBreadCrumbs(List<AuthorisationAssignV2> l_AuthorisationsList, StackLayout sl_Authorisations)
		{
			int i_PageMargins = 10;
			int i_SizeOfHomeIcon = 40;
			int i_WidthOfBreadCrumb = 150;
			Grid g_Breadcrumbs = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = i_PageMargins,
				ColumnSpacing = 0,
			};
			// Row height 50 matches the 50-high arrow images drawn in each crumb.
			g_Breadcrumbs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			g_Breadcrumbs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(i_SizeOfHomeIcon) });

			//Breadcrumbs folder back home
			Grid g_HomeButton = new Grid
			{
				BackgroundColor = Color.White,
				AutomationId = "ath_Stf_bcHome",
				Children =
				{
					new SvgCachedImage
					{
						Source = DataManager.Options.SvgFooterProfileUrl,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center,
						DownsampleToViewSize = true,
						HeightRequest = 20,
						WidthRequest = 20,
					},
				}
			};
			g_Breadcrumbs.Children.Add(g_HomeButton, 0, 0);
			g_HomeButton.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					// Home resets to the root: the path is emptied and the list is redrawn from
					// the parent page's descendants, not through GetHitLinks.
					sl_Authorisations.Children.Clear();
					l_Breadcrumbs.Clear();
					s_ParentGroupId = "Root";
					DrawStaffList(s_ParentPage.l_Descendants);
				})
			});

			//Work out what needs to be put in the breadcrumbs to make sure they all fit across screen, depending on how many breadcrumbs there are grab the last x
			bool b_Shortened = false;
			// Starts at 1 because column 0 is already taken by the home icon; it is incremented
			// after each column is filled.
			int i_NumberOfColumns = 1;

			List<AuthorisationGroups> l_Groups = new List<AuthorisationGroups>();
			//minus two sides of page margins and icon
			int i_WidthOfBreadcrumbs = (int)Application.Current.MainPage.Width - (i_PageMargins * 2) - i_SizeOfHomeIcon;
			// When every crumb fits at its fixed width, all of them are shown and no "more" button
			// is added.
			if (i_WidthOfBreadcrumbs >= i_WidthOfBreadCrumb * l_Breadcrumbs.Count)
			{
				l_Groups = l_Breadcrumbs;
			}
			else
			{
				b_Shortened = true;
				// Crumbs that cannot fit at 150 each are hidden from the front of the path, so the
				// deepest ones stay visible.
				int i_HiddenCount = l_Breadcrumbs.Count - (i_WidthOfBreadcrumbs / i_WidthOfBreadCrumb);
				g_Breadcrumbs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(i_SizeOfHomeIcon) });
				l_Groups = l_Breadcrumbs.Skip(i_HiddenCount).ToList();

				//Folder button
				Grid g_FolderButton = new Grid
				{
					BackgroundColor = Color.White,
					AutomationId = "ath_Stf_bcSelect",
					Children =
					{
						new CachedImage
						{
							Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreIcon.png"),
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center,
							DownsampleToViewSize = true,
							HeightRequest = 20,
							WidthRequest = 20,
						},
						new BoxView
						{
							WidthRequest = 1,
							HorizontalOptions = LayoutOptions.Start,
							Color = Color.FromHex("E2E2E2")
						},
						new SvgCachedImage
						{
							Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.breadcrumb_arrow.svg"),
							HorizontalOptions = LayoutOptions.Start,
							DownsampleToViewSize = true,
							HeightRequest = 50,
							WidthRequest = 10,
						},
					}
				};
				g_Breadcrumbs.Children.Add(g_FolderButton, i_NumberOfColumns, 0);
				i_NumberOfColumns++;
				g_FolderButton.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(async () =>
					{
						// The sheet lists the distinct descriptions of the hidden crumbs, using
						// the i_HiddenCount captured when the bar was drawn.
						string s_Selection = await DisplayActionSheet("Select Folder", "Cancel", null, l_Breadcrumbs.Take(i_HiddenCount).Select(t => t.Description).Distinct().ToArray());
						// The sheet returns the cancel text when cancelled; both that and a blank
						// result leave the view unchanged.
						if (!String.IsNullOrWhiteSpace(s_Selection) && s_Selection != "Cancel")
						{
							// The match is by description among the hidden crumbs, so the first
							// hidden crumb with that text is used.
							AuthorisationGroups group = l_Breadcrumbs.Take(i_HiddenCount).FirstOrDefault(t => t.Description == s_Selection);
							l_AuthFilters.Clear();
							if (group != null)
							{
								// Keeps the crumbs before the chosen group's id and then
								// re-appends the group, so it becomes the last, current crumb.
								l_Breadcrumbs = l_Breadcrumbs.TakeWhile(t => t.AuthorisationGroupId != group.AuthorisationGroupId).ToList();
								l_Breadcrumbs.Add(group);
								sl_Authorisations.Children.Clear();
								s_ParentGroupId = group.AuthorisationGroupId.ToString();
								GetHitLinks(false);
							}
							else
							{
								// With no matching group, the path falls back to its first crumb
								// and the view returns to the root.
								l_Breadcrumbs = l_Breadcrumbs.Take(1).ToList();
								sl_Authorisations.Children.Clear();
								s_ParentGroupId = "Root";
								GetHitLinks(false);
							}
						}
					})
				});
			}

			foreach (AuthorisationGroups ag in l_Groups)
			{
				// In a shortened bar the visible crumbs share the leftover width equally as star
				// columns; otherwise each gets exactly 150.
				g_Breadcrumbs.ColumnDefinitions.Add(new ColumnDefinition { Width = b_Shortened ? new GridLength(1, GridUnitType.Star) : new GridLength(i_WidthOfBreadCrumb) });

				// The last crumb, the current location, gets the grey background. Every other
				// crumb is white.
				Grid g = new Grid
				{
					BackgroundColor = ag == l_Groups.Last() ? Color.FromHex("F4F4F4") : Color.White,
					RowSpacing = 0,
					AutomationId = "ath_Stf_bcBack",
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
					},
					Children =
					{
						{
							new BoxView
							{
								// The divider and the arrow both span the two text rows at the
								// crumb's left edge.
								WidthRequest = 1,
								HorizontalOptions = LayoutOptions.Start,
								Color = Color.FromHex("E2E2E2")
							}, 0, 1, 0, 2
						},
						{
							new SvgCachedImage
							{
								Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.breadcrumb_arrow.svg"),
								HorizontalOptions = LayoutOptions.Start,
								DownsampleToViewSize = true,
								HeightRequest = 50,
								WidthRequest = 10,
							}, 0, 1, 0, 2
						},
					}
				};

				// Counts only the assignments for the current staff member inside this crumb's
				// group.
				int i_ItemCount = l_AuthorisationsList.Count(c => c.MultiUserId == i_StaffMuid && c.AuthorisationGroupID == ag.AuthorisationGroupId);
				// For a positive group id this counts the distinct child groups in the shared
				// group list. Otherwise the precomputed root folder count is used.
				int i_FolderCount = ag.AuthorisationGroupId > 0 ? DataManager.l_MultiAuthGroups.Where(c => c.ParentGroupId == ag.AuthorisationGroupId).Select(t => t.AuthorisationGroupId).Distinct().Count() : i_FoldersInRoot;

				g.Children.Add(
					new Label
					{
						Text = ag.Description,
						TextColor = Color.Black,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.End,
						FontFamily = DataManager.Options.TextFamilyBold,
						MaxLines = 1,
						LineBreakMode = LineBreakMode.TailTruncation,
						Margin = new Thickness(10, 0),
						FontSize = DataManager.Options.PrimaryTextSize
					}, 0, 0);

				// Produces text such as "1 Folder, 3 Items". A crumb whose id is 0 or less shows
				// only the folder part.
				g.Children.Add(
					new Label
					{
						Text = i_FolderCount + (i_FolderCount == 1 ? " Folder" : " Folders") + (ag.AuthorisationGroupId > 0 ? ", " + i_ItemCount + " Items" : ""),
						TextColor = DataManager.Options.DarkGrey,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Start,
						FontFamily = DataManager.Options.TextFamily,
						MaxLines = 1,
						LineBreakMode = LineBreakMode.TailTruncation,
						Margin = new Thickness(5, 0),
						FontSize = DataManager.Options.SmallTextSize
					}, 0, 1);

				g_Breadcrumbs.Children.Add(g, i_NumberOfColumns, 0);
				i_NumberOfColumns++;

				//if it is not the last bread crumb (where you currently are)
				if (ag != l_Groups.Last())
				{
					// Only earlier crumbs get a tap handler, so tapping the current location does
					// nothing.
					g.GestureRecognizers.Add(new TapGestureRecognizer
					{
						Command = new Command(() =>
						{
							AuthorisationGroups group = ag;
							if (group != null)
							{
								l_Breadcrumbs = l_Breadcrumbs.TakeWhile(t => t.AuthorisationGroupId != group.AuthorisationGroupId).ToList();
								l_Breadcrumbs.Add(group);
								sl_Authorisations.Children.Clear();
								// An id of 0 maps back to the "Root" marker used for the top
								// level.
								s_ParentGroupId = group.AuthorisationGroupId != 0 ? group.AuthorisationGroupId.ToString() : "Root";
								l_AuthFilters.Clear();
								GetHitLinks(false);
							}
						})
					});
				}
			}
			return g_Breadcrumbs;
		}

		/// <summary>
		/// Mutates and returns the same button. The status checks run in a fixed order and the
		/// first match wins: authorised, then self-authorised, then started, then not applicable.
		/// Started means comments exist or the assignee created evidence for this assignment.
		/// </summary>
		private Button GetStatusButton(AuthorisationAssignV2 aav, Button btn_Status)
		{
			int i_CommentCount = s_ParentPage.l_StaffAuthComments.Count(c => c.AuthorisationAssignId == aav.AuthorisationAssignId);
			string s_StatusText = "Not Started";
			if (aav.AuthorisedDate != null)
			{
				s_StatusText = "Authorised";
			}
			else if (aav.SelfAuthDate != null)
			{
				s_StatusText = "Awaiting Manager";
			}
			else if (i_CommentCount > 0 || s_ParentPage.l_StaffAuthEvidence.Count(c => c.Create_Id == aav.MultiUserId && c.Object_Id == aav.AuthorisationAssignId) > 0)
			{
				s_StatusText = "Started";
			}
			else if (aav.ShowNAOption.HasValue && aav.NA.HasValue && aav.NA.Value == 1)
			{
				// Not Applicable needs ShowNAOption to have any value together with NA equal to 1,
				// and is only reached when no earlier status matched.
				s_StatusText = "Not Applicable";
			}
			// Only Started and the default Not Started set a border width of 1. The other cases
			// leave the button's existing border width unchanged.
			switch (s_StatusText)
			{
				case "Authorised":
					btn_Status.BackgroundColor = Color.FromHex("00A96C");
					btn_Status.BorderColor = Color.FromHex("00A96C");
					break;
				case "Awaiting Manager":
					btn_Status.BackgroundColor = Color.FromHex("FF9200");
					btn_Status.BorderColor = Color.FromHex("FF9200");
					break;
				case "Started":
					btn_Status.BackgroundColor = Color.White;
					btn_Status.BorderColor = Color.FromHex("00A96C");
					btn_Status.BorderWidth = 1;
					break;
				case "Not Applicable":
					btn_Status.BackgroundColor = Color.FromHex("D2CED9");
					btn_Status.BorderColor = Color.FromHex("D2CED9");
					break;
				default:
					btn_Status.BackgroundColor = Color.White;
					btn_Status.BorderColor = Color.FromHex("D2CED9");
					btn_Status.BorderWidth = 1;
					break;
			}
			return btn_Status;
		}

		private void ManagerAuthToggled(object sender, EventArgs e)
		{
			// The checkbox's ClassId carries the assignment id as text. Single throws unless
			// exactly one loaded assignment matches it.
			Checkbox sw = (Checkbox)sender;
			Grid g = (Grid)sw.Parent;
			AuthorisationAssignV2 aa_Toggled = l_DescendantAssigns.Single(s => s.AuthorisationAssignId.ToString() == sw.ClassId);
			aav_Picked = aa_Toggled;

			//Allow comments of 99 means that this is the final authorisation to be auth'd
			if (!(aa_Toggled.Allowcomments != null && aa_Toggled.Allowcomments == 99))
			{
				// For any item other than the final sign-off, the change is refused once the
				// group's final sign-off (Allowcomments 99) in the filtered list has a self-auth
				// date. The checkbox is then flipped back.
				if (l_Filteredlist.Count(t => t.AuthorisationGroupID == aa_Toggled.AuthorisationGroupID && t.Allowcomments != null && t.Allowcomments == 99 && t.SelfAuthDate != null) > 0)
				{
					Application.Current.MainPage.DisplayAlert("Unable to Change", "The final sign off has been signed off", "OK");
					sw.IsChecked = !sw.IsChecked;
					return;
				}
			}

			//Allow comments of 4 is a self only auth only
			if (aa_Toggled.Allowcomments != null && aa_Toggled.Allowcomments == 4)
			{
				// Self-only items (Allowcomments 4) are refused, and the checkbox is flipped back
				// to its previous state.
				Application.Current.MainPage.DisplayAlert("Unable to Authorise", "This authorisation can only be signed off by the team member", "OK");
				sw.IsChecked = !sw.IsChecked;
				return;
			}
			if (aa_Toggled.NA.HasValue && aa_Toggled.NA.Value == 1)
			{
				Application.Current.MainPage.DisplayAlert("Unable to authorise", "This authorisation has been marked as Not Applicable", "OK");
				// Items marked Not Applicable are forced unticked rather than flipped.
				sw.IsChecked = false;
				return;
			}

			//If the authoriastion isn't Manager_Only and not been authorised by the team member
			if (aa_Toggled.SelfAuthDate == null && !aa_Toggled.Manager_Only)
			{
				// Unless the item is manager-only, the team member must sign it off first. The
				// checkbox is forced unticked.
				Application.Current.MainPage.DisplayAlert("Unable to Authorise", "This authorisation has not yet been signed off by this team member", "OK");
				sw.IsChecked = false;
				return;
			}

			if (sw.IsChecked)
			{
				// The checkbox state after the toggle decides which procedure runs. Both report to
				// ManagerAuthorisationCompleted.
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ManagerAuthorisation", new List<Param>
				{
					new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
					new Param("ManagerMultiUserId", DataManager.MultiUser.MultiUserId)
				}, ManagerAuthorisationCompleted);
			}
			else
			{
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "CancelManagerAuthorisation", new List<Param>
				{
					new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
					new Param("ManagerMultiUserId", DataManager.MultiUser.MultiUserId)
				}, ManagerAuthorisationCompleted);
			}

			// The local copy is updated right after the call is issued, not in the completion
			// callback.
			AuthorisationAssignV2 aa_Existing = l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);
			if (aa_Existing != null)
			{
				// The summary is matched by the assignment's user id, and its outstanding count is
				// decremented on tick and incremented on untick.
				MultiUserAuthsSummary aa_Summary = s_ParentPage.l_Descendants.FirstOrDefault(t => t.MultiUserId == aa_Existing.MultiUserId);
				if (sw.IsChecked)
				{
					aa_Existing.AuthorisedDate = DateTime.Now;
					aa_Existing.AuthorisedById = DataManager.MultiUser.MultiUserId;
					aa_Existing.Authoriser_Full_Name = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
					aa_Summary.aat_Count.Number_of_outstanding_authorisation_assigns--;
				}
				else
				{
					aa_Existing.AuthorisedDate = null;
					aa_Existing.AuthorisedById = null;
					aa_Existing.Authoriser_Full_Name = null;
					aa_Summary.aat_Count.Number_of_outstanding_authorisation_assigns++;
				}
			}
		}
	}
}
