/*
 * Builds a form for composing one news item and publishes it in two stages: a POST to the news API
 * creates the item and returns its id and recipient count, then, for every type other than "Text",
 * the picked media bytes are sent in Base64 chunks and closed with an end-upload call. The
 * constructor lays out the recipient options, headline, type-specific body or media picker,
 * caption, comments toggle and publish button, and wires tap and click handlers by type. Picking
 * media fills l_BytesToUpload and s_UploadFileExtension, which publishing later reads, and
 * removing it empties the list. The upload is a callback chain: UploadNextChunk sends,
 * UploadFilePartCompleted resumes it on "Success", and EndNewsUploadCompleted hands over to
 * PublishComplete, which refreshes the parent list and pops this page and then the parent create
 * page. Recipient state in l_Recipients and l_Filters is shared with the selection picker, and
 * AddRecipients, ClearRecipients and RemoveRecipient change it from outside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using SlideOverKit;
using Bravatec.Xamarin.Forms;
using PCLStorage;
using System.Collections;
using Plugin.Media.Abstractions;

using Bravatec.Xamarin.Shell.Controllers;
using ExifLib;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Bravatec.Xamarin.Shell.Classes.Interfaces;
using Bravatec.Xamarin.Shell.Controls;


namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page for composing one news item of the type passed in ("Text", "Image", "GIF" or "Video").
    /// It creates the item through the API first, then uploads any media in chunks against the
    /// returned news id.
    /// </summary>
    public class NewsCreateItem : Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// The shared manager supplies every colour, font, size and translation used on this page,
        /// and its DataAccess, api and SessionId carry all of the page's server traffic.
        /// </summary>
        DataManager DataManager;
        /// <summary>
        /// Parent news list. It may be null, and PublishComplete refreshes it only when it is set.
        /// </summary>
        private DrawNews np_ParentNewsPage;
        /// <summary>
        /// Parent type-picker page. PublishComplete calls its Pop right after popping this page.
        /// </summary>
        NewsCreate nc_ParentNewsCreatePage;

        /// <summary>
        /// Horizontal strip inside sv_RecipientsScroller. It starts with lbl_Recipeints as its only
        /// child, and RemoveRecipient looks in it for grids whose ClassId is the recipient's Type
        /// and Id joined by a hyphen.
        /// </summary>
        private StackLayout sl_Recipients;
        private Label lbl_Recipeints;
        private ScrollView sv_RecipientsScroller;
        /// <summary>
        /// Opens the custom recipient picker. It is shown only while the "Custom" option is
        /// selected, and ToggleForm disables it during publishing.
        /// </summary>
        private Button btn_SelectRecipients;
        /// <summary>
        /// ToggleForm disables it once a valid form is being published. It is enabled again only
        /// when the create call fails, because every other ending of a publish pops the page.
        /// </summary>
        private Button btn_Publish;
        /// <summary>
        /// Shared by "Image" and "GIF" items. It stays null for "Text" and "Video" items, which
        /// ToggleForm allows for with its null check.
        /// </summary>
        private Button btn_SelectImage;
        /// <summary>
        /// Exists only for "Video" items. It is hidden after a video is picked and shown again by
        /// RemoveVideo_Clicked.
        /// </summary>
        private Button btn_SelectVideo;
        /// <summary>
        /// Created for every type, hidden and disabled until media is picked. Only the media types
        /// attach a Clicked handler, and each type chooses its own remove handler in the
        /// constructor.
        /// </summary>
        private Button btn_RemoveMedia;
        /// <summary>
        /// Headline editor. Newlines are stripped as the user types, and an empty or whitespace
        /// headline fails validation.
        /// </summary>
        private Editor e_Title;
        /// <summary>
        /// Caption editor used only for "Text" items. editorCaption takes its place for the other
        /// types, so exactly one of the two is non-null.
        /// </summary>
        private Editor e_Caption;
        /// <summary>
        /// Body editor, created only for "Text" items. When publishing, each of its lines becomes a
        /// Run element of the item's content.
        /// </summary>
        private Editor e_Content;
        private Editor editorCaption;
        /// <summary>
        /// Created only for media types. It first shows which kind of media was picked and later
        /// shows the upload percentage.
        /// </summary>
        private Label lbl_MediaStatus;

        /// <summary>
        /// Number of the last chunk sent. Publishing resets it to 0 and UploadNextChunk increments
        /// it before each send, so the first chunk goes out as ChunkNo 1.
        /// </summary>
        int i_CurrentChunkNo = 0;
        /// <summary>
        /// Byte count captured just before the first chunk. The progress percentage divides the
        /// bytes already sent by this total.
        /// </summary>
        int i_TotalBytesToUpload = 0;
        /// <summary>
        /// Id returned by the create call. Every UploadFilePart request and the final EndNewsUpload
        /// are sent against it.
        /// </summary>
        int i_NewsId = 0;
        /// <summary>
        /// Recipient count returned by the create call. PublishComplete chooses its message from
        /// it.
        /// </summary>
        int i_TotalRecipients = 0;


        /// <summary>
        /// Set once from the constructor argument. Layout, validation and publishing compare it
        /// against the exact strings "Text", "Image", "GIF" and "Video".
        /// </summary>
        private string s_NewsType = "";

        /// <summary>
        /// True while comments are disabled. Tap_Disable_Tapped toggles it, and the item is sent
        /// with AllowComments 0 while it is true and 1 otherwise.
        /// </summary>
        bool isDisableComments = false;

        /// <summary>
        /// Recipients for the post. AddRecipients replaces it with the picker's list. When it is
        /// empty the item is sent with GlobalNews 1, and validation accepts an empty list only
        /// while FixPostToEveryone is true.
        /// </summary>
        List<Recipient> l_Recipients = new List<Recipient>();
        /// <summary>
        /// Picker filters. They are handed back to the picker whenever it is reopened, and the
        /// "Custom" option clears them.
        /// </summary>
        List<Recipient> l_Filters = new List<Recipient>();

        /// <summary>
        /// Whole media file as a list of bytes. Validation requires it to be non-empty for media
        /// types, and UploadNextChunk consumes it from the front, so it is empty once the upload
        /// has ended.
        /// </summary>
        List<byte> l_BytesToUpload = new List<byte>();
        /// <summary>
        /// Extension of the picked media: "gif", "mp4" or the photo's own extension. Each chunk
        /// sends it with dots removed, while EndNewsUpload receives it unchanged.
        /// </summary>
        string s_UploadFileExtension = "text";
        /// <summary>
        /// Each chunk is Base64 encoded on its own, so a size divisible by 3 gives padding-free
        /// strings that join cleanly. 46080 bytes is 15360 groups of 3, which encode to 61440
        /// characters. Only the last chunk may be shorter and carry padding.
        /// </summary>
        int i_UploadChunkSize = 1024 * 45; // 45KB (Must be divisible by 3)

        FileUpload fileUpload;

        /// <summary>
        /// Resolved once in the constructor. UploadGIFAndroid uses it to list external storage and
        /// to read the chosen file, while the sleep-mode calls resolve the service afresh each
        /// time.
        /// </summary>
        Bravatec.Xamarin.Forms.ISettingsManager settingsManager;
        Bravatec.Xamarin.Forms.IDevice _iDevice;
        /// <summary>
        /// Resolved from the DependencyService on first use and then cached in _iDevice. It is used
        /// only to read GIF bytes from the platform asset library.
        /// </summary>
        public Bravatec.Xamarin.Forms.IDevice IDevice { get { return _iDevice ?? (_iDevice = DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>()); } }

        /// <summary>
        /// One recognizer serves all three recipient-option grids, and its handler tells them apart
        /// by the sender's ClassId.
        /// </summary>
        TapGestureRecognizer tap_Selection = new TapGestureRecognizer();
        /// <summary>
        /// Recognizer for the comments grid. Its handler is attached in the constructor whatever
        /// the configuration says.
        /// </summary>
        TapGestureRecognizer tap_Disable = new TapGestureRecognizer();
        /// <summary>
        /// Besides the configuration lock, this flag also records the "Everyone" choice:
        /// Tap_Selection_Tapped sets it true only for that option and false for the other two.
        /// </summary>
        bool FixPostToEveryone = false;
        /// <summary>
        /// True only after "Site" is tapped. It is sent as NotJustDescendants=1 and otherwise as 0.
        /// </summary>
        bool SendToEveryoneAtSite;
        Grid g_SiteEveryone;
        List<MultiUser> l_SiteUsers = new List<MultiUser>();

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// NewsType decides which body controls are built. Controls for the other types stay null,
        /// and later code either null-checks them or only reaches them by type.
        /// </summary>
        public NewsCreateItem(DataManager dataManager, DrawNews ParentNewsPage, NewsCreate ParentNewsCreatePage, string NewsType) : base(false)
        {
            this.DataManager = dataManager;

            np_ParentNewsPage = ParentNewsPage;
            nc_ParentNewsCreatePage = ParentNewsCreatePage;

            // This replaces the DataAccess of the shared DataManager for every holder of it, not
            // just this page.
            this.DataManager.DataAccess = new DataAccess();

            s_NewsType = NewsType;

            this.settingsManager = DependencyService.Get<Bravatec.Xamarin.Forms.ISettingsManager>();


            // When any configuration entry with key 659 has value "1", only the "Everyone" option
            // is shown, preselected. Its tap handler is never attached, so the choice cannot
            // change.
            FixPostToEveryone = this.DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 659 && c.Value == "1") > 0;


            // Background image
            if (this.DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = this.DataManager.Options.BackgroundImage;
            }

            // Set Page title
            string NewTitle = HelperMethods.GetTranslationText("New " + NewsType + " Item", this.DataManager);
            Title = HelperMethods.GetTranslationText(NewTitle, this.DataManager);

            // Background colour
            this.BackgroundColor = this.DataManager.Options.PageBackground;

            // Navbar
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            // Stack Layout
            StackLayout sl_Body = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 15,
                Spacing = 5
            };

            // Recipients
            sl_Recipients = new StackLayout
            {
                HeightRequest = 25,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 2),
                Spacing = 2
            };
            // AddRecipients sets its text to the count of chosen recipients. ClearRecipients and
            // the "Custom" option clear it.
            lbl_Recipeints = new Label
            {
                Text = "",
                TextColor = dataManager.Options.AlternativeColorTextDarkBG,
                FontSize = dataManager.Options.SecondaryTextSize,
                FontFamily = this.DataManager.Options.TextFamily,
                Margin = new Thickness(5, 0, 0, 0)
            };
            // Hidden at first. "Custom" and AddRecipients show it, while "Everyone" and "Site"
            // hide it again.
            sv_RecipientsScroller = new ScrollView()
            {
                IsVisible = false,
                HeightRequest = 30,
                Orientation = ScrollOrientation.Horizontal,
                Padding = 0,
                Content = sl_Recipients
            };
            // The recipient strip is added above the "Post to" heading.
            sl_Body.Children.Add(sv_RecipientsScroller);
            sl_Body.Children.Add(new Label()
            {
                Text = HelperMethods.GetTranslationText("Post to", this.DataManager) + "...",
                TextColor = dataManager.Options.AlternativeColorTextDarkBG,
                FontSize = dataManager.Options.LargeTextSize,
                FontFamily = this.DataManager.Options.TextFamilyBold,
                Margin = new Thickness(5, 0, 0, 0)
            });

            sl_Recipients.Children.Add(lbl_Recipeints);

            // Selection option - Everyone
            Grid g_Everyone = new Grid { ClassId = "Everyone", AutomationId = "nws_Selection_Everyone" };
            // Each option grid has a 40-unit column for the radio image and a star column for the
            // label, which is placed at column 1, row 0.
            g_Everyone.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            g_Everyone.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The "Everyone" radio starts selected only when posting is locked to everyone.
            // Otherwise no option appears selected at start.
            Image i_Everyone = new Image
            {
                ClassId = "Everyone",
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Source = (FixPostToEveryone ? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png") : ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png"))
            };
            // The same recognizer is added to all three grids, but taps do nothing until a handler
            // is attached below.
            g_Everyone.GestureRecognizers.Add(tap_Selection);
            g_Everyone.Children.Add(i_Everyone);
            g_Everyone.Children.Add(
                new Label
                {
                    Text = HelperMethods.GetTranslationText("Everyone", this.DataManager),
                    TextColor = dataManager.Options.AlternativeColorTextDarkBG,
                    FontSize = dataManager.Options.SecondaryTextSize,
                    FontFamily = this.DataManager.Options.TextFamily,
                    Margin = new Thickness(5, 5, 0, 0)
                },
              1,
              0
            );

            // Selection option - Everyone at site
            g_SiteEveryone = new Grid { ClassId = "Site", AutomationId = "nws_Selection_Site" };
            g_SiteEveryone.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            g_SiteEveryone.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Image i_SiteEveryone = new Image
            {
                ClassId = "Site",
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png")
            };
            g_SiteEveryone.GestureRecognizers.Add(tap_Selection);
            g_SiteEveryone.Children.Add(i_SiteEveryone);
            g_SiteEveryone.Children.Add(
                new Label
                {
                    Text = HelperMethods.GetTranslationText("Everyone at your site", this.DataManager),
                    TextColor = dataManager.Options.AlternativeColorTextDarkBG,
                    FontSize = dataManager.Options.SecondaryTextSize,
                    FontFamily = this.DataManager.Options.TextFamily,
                    Margin = new Thickness(5, 5, 0, 0)
                },
              1,
              0
            );

            // Selection option - Custom selection
            Grid g_Custom = new Grid { ClassId = "Custom", AutomationId = "nws_Selection_Custom" };
            g_Custom.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            g_Custom.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Image i_Custom = new Image
            {
                ClassId = "Custom",
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png")
            };
            g_Custom.GestureRecognizers.Add(tap_Selection);
            g_Custom.Children.Add(i_Custom);
            g_Custom.Children.Add(
                new Label
                {
                    Text = HelperMethods.GetTranslationText("Custom selection", this.DataManager),
                    TextColor = dataManager.Options.AlternativeColorTextDarkBG,
                    FontSize = dataManager.Options.SecondaryTextSize,
                    FontFamily = this.DataManager.Options.TextFamily,
                    Margin = new Thickness(5, 5, 0, 0)
                },
              1,
              0
            );

            // The "Everyone" option is always added. The other two options are added only when
            // posting is not locked to everyone.
            sl_Body.Children.Add(g_Everyone);

            // When posting is not locked, no option starts selected and l_Recipients is empty.
            // Publishing before any option is chosen therefore fails validation and opens the
            // picker.
            if (!FixPostToEveryone)
            {
                sl_Body.Children.Add(g_SiteEveryone);

                sl_Body.Children.Add(g_Custom);

                // The tap handler is attached only when the options are selectable. g_Everyone
                // still holds the recognizer but nothing answers it when the choice is fixed.
                tap_Selection.Tapped += Tap_Selection_Tapped;
            }

            // Select Recipients
            btn_SelectRecipients = new BackgroundButton
            {
                Text = HelperMethods.GetTranslationText("Select Recipients", this.DataManager),
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                FontSize = this.DataManager.Options.PrimaryTextSize,
                CornerRadius = this.DataManager.Options.MainButtonBorders,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false,
                Margin = new Thickness(0, 5, 0, 0),
                FontFamily = this.DataManager.Options.TextFamily,
                AutomationId = "nws_Recipients"
            };
            // The picker receives this page along with the page's current recipient and filter
            // list objects.
            btn_SelectRecipients.Clicked += (sender, e) => {
                // The push is not awaited, so the click handler returns at once.
                Navigation.PushAsync(new CustomSelectionPicker(this.DataManager, this, l_Recipients, l_Filters, false));
            };
            sl_Body.Children.Add(btn_SelectRecipients);




            // Minor Spacer
            sl_Body.Children.Add(new BoxView()
            {
                HeightRequest = 5,
                BackgroundColor = this.DataManager.Options.Transparent
            });

            // Headline
            sl_Body.Children.Add(new Label
            {
                Text = HelperMethods.GetTranslationText("Headline", this.DataManager),
                FontSize = this.DataManager.Options.LargeTextSize,
                TextColor = this.DataManager.Options.AlternativeColorTextDarkBG,
                FontFamily = dataManager.Options.TextFamilyBold
            });

            // Headline Editor
            e_Title = new Editor
            {
                AutomationId = "nws_HeadlineEditor",
                PlaceholderColor = this.DataManager.Options.PlaceholderTextColour,
                BackgroundColor = Color.White,
                TextColor = this.DataManager.Options.DarkText,
                Placeholder = HelperMethods.GetTranslationText("Headline", this.DataManager)
            };
            e_Title.TextChanged += (sender, e) => {
                // Setting Text raises TextChanged again. The second pass finds no newline and
                // leaves the text unchanged, so this does not loop.
                e_Title.Text = e_Title.Text.Replace("\n", "");
            }; // Prevent new lines
            sl_Body.Children.Add(e_Title);

            // Minor Spacer
            sl_Body.Children.Add(new BoxView()
            {
                HeightRequest = 5,
                BackgroundColor = this.DataManager.Options.Transparent
            });

            // Remove Media
            btn_RemoveMedia = new Bravatec.Xamarin.Forms.BackgroundButton
            {
                AutomationId = "nws_RemoveMedia",
                IsVisible = false,
                IsEnabled = false,
                Text = HelperMethods.GetTranslationText("Remove attachment", this.DataManager),
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                FontSize = this.DataManager.Options.PrimaryTextSize,
                CornerRadius = this.DataManager.Options.MainButtonBorders
            };

            // It is added before the type-specific section, so it sits above the select button.
            sl_Body.Children.Add(btn_RemoveMedia);

            // Each media case wires its own select and remove handlers. "Text" adds a content
            // editor instead and leaves btn_RemoveMedia without a handler.
            switch (s_NewsType)
            {
                case "Text":
                    {
                        // Content
                        sl_Body.Children.Add(new Label
                        {
                            Text = HelperMethods.GetTranslationText("Content", this.DataManager),
                            FontSize = this.DataManager.Options.LargeTextSize,
                            TextColor = this.DataManager.Options.AlternativeColorTextDarkBG
                        });

                        // Content Editor
                        e_Content = new Editor
                        {
                            AutomationId = "nws_ContentEditor",
                            HeightRequest = 120,
                            TextColor = this.DataManager.Options.DarkText,
                            BackgroundColor = Color.White,
                        };
                        sl_Body.Children.Add(e_Content);
                        break;
                    }
                case "Image":
                    {
                        btn_SelectImage = new Bravatec.Xamarin.Forms.BackgroundButton
                        {
                            AutomationId = "nws_SelectImage",
                            Text = HelperMethods.GetTranslationText("Select Image", this.DataManager),
                            BackgroundColor = this.DataManager.Options.ButtonBackground,
                            TextColor = this.DataManager.Options.ButtonText,
                            FontSize = this.DataManager.Options.PrimaryTextSize,
                            CornerRadius = this.DataManager.Options.MainButtonBorders
                        };
                        // Image and GIF items share btn_SelectImage but attach different handlers
                        // to it.
                        btn_SelectImage.Clicked += SelectImage_Clicked;
                        btn_RemoveMedia.Clicked += RemoveImage_Clicked;
                        sl_Body.Children.Add(btn_SelectImage);

                        lbl_MediaStatus = new Label()
                        {
                            IsVisible = false,
                            TextColor = dataManager.Options.AlternativeColorTextDarkBG,
                            FontSize = dataManager.Options.PrimaryTextSize,
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = dataManager.Options.TextFamily
                        };
                        sl_Body.Children.Add(lbl_MediaStatus);
                        break;
                    }
                case "GIF":
                    {
                        // GIF items reuse the btn_SelectImage field, so ToggleForm and the GIF
                        // remove handler treat this button like the image button.
                        btn_SelectImage = new BackgroundButton
                        {
                            AutomationId = "nws_SelectGif",
                            Text = HelperMethods.GetTranslationText("Select GIF", this.DataManager),
                            BackgroundColor = this.DataManager.Options.ButtonBackground,
                            TextColor = this.DataManager.Options.ButtonText,
                            FontSize = this.DataManager.Options.PrimaryTextSize,
                            FontAttributes = FontAttributes.Bold,
                            CornerRadius = this.DataManager.Options.MainButtonBorders
                        };
                        // SelectGIF_Clicked searches for GIFs only on Android. On other platforms
                        // it selects nothing.
                        btn_SelectImage.Clicked += this.SelectGIF_Clicked;
                        btn_RemoveMedia.Clicked += RemoveGIF_Clicked;
                        sl_Body.Children.Add(btn_SelectImage);

                        lbl_MediaStatus = new Label()
                        {
                            IsVisible = false,
                            TextColor = dataManager.Options.AlternativeColorTextDarkBG,
                            FontSize = dataManager.Options.PrimaryTextSize,
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = dataManager.Options.TextFamily
                        };
                        sl_Body.Children.Add(lbl_MediaStatus);
                        break;
                    }
                case "Video":
                    {
                        btn_SelectVideo = new Bravatec.Xamarin.Forms.BackgroundButton
                        {
                            AutomationId = "nws_SelectVideo",
                            Text = HelperMethods.GetTranslationText("Select Video", this.DataManager),
                            BackgroundColor = this.DataManager.Options.ButtonBackground,
                            TextColor = this.DataManager.Options.ButtonText,
                            FontSize = this.DataManager.Options.PrimaryTextSize,
                            FontAttributes = FontAttributes.Bold,
                            BorderRadius = this.DataManager.Options.MainButtonBorders
                        };
                        // Video items keep their select button in a field of their own, which
                        // RemoveVideo_Clicked shows again.
                        btn_SelectVideo.Clicked += SelectVideo_Clicked;
                        btn_RemoveMedia.Clicked += RemoveVideo_Clicked;
                        sl_Body.Children.Add(btn_SelectVideo);

                        lbl_MediaStatus = new Label()
                        {
                            IsVisible = false,
                            TextColor = dataManager.Options.DarkText,
                            FontSize = dataManager.Options.PrimaryTextSize,
                            HorizontalOptions = LayoutOptions.Center,
                            FontFamily = dataManager.Options.TextFamily
                        };
                        sl_Body.Children.Add(lbl_MediaStatus);
                        break;
                    }
            }

            // Minor Spacer
            sl_Body.Children.Add(new BoxView()
            {
                HeightRequest = 5,
                BackgroundColor = this.DataManager.Options.Transparent
            });

            // Caption
            sl_Body.Children.Add(new Label
            {
                Text = HelperMethods.GetTranslationText("Caption", this.DataManager) + "(" + HelperMethods.GetTranslationText("optional", this.DataManager) + ")",
                FontSize = this.DataManager.Options.LargeTextSize,
                TextColor = this.DataManager.Options.AlternativeColorTextDarkBG,
                FontFamily = dataManager.Options.TextFamilyBold
            });

            // Caption Editor
            if (s_NewsType == "Text")
            {
                // Caption length is capped at 999 characters for both caption editors.
                e_Caption = new Editor
                {
                    PlaceholderColor = this.DataManager.Options.PlaceholderTextColour,
                    BackgroundColor = Color.White,
                    TextColor = this.DataManager.Options.DarkText,
                    Placeholder = HelperMethods.GetTranslationText("Caption", this.DataManager),
                    MaxLength = (999),
                    AutomationId = "nws_CaptionEditor"
                };
                // The headline and the text-item caption are kept single line. The media caption
                // editor keeps its newlines.
                e_Caption.TextChanged += (sender, e) => { e_Caption.Text = e_Caption.Text.Replace("\n", ""); }; // Prevent new lines
                sl_Body.Children.Add(e_Caption);
            }
            else
            {
                // Multi-line caption box used for every type other than "Text". It keeps any
                // newlines the user types.
                editorCaption = new Editor
                {
                    PlaceholderColor = this.DataManager.Options.PlaceholderTextColour,
                    HeightRequest = 80,
                    TextColor = this.DataManager.Options.DarkText,
                    BackgroundColor = Color.White,
                    MaxLength = (999),
                    Placeholder = HelperMethods.GetTranslationText("Caption", this.DataManager),
                    AutomationId = "nws_CaptionEditor"

                };
                sl_Body.Children.Add(editorCaption);
                editorCaption.Focused += (sender, e) => {
                    // This clears the field only when its text equals the translated placeholder
                    // word, never user-typed text.
                    if (editorCaption.Text == HelperMethods.GetTranslationText("Caption", this.DataManager))
                        editorCaption.Text = "";
                };
            }

            // Minor Spacer
            sl_Body.Children.Add(new BoxView()
            {
                HeightRequest = 5,
                BackgroundColor = this.DataManager.Options.Transparent
            });

            // Comments
            Grid g_Comments = new Grid { ClassId = "Disable", AutomationId = "nws_Disable" };
            g_Comments.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            g_Comments.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The flag is reset before the image below reads it, so the comments radio always
            // starts unselected.
            isDisableComments = false;
            Image i_Comments = new Image
            {
                ClassId = "Disable",
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Source = (isDisableComments ? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png") : ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png"))
            };
            // Unlike tap_Selection, this recognizer gets its handler unconditionally.
            g_Comments.GestureRecognizers.Add(tap_Disable);
            tap_Disable.Tapped += Tap_Disable_Tapped;
            g_Comments.Children.Add(i_Comments);
            g_Comments.Children.Add(
                new Label
                {
                    Text = HelperMethods.GetTranslationText("Disable Comments", this.DataManager),
                    TextColor = dataManager.Options.AlternativeColorTextDarkBG,
                    FontSize = dataManager.Options.SecondaryTextSize,
                    FontFamily = this.DataManager.Options.TextFamily,
                    Margin = new Thickness(5, 5, 0, 0)
                },
              1,
              0
            );
            // The grid is added directly to sl_Body, which Tap_Disable_Tapped relies on when it
            // casts the grid's parent.
            sl_Body.Children.Add(g_Comments);

            // Minor Spacer
            sl_Body.Children.Add(new BoxView()
            {
                HeightRequest = 5,
                BackgroundColor = this.DataManager.Options.Transparent
            });

            // Publish Button
            btn_Publish = new BackgroundButton
            {
                AutomationId = "nws_Publish",
                Text = HelperMethods.GetTranslationText("Publish", this.DataManager),
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                FontSize = this.DataManager.Options.PrimaryTextSize,
                CornerRadius = this.DataManager.Options.MainButtonBorders
            };
            // Every publish starts here, and Btn_Publish_Clicked validates the form before
            // anything is sent.
            btn_Publish.Clicked += Btn_Publish_Clicked;
            sl_Body.Children.Add(btn_Publish);

            // With a page background image, a grid stacks the image under sl_Body and sl_Body is
            // made transparent so the image shows through. In both cases the content scrolls.
            if (dataManager.Options.PageBackgroundImageSource != null)
            {
                var grid = new Grid();
                grid.Children.Add(new Image
                {
                    Source = dataManager.Options.PageBackgroundImageSource,
                    Aspect = Aspect.AspectFill
                });
                grid.Children.Add(sl_Body);
                sl_Body.BackgroundColor = Color.Transparent;
                this.Content = new ScrollView
                {
                    Content = grid,
                    Padding = 0,
                };
            }
            else
            {
                this.Content = new ScrollView { Content = sl_Body, Padding = 0 };
            }
        }

        /// <summary>
        /// Toggles isDisableComments and redraws the comments radio to match.
        /// </summary>
        private void Tap_Disable_Tapped(object sender, EventArgs e)
        {
            // The sender is the tapped grid, and its Parent is cast to StackLayout. This holds
            // because the comments grid is a direct child of sl_Body.
            Grid g_Image = (Grid)sender;

            StackLayout sl_Body = (StackLayout)g_Image.Parent;

            if (isDisableComments)
            {
                isDisableComments = false;
            }
            else
            {
                isDisableComments = true;
            }

            // This finds the comments grid by its AutomationId containing "Disable". Its image
            // shows the selected radio while comments are disabled.
            foreach (Grid g_Option in sl_Body.Children.Where(w => w is Grid && w.AutomationId.Contains("Disable")))
            {
                foreach (Image img in g_Option.Children.Where(w => w is Image))
                {
                    // The image's ClassId "Disable" equals the grid's, so that image follows the
                    // flag. Any other image found in a matching grid is cleared.
                    if (img.ClassId == g_Image.ClassId)
                    {
                        img.Source = (isDisableComments ? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png") : ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png"));
                    }
                    else
                    {
                        img.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                    }
                }
            }
        }

        /// <summary>
        /// This lists the .gif files found in external storage and returns the bytes of the one
        /// picked. It returns an empty array on cancel, on no GIFs or on any failure.
        /// </summary>
        async Task<byte[]> UploadGIFAndroid()
        {
            // The outer catch turns any failure in listing, picking or folder lookup into an alert
            // and an empty result.
            try
            {
                List<string> Paths = settingsManager.GetExternalStorage();
                List<string> ImagePathList = new List<string>();
                string FolderPath = "";

                // The folder comes from the first listed path. With no paths the fallback folder
                // below is set, but the loop then adds nothing and the "no GIFs" alert follows.
                if (Paths.Count > 0)
                {
                    // The folder is the first path with its file name removed. For example
                    // "/storage/x/a.gif" gives "/storage/x/". The names offered are then relative
                    // to that folder.
                    string[] ParthSpit = Paths.First().Split('/');
                    FolderPath = Paths.First().Replace(ParthSpit.Last(), "");
                }
                else
                {
                    FolderPath = "/storage/emulated/0/Download/";
                }

                foreach (var item in Paths)
                {
                    // The extension is whatever follows the last dot. With no dot, LastIndexOf
                    // gives -1, so the whole path is compared.
                    string extention = item.Substring(item.LastIndexOf(".") + 1);
                    // The match is case-sensitive, so "A.GIF" is not listed.
                    if (extention == "gif")
                    {
                        // Removing the folder prefix leaves names relative to that folder. For
                        // example, with folder "/storage/x/" the path "/storage/x/a.gif" is
                        // offered as "a.gif".
                        ImagePathList.Add(item.Replace(FolderPath, ""));
                    }
                }

                if (ImagePathList.Count > 0)
                {
                    var result = await this.DisplayActionSheet("Pick an Item", "Back", null, ImagePathList.ToArray());
                    // A null result means the sheet was dismissed without a choice.
                    if (result != null)
                    {
                        // The chosen name is looked up inside FolderPath. Only the found file's
                        // Name is passed to SaveFiles, and its result is returned as the GIF
                        // bytes.
                        IFolder folder = await PCLStorage.FileSystem.Current.GetFolderFromPathAsync(FolderPath);
                        try
                        {
                            var file = await folder.GetFileAsync(result);
                            var bytes = settingsManager.SaveFiles(file.Name);
                            return bytes;
                        }
                        catch (Exception e)
                        {
                            var stack = e.ToString();
                        }
                    }
                    return new byte[0];
                }
                else
                {
                    await this.DisplayAlert("Alert", "There are no GIFs in your downloads storage to upload", "OK");
                    return new byte[0];
                }
            }
            catch
            {
                // The alert is posted to the main thread and not awaited, so the empty result is
                // returned at once.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Oops", "Device doesn't support uploading gifs at this time", "OK");
                });
                return new Byte[0];
            }
        }

        /// <summary>
        /// This reads a GIF picked from the photo library through the platform asset library, using
        /// the album path with its "GIF?id=" and "&amp;ext=GIF" parts removed.
        /// </summary>
        async Task<byte[]> UploadGIFIOS()
        {
            var folder = PCLStorage.FileSystem.Current.LocalStorage;

            // MediaController runs the pick. A null photo means nothing was chosen.
            var (contentType, photo) = await MediaController.GetPhotoFromUserAction(DataManager);

            if (photo == null)
            {
                await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager),
                        HelperMethods.GetTranslationText("Please select a photo", DataManager),
                        HelperMethods.GetTranslationText("Close", DataManager));
                return new Byte[0];
            }
            else
            {
                fileUpload = new FileUpload();

                string NewPath = "";

                // On Android NewPath stays empty, and only the album-path branch builds it.
                if (Device.RuntimePlatform == "Android")
                {

                    string FileExtension = photo.Path.FileExtention();
                    string extention = FileExtension.Substring(FileExtension.LastIndexOf(".", StringComparison.OrdinalIgnoreCase) + 1);
                    var result = extention.ToUpper() == "GIF";
                }
                else
                {
                    // On platforms other than Android, the album path carries the media type after
                    // "ext=".
                    string AlbumFileExtension = photo.AlbumPath.FileExtention();

                    string GifExtension = "GIF";
                    // If "ext=" is absent, IndexOf gives -1 and the substring starts at index 3.
                    string extention = AlbumFileExtension.Substring(AlbumFileExtension.IndexOf("ext=", StringComparison.OrdinalIgnoreCase) + 4);
                    var result = extention.ToUpper() == GifExtension;
                    // The removal is case-sensitive. For example, "GIF?id=ABC&ext=GIF" becomes
                    // "ABC", while lowercase "gif" parts are left in place.
                    NewPath = AlbumFileExtension.Replace(GifExtension + "?id=", "")
                        .Replace("&ext=" + GifExtension, "");

                }

                // The asset library call receives NewPath, which is still empty on Android.
                return IDevice.GetAssetsLibrary(NewPath);

            }


        }

        /// <summary>
        /// Marks the tapped recipient option, resets the recipient list, and sets the flags and
        /// visibility for the chosen mode.
        /// </summary>
        private void Tap_Selection_Tapped(object sender, EventArgs e)
        {
            Grid g_Image = (Grid)sender;

            // The option grids are direct children of sl_Body, so the tapped grid's Parent is the
            // body layout to search.
            StackLayout sl_Body = (StackLayout)g_Image.Parent;

            // The option grids are found by AutomationId containing "Selection". The image whose
            // ClassId matches the tapped grid's ClassId is marked selected, and all the others are
            // cleared.
            foreach (Grid g_Option in sl_Body.Children.Where(w => w is Grid && w.AutomationId.Contains("Selection")))
            {
                foreach (Image img in g_Option.Children.Where(w => w is Image))
                {
                    if (img.ClassId == g_Image.ClassId)
                    {
                        img.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png");
                    }
                    else
                    {
                        img.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                    }
                }
            }

            // Clear selected recipients
            l_Recipients.Clear();

            // ClassId decides the mode. FormIsValid and Btn_Publish_Clicked later read the flags
            // and l_Recipients set here.
            switch (g_Image.ClassId)
            {
                case "Everyone":
                    {
                        // Everyone: the recipient list stays empty, so the item goes out with
                        // GlobalNews 1, and validation passes on the flag.
                        btn_SelectRecipients.IsVisible = false;
                        FixPostToEveryone = true;
                        SendToEveryoneAtSite = false;
                        sv_RecipientsScroller.IsVisible = false;
                        break;
                    }
                case "Site":
                    {
                        btn_SelectRecipients.IsVisible = false;
                        FixPostToEveryone = false;
                        // Site: the single Site recipient is sent in ToSiteIds, and the flag is
                        // sent as NotJustDescendants=1.
                        SendToEveryoneAtSite = true;
                        // With no SiteId the recipient is sent as site 0.
                        l_Recipients.Add(new Recipient() { Type = "Site", Id = DataManager.MultiUser.SiteId == null ? 0 : DataManager.MultiUser.SiteId.Value });
                        sv_RecipientsScroller.IsVisible = false;
                        break;
                    }
                case "Custom":
                    {
                        // Custom: recipients must come from the picker. Until some are chosen,
                        // validation fails and reopens the picker.
                        btn_SelectRecipients.IsVisible = true;
                        FixPostToEveryone = false;
                        SendToEveryoneAtSite = false;
                        sv_RecipientsScroller.IsVisible = true;
                        // "Custom" also clears the filters and the count label, so the picker
                        // opens empty.
                        l_Recipients.Clear();
                        l_Filters.Clear();
                        lbl_Recipeints.Text = "";
                        break;
                    }
            }

        }

        /// <summary>
        /// Only one caption editor exists per page: e_Caption for text items, editorCaption for the
        /// others. This relies on exactly one of them being non-null.
        /// </summary>
        private void ToggleForm(bool Enabled)
        {
            // Called with false before the create call, and with true when validation fails or the
            // create call fails.
            btn_Publish.IsEnabled = Enabled;
            btn_SelectRecipients.IsEnabled = Enabled;
            if (btn_RemoveMedia != null) btn_RemoveMedia.IsEnabled = Enabled;
            if (btn_SelectImage != null) btn_SelectImage.IsEnabled = Enabled;
            if (btn_SelectVideo != null) btn_SelectVideo.IsEnabled = Enabled;
            // The headline and body editors are locked together with the buttons, so the text
            // cannot change while the item is being sent.
            e_Title.IsEnabled = Enabled;

            if (e_Caption != null) e_Caption.IsEnabled = Enabled;
            else editorCaption.IsEnabled = Enabled;
            if (e_Content != null) e_Content.IsEnabled = Enabled;
        }

        /// <summary>
        /// Sends one chunk and returns; UploadFilePartCompleted calls back in here on "Success", so
        /// chunks go out strictly one after another. Once the list is empty, EndNewsUpload is sent
        /// instead. The chunk count must never be bumped by anything else between calls.
        /// </summary>
        private void UploadNextChunk()
        {
            // Worked example for 100000 bytes: chunks of 46080, 46080 and 7840 bytes go out as
            // ChunkNo 1, 2 and 3, and the fourth call sends EndNewsUpload.
            if (l_BytesToUpload.Count > 0)
            {
                // Extract the next 'chunk' of bytes to upload
                Byte[] BytesChunk = l_BytesToUpload.Take(i_UploadChunkSize).ToArray();

                // Remove next chunk of bytes
                l_BytesToUpload.RemoveRange(0, BytesChunk.Length);

                // Increase chunkNo
                i_CurrentChunkNo += 1;

                // Upload next chunk

                DataManager.DataAccess.GetData("UploadFilePart"
                    , new List<Param>
                    {
                    new Param("Session", DataManager.SessionId)
                    , new Param("Id", i_NewsId)
                    , new Param("Extension", s_UploadFileExtension.Replace(".", ""))
                    , new Param("Container", "newsmedia")
                    , new Param("ChunkNo", i_CurrentChunkNo)
                    , new Param("BytesBase64String", Convert.ToBase64String(BytesChunk))
                    }
                , UploadFilePartCompleted);

            }
            else
            {
                // All Chunks have finished uploading
                // Post the newsItem
                DataManager.DataAccess.GetData("EndNewsUpload"
                    , new List<Param>
                    {
                    new Param("Session", DataManager.SessionId)
                    , new Param("Id", i_NewsId)
                    , new Param("FileExtension", s_UploadFileExtension)
                    }
                , EndNewsUploadCompleted);
            }

            // The label update is queued after each request, including the EndNewsUpload one. By
            // then the list is empty, so the label reads 100%.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // The progress is computed from bytes already removed from the list. With a
                    // total of 100000 and 53920 left, this shows 46%. The empty catch also
                    // swallows the failure when the total is 0, which makes 0/0 a NaN.
                    lbl_MediaStatus.Text = HelperMethods.GetTranslationText("Uploading", this.DataManager) + "... " + Convert.ToInt32(Math.Round((Convert.ToDouble(i_TotalBytesToUpload - l_BytesToUpload.Count) / Convert.ToDouble(i_TotalBytesToUpload) * 100), 0)).ToString() + "%";
                }
                catch { }
            });
        }

        /// <summary>
        /// Completion callback for each chunk. All UI work from here is marshalled to the main
        /// thread.
        /// </summary>
        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                // If the reply cannot be read, the catch closes the page and shows the full
                // exception text.
                StringResult sr = DataManager.DataAccess.GetObject<StringResult>(result);
                // The server answers each chunk with text. Only "Success" continues; any other
                // text is shown as the failure reason and the page is closed.
                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    if (sr.Value == "Success")
                    {
                        // Continues the chain with the next chunk, or with the end call when no
                        // bytes are left.
                        UploadNextChunk();
                    }
                    else
                    {
                        // The page is popped before the alert is shown, so the user lands on the
                        // previous page with the failure message.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Navigation.PopAsync();
                            this.DisplayAlert(HelperMethods.GetTranslationText("Upload Failed", this.DataManager),
                            sr.Value,
                            "OK");
                        });
                    }
                }
                else
                {
                    // An empty or whitespace reply is reported as an unknown error.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.Navigation.PopAsync();
                        this.DisplayAlert(HelperMethods.GetTranslationText("Upload Failed", this.DataManager),
                        HelperMethods.GetTranslationText("Unknown Error", this.DataManager),
                        "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Navigation.PopAsync();
                    this.DisplayAlert(HelperMethods.GetTranslationText("Upload Failed", this.DataManager),
                        ex.ToString(),
                        "OK");
                });
            }
        }

        /// <summary>
        /// Completion callback for EndNewsUpload, the last server step for media items.
        /// </summary>
        private void EndNewsUploadCompleted(IAsyncResult result)
        {
            try
            {
                BoolResult br = DataManager.DataAccess.GetObject<BoolResult>(result);
                // Only a true result reports completion. A false one closes the page and reports
                // the failure, with sleep mode back on.
                if (br.Value)
                {
                    // Success hands over to PublishComplete, which does its own main-thread work.
                    PublishComplete();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<Bravatec.Xamarin.Forms.ISettingsManager>().SetSleepMode(true);
                        this.Navigation.PopAsync();
                        this.DisplayAlert(HelperMethods.GetTranslationText("Upload Failed", this.DataManager),
                        HelperMethods.GetTranslationText("Unknown Error", this.DataManager),
                        "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown here, whereas the chunk callback shows the
                // full exception text.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Navigation.PopAsync();
                    this.DisplayAlert(HelperMethods.GetTranslationText("Error", this.DataManager), ex.Message,
                        "OK");
                });
            }
        }

        /// <summary>
        /// Shared ending for text and media items. Everything runs in one async lambda on the main
        /// thread.
        /// </summary>
        private void PublishComplete()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // The parent news list is refreshed before the confirmation appears.
                    if (np_ParentNewsPage != null)
                    {
                        np_ParentNewsPage.RefreshNews();
                    }
                    string DisplayMessage = "";
                    // The server's recipient count of 0 is taken to mean the post went to the
                    // feed.
                    if (i_TotalRecipients == 0)
                    { DisplayMessage = HelperMethods.GetTranslationText("News published to the news feed", this.DataManager); }
                    else
                    { DisplayMessage = HelperMethods.GetTranslationText("News published to selected recipients", this.DataManager); }

                    // Video items add a processing notice to the message.
                    if (s_NewsType == "Video") { DisplayMessage = DisplayMessage + "\n\n" + HelperMethods.GetTranslationText("Your video will be available once it is processed; this may take a few minutes", this.DataManager); }
                    
                    // Popping waits until the alert is dismissed.
                    await DisplayAlert(HelperMethods.GetTranslationText("News Published", this.DataManager), DisplayMessage, "OK");
                    await Navigation.PopAsync();

                    // After this page is popped, the parent type-picker page is closed too,
                    // returning to the news list.
                    nc_ParentNewsCreatePage.Pop();
                }
                catch (Exception) { }

                // Sleep mode
                DependencyService.Get<Bravatec.Xamarin.Forms.ISettingsManager>().SetSleepMode(true);
            });
        }

        /// <summary>
        /// Checks run in order: recipients, then headline, then the type's body or media. The first
        /// failure shows its alert and returns false.
        /// </summary>
        private bool FormIsValid(Boolean ShowMessages)
        {
            // "Everyone" passes by its flag and "Site" by its added recipient. An empty custom
            // selection opens the picker again along with the alert.
            if (l_Recipients.Count == 0 && !FixPostToEveryone)
            {
                // Neither the push nor the alert is awaited, so the picker opens while the alert
                // is shown.
                Navigation.PushAsync(new CustomSelectionPicker(this.DataManager, this, l_Recipients, l_Filters, false));
                DisplayAlert(HelperMethods.GetTranslationText("No Recipient", this.DataManager), HelperMethods.GetTranslationText("Please select one or more recipients", this.DataManager), "OK");
                return false;
            }

            if (string.IsNullOrWhiteSpace(e_Title.Text))
            {
                DisplayAlert(HelperMethods.GetTranslationText("No Headline", this.DataManager),
                    HelperMethods.GetTranslationText("Please enter a headline", this.DataManager),
                    "OK");

                return false;
            }

            switch (s_NewsType)
            {
                case "Text":
                    {
                        // e_Content exists only for "Text" items, and this is the only case that
                        // reads it.
                        if (string.IsNullOrWhiteSpace(e_Content.Text))
                        {
                            DisplayAlert(HelperMethods.GetTranslationText("No Content", this.DataManager),
                                HelperMethods.GetTranslationText("Please enter some content", this.DataManager),
                                "OK");

                            return false;
                        }
                        break;
                    }
                case "Image":
                    {
                        // Media types pass this check once any bytes have been picked.
                        if (l_BytesToUpload.Count == 0)
                        {
                            DisplayAlert(HelperMethods.GetTranslationText("No Image Selected", this.DataManager),
                                HelperMethods.GetTranslationText("Please select an image", this.DataManager),
                                "OK");

                            return false;
                        }
                        break;
                    }
                case "Video":
                    {
                        if (l_BytesToUpload.Count == 0)
                        {
                            DisplayAlert(HelperMethods.GetTranslationText("No Video Selected", this.DataManager),
                                HelperMethods.GetTranslationText("Please select a video", this.DataManager),
                                "OK");

                            return false;
                        }
                        break;
                    }
                case "GIF":
                    {
                        if (l_BytesToUpload.Count == 0)
                        {
                            DisplayAlert(HelperMethods.GetTranslationText("No GIF Selected", this.DataManager),
                                HelperMethods.GetTranslationText("Please select a GIF", this.DataManager),
                                "OK");

                            return false;
                        }
                        break;
                    }
            }


            // A type name other than the four known ones passes once recipients and headline are
            // set.
            return true;
        }

        /// <summary>
        /// This reads the picked image, straightens it by its EXIF orientation and stores the bytes
        /// for upload. A GIF is kept as picked, without rotation.
        /// </summary>
        async void SelectImage_Clicked(object sender, EventArgs e)
        {
            var (contentType, photo) = await MediaController.GetPhotoFromUserAction(this.DataManager);

            if (photo == null)
            {
                // User cancelled or no image taken
                return;
            }


            fileUpload = new FileUpload();

            string FileExtension = "";
            bool IsGif = false;
            // On Android the extension comes from the file path. A GIF is only accepted after the
            // user agrees to treat it as a still image.
            if (Device.RuntimePlatform == "Android")
            {
                // Whatever follows the last dot is upper-cased before the comparison, so "gif" and
                // "GIF" both count.
                FileExtension = photo.Path.FileExtention();
                string extention = FileExtension.Substring(FileExtension.LastIndexOf(".", StringComparison.OrdinalIgnoreCase) + 1);
                IsGif = (extention.ToUpper() == "GIF");
                if (IsGif)
                {
                    // Declining returns before anything is read, so the page stays as it was.
                    var result = await DisplayAlert("Warning", "Are you sure you want to convert a GIF into a still image?", "Yes", "No");
                    if (!result)
                    {
                        return;
                    }
                }
            }
            else if (photo.AlbumPath != null)
            {
                FileExtension = photo.AlbumPath.FileExtention();
                // On other platforms the album path carries the type after "ext=", and that
                // decides whether the file is a GIF.
                string extention = FileExtension.Substring(FileExtension.IndexOf("ext=", StringComparison.OrdinalIgnoreCase) + 4);
                IsGif = (extention.ToUpper() == "GIF");
            }

            // The file is read from photo.Path on every platform, even when the GIF bytes later
            // come from the asset library.
            byte[] imageBytes = DependencyService.Get<IFileStorage>().ReadAllBytes(photo.Path);
            byte[] rotatedImageBytes = imageBytes;

            if (IsGif == false)
            {
                // Only three orientations need turning: 180, 90 and 270 degrees. Every other value
                // still goes through the manipulator with 0.
                ExifLib.ExifOrientation orientation = ExifReader.ReadJpeg(new MemoryStream(imageBytes)).Orientation;

                switch (orientation)
                {
                    case ExifOrientation.BottomRight:
                        rotatedImageBytes = DependencyService.Get<IImageManipulator>().RotateFromBytes(imageBytes, 180);
                        break;
                    case ExifOrientation.RightTop:
                        rotatedImageBytes = DependencyService.Get<IImageManipulator>().RotateFromBytes(imageBytes, 90);
                        break;
                    case ExifOrientation.LeftBottom:
                        rotatedImageBytes = DependencyService.Get<IImageManipulator>().RotateFromBytes(imageBytes, 270);
                        break;
                    default:
                        rotatedImageBytes = DependencyService.Get<IImageManipulator>().RotateFromBytes(imageBytes, 0);
                        break;
                }
            }

            // An empty result from the manipulator falls back to the unrotated bytes.
            if (rotatedImageBytes.Length == 0)
                rotatedImageBytes = imageBytes;

            // For a GIF the stream holds the original bytes; otherwise it holds the rotated ones.
            using (MemoryStream photoStream = new MemoryStream(IsGif ? imageBytes : rotatedImageBytes))
            {
                // Non-GIF images take their extension from the photo path, with "jpg" passed to
                // the helper.
                s_UploadFileExtension = IsGif ? "gif" : photo.Path.FileExtention("jpg");
                // The flag is also set from the album path on iOS. There the GIF bytes come from
                // the asset library rather than the file read above.
                if (IsGif && Device.RuntimePlatform == "iOS")
                {
                    var path = FileExtension.Replace("GIF?id=", "").Replace("&ext=GIF", "");
                    l_BytesToUpload = IDevice.GetAssetsLibrary(path).ToList();
                }
                else
                {
                    // The stream only carries the bytes here, and they become the upload list.
                    l_BytesToUpload = photoStream.ToArray().ToList();
                }

                DataManager.RecordActivity(34, "News Add - Image Selected");

                // All good? Change page details
                lbl_MediaStatus.Text = HelperMethods.GetTranslationText("Image Selected", this.DataManager);
                // The select button is hidden and the remove button shown, so only one of the two
                // is available at a time.
                lbl_MediaStatus.IsVisible = true;
                btn_SelectImage.IsVisible = false;
                btn_SelectImage.IsEnabled = false;
                btn_RemoveMedia.IsVisible = true;
                btn_RemoveMedia.IsEnabled = true;
                photo.Dispose();
            }
        }

        /// <summary>
        /// Storage permission is checked first. If it is still refused after asking, the user is
        /// offered the app settings and nothing is selected.
        /// </summary>
        void SelectGIF_Clicked(object sender, EventArgs e)
        {
            // The click handler returns at once. The permission check and the pick run inside this
            // main-thread lambda.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (status != PermissionStatus.Granted)
                {
                    // The rationale notice is shown before the request only when the platform asks
                    // for it.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await this.DisplayAlert("Notice", "This app requires access to your storage. Please allow this permission in your settings.", "OK");
                    }

                    await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

                    // The status is checked again after the request, because the request's own
                    // result is not used.
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                    if (status != PermissionStatus.Granted)
                    {
                        // Choosing "OK" opens the app settings. Either way the method returns with
                        // nothing selected.
                        if (await DisplayAlert("Required Permission Not Approved", "In order to upload a document, you must first grant us the neccessary permissions", "OK", "Back"))
                        {
                            CrossPermissions.Current.OpenAppSettings();
                        }
                        return;
                    }
                }

                byte[] bytesToUpload = new byte[0];

                // Only Android looks for GIFs. On any other platform the bytes stay empty, so
                // nothing is selected.
                if (Device.RuntimePlatform == "Android")
                {
                    bytesToUpload = await UploadGIFAndroid();
                }
                // Empty bytes mean cancelled, none found or failed. In each case the page is left
                // unchanged.
                if (bytesToUpload.Length > 0)
                {
                    // Although the code is already on the main thread, the update is queued once
                    // more before the fields and controls change.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.l_BytesToUpload = bytesToUpload.ToList();
                        s_UploadFileExtension = "gif";
                        DataManager.RecordActivity(34, "News Add - Image Selected");

                        // All good? Change page details
                        lbl_MediaStatus.Text = HelperMethods.GetTranslationText("GIF Selected", this.DataManager);
                        lbl_MediaStatus.IsVisible = true;
                        btn_SelectImage.IsVisible = false;
                        btn_SelectImage.IsEnabled = false;
                        btn_RemoveMedia.IsVisible = true;
                        btn_RemoveMedia.IsEnabled = true;
                    });

                }
            });
        }


        /// <summary>
        /// Picks a video, copies its whole stream into the upload list, and switches the buttons
        /// the same way the image picker does.
        /// </summary>
        async void SelectVideo_Clicked(object sender, EventArgs e)
        {
            var (contentType, photo) = await MediaController.GetVideoFromUserAction(this.DataManager);

            if (photo == null)
            {
                // User cancelled or no video taken
                return;
            }

            fileUpload = new FileUpload();

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The whole video is read into memory before the selection completes.
                photo.GetStream().CopyTo(memoryStream);
                // Videos are always uploaded with the "mp4" extension, whatever the source file
                // is.
                s_UploadFileExtension = "mp4";
                this.l_BytesToUpload = memoryStream.ToArray().ToList();
                DataManager.RecordActivity(34, "News Add - Video Selected");

                // All good? Change page details
                lbl_MediaStatus.Text = HelperMethods.GetTranslationText("Video Selected", this.DataManager);
                lbl_MediaStatus.IsVisible = true;
                btn_SelectVideo.IsVisible = false;
                btn_SelectVideo.IsEnabled = false;
                btn_RemoveMedia.IsVisible = true;
                btn_RemoveMedia.IsEnabled = true;
                photo.Dispose();
            }
        }

        /// <summary>
        /// Removing the media empties the byte list, so validation will demand a new file before
        /// publishing.
        /// </summary>
        async void RemoveImage_Clicked(object sender, EventArgs e)
        {
            // Asks for confirmation first. Only "Yes" clears the media and restores the select
            // button.
            var Result = await DisplayAlert(HelperMethods.GetTranslationText("Notice", this.DataManager),
                HelperMethods.GetTranslationText("Are you sure you want to remove this attachment", this.DataManager),
                HelperMethods.GetTranslationText("Yes", this.DataManager),
                HelperMethods.GetTranslationText("Cancel", this.DataManager));

            if (Result == true)
            {
                // A new empty list replaces the old one, so FormIsValid asks for a new image
                // before publishing.
                l_BytesToUpload = new List<Byte>();
                btn_SelectImage.IsVisible = true;
                btn_SelectImage.IsEnabled = true;
                btn_RemoveMedia.IsVisible = false;
                btn_RemoveMedia.IsEnabled = false;
                lbl_MediaStatus.IsVisible = false;
                lbl_MediaStatus.IsEnabled = false;
            }
        }

        /// <summary>
        /// Behaves like RemoveImage_Clicked, because GIF items use btn_SelectImage too.
        /// </summary>
        async void RemoveGIF_Clicked(object sender, EventArgs e)
        {
            var Result = await DisplayAlert(HelperMethods.GetTranslationText("Notice", this.DataManager),
                HelperMethods.GetTranslationText("Are you sure you want to remove this attachment", this.DataManager),
                HelperMethods.GetTranslationText("Yes", this.DataManager),
                HelperMethods.GetTranslationText("Cancel", this.DataManager));

            if (Result == true)
            {
                l_BytesToUpload = new List<Byte>();
                btn_SelectImage.IsVisible = true;
                btn_SelectImage.IsEnabled = true;
                btn_RemoveMedia.IsVisible = false;
                btn_RemoveMedia.IsEnabled = false;
                lbl_MediaStatus.IsVisible = false;
                lbl_MediaStatus.IsEnabled = false;
            }
        }

        /// <summary>
        /// Video version of the remove handler. It toggles btn_SelectVideo, and its question gets a
        /// trailing "?".
        /// </summary>
        async void RemoveVideo_Clicked(object sender, EventArgs e)
        {
            var Result = await DisplayAlert(HelperMethods.GetTranslationText("Notice", this.DataManager),
                HelperMethods.GetTranslationText("Are you sure you want to remove this attachment", this.DataManager) + "?",
                HelperMethods.GetTranslationText("Yes", this.DataManager),
                HelperMethods.GetTranslationText("Cancel", this.DataManager));

            if (Result == true)
            {
                l_BytesToUpload = new List<Byte>();
                btn_SelectVideo.IsVisible = true;
                btn_SelectVideo.IsEnabled = true;
                btn_RemoveMedia.IsVisible = false;
                btn_RemoveMedia.IsEnabled = false;
                lbl_MediaStatus.IsVisible = false;
                lbl_MediaStatus.IsEnabled = false;
            }
        }

        /// <summary>
        /// Validates the form, builds the News_View and the recipient query, and creates the item
        /// through the API. It then either finishes a text item or starts the chunk upload.
        /// </summary>
        async void Btn_Publish_Clicked(object sender, EventArgs e)
        {
            DataManager.RecordActivity(34, "News - Create Item - Publish Button");

            // Failed validation leaves the form enabled. Only a valid form is disabled, until
            // publish finishes or fails.
            if (!FormIsValid(true))
            {
                ToggleForm(true);
            }
            else
            {
                btn_RemoveMedia.IsEnabled = false;

                ToggleForm(false);

                // Media items send an empty NewsContent.
                string NewsContent = "";
                int Active = 0;
                if (s_NewsType == "Text")
                {
                    // Only text items are created with Active = 1. Media items go out with Active
                    // 0 before their chunks are uploaded.
                    Active = 1;
                    // Lines are split only on "\n", so a "\r" before it stays inside the run text.
                    string[] Lines = e_Content.Text.Split(new string[] { "\n" }, StringSplitOptions.None);
                    // Each line becomes its own Run followed by a LineBreak, its markup characters
                    // escaped. For example "a\nb & c" becomes
                    // "<Run>a</Run><LineBreak /><Run>b &amp; c</Run><LineBreak />".
                    foreach (string Line in Lines) { NewsContent = NewsContent + "<Run>" + System.Security.SecurityElement.Escape(Line) + "</Run><LineBreak />"; }
                }

                string Caption = "";
                // e_Caption exists only for text items, so whether it is set decides which editor
                // is read.
                if (e_Caption != null)
                {
                    Caption = !string.IsNullOrWhiteSpace(e_Caption.Text) ? e_Caption.Text : "";
                }
                else
                {
                    // The caption is treated as empty when it still equals the translated
                    // placeholder word "Caption", matching the clearing done on focus.
                    Caption = !string.IsNullOrWhiteSpace(editorCaption?.Text) && editorCaption?.Text != HelperMethods.GetTranslationText("Caption", DataManager) ? editorCaption.Text : "";
                }

                // GIF items are created with NewsType "Image", and in what this page sends only
                // the "gif" upload extension marks them as GIFs. GlobalNews is 1 only when
                // l_Recipients is empty, which is the "Everyone" case.
                News_View nv = new News_View
                {
                    NewsTitle = e_Title.Text,
                    MultiId = this.DataManager.MultiUser.MultiId,
                    CreateId = this.DataManager.MultiUser.MultiUserId,
                    NewsType = s_NewsType == "GIF" ? "Image" : s_NewsType,
                    NewsContent = NewsContent,
                    Caption = Caption,
                    Active = Active,
                    AllowComments = isDisableComments ? 0 : 1,
                    GlobalNews = this.l_Recipients.Any() ? 0 : 1,
                    NewsId = 0,
                };

                string query = "?";
                // User entries whose Id equals the poster's own MultiUserId are left out, so ids
                // from the picker go out as comma lists such as "12,40".
                query += this.l_Recipients.Any(a => a.Type == "User" && !(a.Id == this.DataManager.MultiUser.MultiUserId)) ? "&ToMultiUserIds=" + string.Join(",", this.l_Recipients.Where(a => a.Type == "User" && !(a.Id == this.DataManager.MultiUser.MultiUserId)).Select(s => s.Id.ToString())) : "";
                // Positions and divisions can come only from the picker. The Site option's single
                // recipient lands in ToSiteIds.
                query += this.l_Recipients.Any(a => a.Type == "Position") ? "&ToPositionIds=" + string.Join(",", this.l_Recipients.Where(a => a.Type == "Position").Select(s => s.Id.ToString())) : "";
                query += this.l_Recipients.Any(a => a.Type == "Site") ? "&ToSiteIds=" + string.Join(",", this.l_Recipients.Where(a => a.Type == "Site").Select(s => s.Id.ToString())) : "";
                query += this.l_Recipients.Any(a => a.Type == "Division") ? "&ToDivisionIds=" + string.Join(",", this.l_Recipients.Where(a => a.Type == "Division").Select(s => s.Id.ToString())) : "";
                // This is a count of MyStaff entries with Id 0, not a flag, so two such entries
                // would send 2.
                query += "&SendToAllDescendants=" + this.l_Recipients.Count(c => c.Type == "MyStaff" && c.Id == 0);
                query += "&NotJustDescendants=" + (this.SendToEveryoneAtSite ? "1" : "0");

                // SendToAllDescendants is always appended, so the query is never a bare "?". This
                // only strips the leading '&'. For example
                // "?&ToSiteIds=4&SendToAllDescendants=0&NotJustDescendants=1" becomes
                // "?ToSiteIds=4&SendToAllDescendants=0&NotJustDescendants=1".
                query = (query).Replace("?&", "?");

                // The API call runs on the thread pool and is awaited, so the UI thread is free
                // until it answers. Every UI change after it is marshalled back with
                // BeginInvokeOnMainThread.
                var (success, objReturn) = await Task.Run(() => this.DataManager.api.CallApiAsync<CreateNewsResult>(
                    "/v1/news/New" + query,
                     RequestMethod.POST,
                    nv));

                // objReturn is read only on success.
                if (success)
                {
                    this.i_NewsId = objReturn.NewsId;
                    this.i_TotalRecipients = objReturn.TotalRecipients;

                    // Text items carry no media, so they complete right after creation. All other
                    // types must upload l_BytesToUpload against the new id.
                    if (s_NewsType == "Text")
                    {
                        // Text items are created active and need no upload, so the publish
                        // finishes here.
                        this.PublishComplete();
                        return;
                    }
                    else
                    {
                        // Sleep mode is turned off before the chunks start. PublishComplete, or
                        // the failure branch of the end call, turns it back on.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Sleep mode
                            DependencyService.Get<Bravatec.Xamarin.Forms.ISettingsManager>().SetSleepMode(false);

                            i_CurrentChunkNo = 0;
                            // The total must be captured before the first chunk is removed, or the
                            // progress percentage has no base.
                            i_TotalBytesToUpload = l_BytesToUpload.Count;
                            // Starts the callback chain. From here UploadFilePartCompleted drives
                            // each further chunk.
                            UploadNextChunk();
                        });


                        return;
                    }
                }
                else
                {
                    // This failure re-enables the form, so the user can change the item and
                    // publish again.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ToggleForm(true);
                        this.DisplayAlert(HelperMethods.GetTranslationText("Error", this.DataManager), "News item failed to publish", "OK");
                    });

                    return;
                }
            }
        }

        /// <summary>
        /// Empties the recipient list and the count label but leaves the strip visible.
        /// </summary>
        internal void ClearRecipients()
        {
            l_Recipients.Clear();
            sv_RecipientsScroller.IsVisible = true;
            lbl_Recipeints.Text = "";
        }

        internal void AddRecipients(List<Recipient> l_SelectedRecipients, List<Recipient> l_SelectedFilters)
        {
            // These are the picker's own lists, not copies, so later changes made there show here.
            l_Recipients = l_SelectedRecipients;
            l_Filters = l_SelectedFilters;
            // The count text is built without translation. For example, three recipients show "3
            // Recipients Selected".
            lbl_Recipeints.Text = l_SelectedRecipients.Count > 0 ? l_SelectedRecipients.Count.ToString() + " Recipients Selected" : "";

            sv_RecipientsScroller.IsVisible = true;
        }

        /// <summary>
        /// Removes the first recipient whose Id and Type both match, then removes its display grid,
        /// and hides the strip when it has no children left.
        /// </summary>
        internal void RemoveRecipient(Recipient RecipientInfo)
        {
            // Remove from list of current recipients
            var RemoveRecipient = l_Recipients.FirstOrDefault(f => f.Id == RecipientInfo.Id && f.Type == RecipientInfo.Type);
            if (RemoveRecipient != null)
            { l_Recipients.Remove(RemoveRecipient); }

            // Remove from displayed recipients
            var RecipientToRemove = sl_Recipients.Children.OfType<Grid>().FirstOrDefault(f => f.ClassId == RecipientInfo.Type + "-" + RecipientInfo.Id.ToString());
            if (RecipientToRemove != null)
            {
                sl_Recipients.Children.Remove(RecipientToRemove);
            }

            if (sl_Recipients.Children.Count == 0)
            {
                sv_RecipientsScroller.IsVisible = false;
            }
        }
    }


}
