/*
 * Builds a list row that shows a colour strip, a topic, attendees, a start time, a status and an
 * arrow, with the texts, font sizes and strip colour drawn from bindings on the row's binding
 * context. The constructor calls BuildGrid once, which creates the controls, lays them out in a
 * four-column grid with a nested five-row grid, and adds the context menu actions. A hidden bound
 * label lets the row add or drop a mark-complete action each time its binding context changes.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class ListViewCoffeeChat : ViewCell
	{
		Label topic, requesterName, recipientName, status, statusExpanded, startTime, placeholder;
		Image downArrow;
		BoxView colourStrip;
		/// <summary>
		/// Read when the cell is constructed, so Application.Current.MainPage must already exist; a
		/// width of zero before layout would count as a small screen.
		/// </summary>
		readonly double screenWidth = Application.Current.MainPage.Width;
		bool smallScreen;
	
		protected Grid BuildGrid()
		{
			// Widths under 325 pick the smaller literal font sizes below; for example, 320 gives
			// the requester label 11 and 375 gives it 12.
			smallScreen = screenWidth < 325 ? true : false;

			colourStrip = new BoxView();
			colourStrip.SetBinding(VisualElement.BackgroundColorProperty, "TopicColour");

			topic = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = 14,
				TextColor = Color.FromHex("152835")
			};
			// The bound SecondaryTextSize replaces the literal size above once the context
			// provides it; the other labels' size bindings work the same way.
			topic.SetBinding(Label.FontSizeProperty, "SecondaryTextSize");
			topic.SetBinding(Label.FontFamilyProperty, "TextFont");
			topic.SetBinding(Label.TextProperty, "Topic");

			requesterName = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = smallScreen ? 11 : 12,
				TextColor = Color.FromHex("4D4D4D")
			};
			requesterName.SetBinding(Label.TextProperty, "RequesterName");
			requesterName.SetBinding(Label.FontSizeProperty, "PrimaryTextSize");
			requesterName.SetBinding(Label.FontFamilyProperty, "TextFont");

			recipientName = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = smallScreen ? 11 : 12,
				TextColor = Color.FromHex("4D4D4D")
			};
			recipientName.SetBinding(Label.TextProperty, "DisplayAttendees");
			recipientName.SetBinding(Label.FontSizeProperty, "PrimaryTextSize");
			recipientName.SetBinding(Label.FontFamilyProperty, "TextFont");

			status = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = smallScreen ? 11 : 12,
				TextColor = Color.FromHex("AAAAAA")
			};
			status.SetBinding(Label.TextProperty, "DisplayStatus");
			status.SetBinding(Label.FontSizeProperty, "PrimaryTextSize");
			status.SetBinding(Label.FontFamilyProperty, "TextFont");

			statusExpanded = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End,
				FontSize = smallScreen ? 10 : 11,
				TextColor = Color.FromHex("4D4D4D")
			};
			statusExpanded.SetBinding(Label.TextProperty, "DisplayStatus");
			statusExpanded.SetBinding(Label.FontSizeProperty, "SmallTextSize");
			statusExpanded.SetBinding(Label.FontFamilyProperty, "TextFont");

			startTime = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = smallScreen ? 10 : 12,
				TextColor = Color.FromHex("4D4D4D")
			};
			startTime.SetBinding(Label.TextProperty, "DisplayStartTime");
			startTime.SetBinding(Label.FontSizeProperty, "SmallTextSize");
			startTime.SetBinding(Label.FontFamilyProperty, "TextFont");

			// Loaded from an embedded resource by its full resource name, so moving or renaming
			// the image or its namespace breaks it; the rotation turns it a quarter turn
			// counterclockwise.
			downArrow = new Image()
			{
				Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.downArrow.png"),
				HeightRequest = 10,
				Rotation = -90
			};

			// The strip and arrow columns are fixed, and the rest is shared 80 to 25. On a
			// 320-wide row, 10 of right padding, 15 of spacing across three gaps and 27 of fixed
			// columns leave 268, giving about 204 to the text block and 64 to the status.
			var mainGrid = new Grid()
			{
				ColumnDefinitions = {
					new ColumnDefinition {Width = new GridLength(7, GridUnitType.Absolute)},
					new ColumnDefinition() {Width = new GridLength(80, GridUnitType.Star)},
					new ColumnDefinition() {Width = new GridLength(25, GridUnitType.Star)},
					new ColumnDefinition() {Width = new GridLength(20, GridUnitType.Absolute)},
				},
				ColumnSpacing = 5,
				Padding = new Thickness(0, 0, 10, 0),
				BackgroundColor = Color.White
			};

			// Fixed 10-unit rows pad the top and bottom, while the three star rows split the
			// remaining height equally among topic, attendees and start time.
			var subGrid = new Grid()
			{
				RowDefinitions = {
					new RowDefinition {Height = new GridLength(10, GridUnitType.Absolute)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition {Height = new GridLength(10, GridUnitType.Absolute)}
				},
				BackgroundColor = Color.Transparent
			};
			subGrid.Children.Add(topic, 0, 1);
			subGrid.Children.Add(recipientName, 0, 2);
			subGrid.Children.Add(startTime, 0, 3);

			mainGrid.Children.Add(colourStrip, 0, 0);
			mainGrid.Children.Add(subGrid, 1, 0);
			mainGrid.Children.Add(status, 2, 0);
			mainGrid.Children.Add(downArrow, 3, 0);
			// Spans all four columns in row 0, and End alignment keeps this one-unit line at the
			// bottom edge as a row separator.
			mainGrid.Children.Add(new BoxView
			{
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("f2f2f2"),
				VerticalOptions = LayoutOptions.End
			}, 0, 4, 0, 1);

			// The archive action takes its command, caption and destructive styling from the
			// context rather than fixed values.
			var archiveAnnouncementItem = new MenuItem();
			archiveAnnouncementItem.SetBinding(MenuItem.CommandProperty, "ArchiveItem");
			archiveAnnouncementItem.SetBinding(MenuItem.TextProperty, "ArchiveText");
			archiveAnnouncementItem.SetBinding(MenuItem.IsDestructiveProperty, "Archiveable");

			ContextActions.Add(archiveAnnouncementItem);

			placeholder = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End,
				FontSize = smallScreen ? 10 : 11,
				TextColor = Color.FromHex("4D4D4D"),
				IsVisible = false
			};
			placeholder.SetBinding(Label.TextProperty, "ToBeCompleted");
			placeholder.SetBinding(Label.FontSizeProperty, "SmallTextSize");
			placeholder.SetBinding(Label.FontFamilyProperty, "TextFont");

			// Sharing row 3 with startTime does not change the layout because the label stays
			// invisible.
			subGrid.Children.Add(placeholder, 0, 3);
			// The hidden placeholder exists only to read ToBeCompleted as text after each binding
			// context change. The mark-complete action of the previous context is taken away, and
			// one is added only when that text equals "true" in any letter case.
			MenuItem markCompleteItem = null;
			placeholder.BindingContextChanged += (sender, e) =>
			{
				ContextActions.Remove(markCompleteItem);
				if (placeholder.Text != null && placeholder.Text.ToLower() == "true")
				{
					// Only the command is bound; the caption and non-destructive style are fixed,
					// and the command resolves against the cell's context.
					markCompleteItem = new MenuItem { IsDestructive = false, Text = "Mark Complete" };
					markCompleteItem.SetBinding(MenuItem.CommandProperty, "MarkCompleteItem");
					ContextActions.Add(markCompleteItem);
				}
			};

			return mainGrid;
		}

		public ListViewCoffeeChat()
		{
			// Controls are built once per cell; later binding context changes only re-resolve the
			// bindings and rerun the placeholder handler.
			View = BuildGrid();
		}
	}
}
