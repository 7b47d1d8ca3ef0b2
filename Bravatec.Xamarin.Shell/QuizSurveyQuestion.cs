/*
 * Builds one full-screen multiple-choice quiz question page, records the player's answer and
 * awards league points, then opens the next question or the round total. The constructor lays out
 * the grid, parses the question parameters into answer buttons and starts loading feedback and
 * timing settings. When it is given no Length, it chains GetLookupFeedbackCompleted and
 * GetQuestionFeedbackCompleted before DrawTimerOrNextButton; otherwise it calls
 * DrawTimerOrNextButton directly. An answer tap or an expired countdown goes through
 * ShowCorrectAnswer, InsertSurveyAnswer, InsertLeaguePoints and NavigateToNextPage. Each later
 * page is built with the same question list, feedback list, duration and timer mode, so only the
 * first page of a run queries those settings.
 */
using Bravatec.Xamarin.Forms;
using FFImageLoading;
using FFImageLoading.Forms;
using HtmlAgilityPack;
using Plugin.SimpleAudioPlayer;
using SlideOverKit;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Each instance shows one question; pages for later questions are pushed on top of it, and the
    /// round total is shown after the last one.
    /// </summary>
    public class QuizSurveyQuestion : ContentPage
    {
        #region Properties

        /// <summary>
        /// All stored-procedure calls and the colour, font and image options come from this object.
        /// </summary>
        DataManager dm;
        /// <summary>
        /// Set while parsing QuestionParameters; an answer button counts as correct only when its
        /// text equals this string exactly.
        /// </summary>
        string CorrectAnswer = "";
        string ImageURL = "";
        /// <summary>
        /// Button texts parsed from the part of QuestionParameters after the first "~".
        /// </summary>
        List<string> QuestionAnswers = new List<string>();
        Generic_Configuration yourTeam;
        /// <summary>
        /// Countdown length in seconds; it stays 15 unless a Length argument or a configuration
        /// value replaces it.
        /// </summary>
        public int LengthOfDuration = 15;
        Generic_SurveySection sl_CurrentRound;
        Generic_SurveyQuestion sq_CurrentQuestion;
        /// <summary>
        /// Both timer views start as field instances that are not on the page; only automatic mode
        /// swaps in versions that are added to the grid.
        /// </summary>
        BoxView bv_Timer = new BoxView();
        Grid g_main;
        /// <summary>
        /// Read once, when the page object is created, from the current main page; these values
        /// drive the small-screen checks, the image size and the start offset of the timer bar.
        /// </summary>
        double screenWidthSize = Application.Current.MainPage.Width;
        double screenHeight = Application.Current.MainPage.Height;
        /// <summary>
        /// True for question type 28; this adds an image row at the top and shifts every other row
        /// index down by one.
        /// </summary>
        bool b_ImageQuestionType = false;
        Label lbl_Timer = new Label();
        public bool b_AutomaticDuration;
        /// <summary>
        /// The question with the next higher QuestionOrder, or null on the last question, which
        /// switches the flow to the round total.
        /// </summary>
        Generic_SurveyQuestion sq_NextQuestion;
        List<Generic_SurveyQuestion> l_Questions = new List<Generic_SurveyQuestion>();
        StackLayout sl_Questions;
        //Colours
        Color correctGreen = Color.FromHex("2FC891");
        Color incorrectRed = Color.FromHex("FE5C6A");
        /// <summary>
        /// Pairs of feedback key ("Correct", "Incorrect" or "Time Run Out") and message; a key may
        /// appear several times, and one matching message is picked at random.
        /// </summary>
        List<KeyValuePair<string, string>> l_Feedback = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Set by the first answer, by a timeout or by quitting; it blocks further answers and
        /// stops both countdown timers at their next tick.
        /// </summary>
        bool b_AnswerChosen = false;
        List<Generic_Configuration> l_Lookup = new List<Generic_Configuration>();
        Generic_SurveyAssign currentAssign;
        /// <summary>
        /// Timer-bar colours keyed by the number of half-seconds left; the warning timer in
        /// DrawTimerOrNextButton looks up keys 10 down to 1 here.
        /// </summary>
        List<KeyValuePair<int, Color>> l_RedWarning = new List<KeyValuePair<int, Color>>()
        {
            new KeyValuePair<int, Color>(10,Color.FromHex("D2D2D2")),
            new KeyValuePair<int, Color>(9,Color.FromHex("D6C6C7")),
            new KeyValuePair<int, Color>(8,Color.FromHex("DABABD")),
            new KeyValuePair<int, Color>(7,Color.FromHex("DFAEB2")),
            new KeyValuePair<int, Color>(6,Color.FromHex("E3A2A8")),
            new KeyValuePair<int, Color>(5,Color.FromHex("E8979E")),
            new KeyValuePair<int, Color>(4,Color.FromHex("EC8B93")),
            new KeyValuePair<int, Color>(3,Color.FromHex("F07F89")),
            new KeyValuePair<int, Color>(2,Color.FromHex("F5737E")),
            new KeyValuePair<int, Color>(1,Color.FromHex("F96774")),
            new KeyValuePair<int, Color>(0,Color.FromHex("FE5C6A"))
        };

        /// <summary>
        /// Each player is loaded with its sound at the end of the constructor and played on the
        /// matching event.
        /// </summary>
        ISimpleAudioPlayer playerInCorrect = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
        ISimpleAudioPlayer playerCorrect = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
        ISimpleAudioPlayer playerTimeElapsed = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
        ISimpleAudioPlayer playerCountdownTick = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();

        #endregion

        /// <summary>
        /// Returning true consumes the hardware back button, so the only way off this page is the
        /// quit icon or the answer flow.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Survey question object (Multichoice only)
        /// </summary>
        /// <param name="data">Datamanager</param>
        /// <param name="sl_Round">Current round that this question is for</param>
        /// <param name="l_Q">All questions this round relates to</param>
        /// <param name="sq_Question">Current question being shown</param>
        /// <param name="b_AutomateTimer">If the coutdown is automatic or the user manually goes to the next question</param>
        /// <param name="Length">The length in seconds of the question countdown</param>
        public QuizSurveyQuestion(DataManager data, Generic_SurveySection sl_Round, List<Generic_SurveyQuestion> l_Q, Generic_SurveyQuestion sq_Question, Generic_SurveyAssign gs_CurrentAssign, Generic_Configuration gc_yourTeam, bool b_AutomateTimer = false, int? Length = null, List<KeyValuePair<string, string>> l_FB = null)
        {
            // Any exception during construction, including parsing errors or an empty answer list,
            // falls into the catch block, which sends the user back to the quiz home page.
            try
            {
                dm = data;
                yourTeam = gc_yourTeam;
                sl_CurrentRound = sl_Round;
                sq_CurrentQuestion = sq_Question;
                currentAssign = gs_CurrentAssign;
                if(l_FB != null)
                {
                    // A copy is taken, so feedback added later by this page does not change the
                    // caller's list.
                    l_Feedback = l_FB.ToList();
                }

                l_Questions = l_Q.ToList();

                b_AutomaticDuration = b_AutomateTimer;
                if (Length != null)
                {
                    // A Length argument is also what marks this page as a follow-on question,
                    // which skips the feedback and configuration lookups further down.
                    LengthOfDuration = (int)Length;
                }

                NavigationPage.SetHasNavigationBar(this, true);
                NavigationPage.SetHasBackButton(this, false);
                // Example: QuestionOrder 3 in a list of 8 questions gives "(Q 3 / 8) " followed by
                // the round title.
                Title = "(Q " + sq_Question.QuestionOrder + " / " + l_Q.Count + ") " + sl_CurrentRound.Title;

                //Change the styling on smaller screens
                bool b_SmallScreen = false || screenWidthSize < 325 || screenHeight < 570;
                // Any screen shorter than 570 counts as both small and medium; a screen narrower
                // than 325 only counts as small.
                bool b_MediumScreen = false || screenHeight < 570;

                b_ImageQuestionType = sq_CurrentQuestion.QuestionTypeId == 28;

                g_main = new Grid()
                {
                    Padding = 0,
                    BackgroundColor = data.Options.QuizPrimaryBGColor,
                    RowSpacing = 20,
                };
                // Row layout with an image: 0 image, 1 question, 2 answers, 3 footer; without an
                // image: 0 question, 1 answers, 2 footer. Code further down and OnSizeAllocated
                // pick indexes with the same b_ImageQuestionType test.
                if (b_ImageQuestionType)
                {
                    g_main.RowDefinitions.Add(new RowDefinition()
                    {
                        Height = new GridLength(1, GridUnitType.Star),
                    });
                }
                g_main.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Auto),
                });
                g_main.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(b_ImageQuestionType ? 4 : 2, GridUnitType.Star),
                });
                // The footer row holds either the NEXT/COMPLETE button or the countdown bar and
                // label.
                g_main.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(b_MediumScreen ? 70 : 80, GridUnitType.Absolute),
                });

                // The quiz-specific background is preferred; the general background image is used
                // only when the quiz one is null.
                if(data.Options.QuizQuestionBG != null || data.Options.BackgroundImage != null)
                {
                    var img_BG = new CachedImageExtended
                    {
                        Source = data.Options.QuizQuestionBG != null ? data.Options.QuizQuestionBG : data.Options.BackgroundImage,
                        Aspect = Aspect.AspectFill,
                        HorizontalOptions = LayoutOptions.Fill,
                        DownsampleToViewSize = true
                    };
                    // Added first, so it sits behind everything else and spans every row defined
                    // above.
                    g_main.Children.Add(img_BG, 0, 1, 0, g_main.RowDefinitions.Count);
                }

                var img_QuitBtn = new Image
                {
                    Source = data.Options.QuizExitIcon,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(4, 8, 0, 0),
                    HeightRequest = 32,
                    Aspect = Aspect.AspectFit,
                    AutomationId = "qz_QuizSurveyQuestion_QuitBtn"
                };
                // With no row or column given, the icon goes into cell 0,0, over the top-left
                // corner of the first row.
                g_main.Children.Add(img_QuitBtn);
                var tap_QuitBtn = new TapGestureRecognizer();
                img_QuitBtn.GestureRecognizers.Add(tap_QuitBtn);
                tap_QuitBtn.Tapped += async (sender, e) =>
                {
                    var b_Quit = await DisplayAlert("Quit", "Are you sure? You can to continue this round at a later date", "Yes", "Cancel");
                    if (b_Quit)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Setting this before popping stops this page's countdown timers,
                            // which would otherwise keep ticking after the page leaves the stack.
                            b_AnswerChosen = true;
                            Navigation.PopToRootAsync();
                        });
                    }
                };

                //Font size of question
                int i_QuestionSize = 28;
                // Each longer threshold overrides the one before. Example: a 150-character
                // description passes 60 and 100 but not 180, giving 18, or 17 on a small screen.
                if (StringExtentions.ConvertUnicode(sq_CurrentQuestion.QuestionDescription).Length > 60)
                {
                    i_QuestionSize = 24;
                }
                if (StringExtentions.ConvertUnicode(sq_CurrentQuestion.QuestionDescription).Length > 100)
                {
                    i_QuestionSize = 18;
                }
                if (StringExtentions.ConvertUnicode(sq_CurrentQuestion.QuestionDescription).Length > 180)
                {
                    i_QuestionSize = 16;
                }
                if (StringExtentions.ConvertUnicode(sq_CurrentQuestion.QuestionDescription).Length > 220)
                {
                    i_QuestionSize = 13;
                }
                if (b_SmallScreen)
                {
                    i_QuestionSize--;
                }

                //Adjust further if people have answers with images in them
                if (b_ImageQuestionType)
                {
                    if (b_SmallScreen)
                    {
                        i_QuestionSize = 13;
                    }
                    else
                    {
                        i_QuestionSize = 15;
                    }
                }

                g_main.Children.Add(new Label
                {
                    Text = StringExtentions.ConvertUnicode(sq_CurrentQuestion.QuestionDescription),
                    FontSize = i_QuestionSize,
                    Margin = new Thickness(b_ImageQuestionType ? 5 : 32, b_ImageQuestionType ? 0 : 10, b_ImageQuestionType ? 5 : 32, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = dm.Options.QuizPrimaryText,
                    FontFamily = dm.Options.QuizFontFamily
                }, 0, b_ImageQuestionType ? 1 : 0);

                sl_Questions = new StackLayout
                {
                    Spacing = 10,
                };
                // Answer buttons go into this stack, which is placed in the row just under the
                // question text.
                g_main.Children.Add(sl_Questions, 0, b_ImageQuestionType ? 2 : 1);

                // The sound plays once, one second after this is queued on the main thread;
                // returning false ends the timer after that first tick.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var playerSwoosh = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                    playerSwoosh.Load("swoosh.wav");
                    Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                        playerSwoosh.Play();
                        return false;
                    });
                });

                switch (sq_CurrentQuestion.QuestionTypeId)
                {
                    // Type 12 parameters are "correct~answer;answer;...". Example:
                    // "Paris~London;Paris;Rome" gives CorrectAnswer "Paris" and the buttons
                    // London, Paris and Rome. The correct text becomes a button only if it also
                    // appears after the "~". Without a "~", no answers are parsed.
                    case 12:
                        string s_Part1 = sq_CurrentQuestion.QuestionParameters;
                        if(s_Part1.Contains("~"))
                        {
                            CorrectAnswer = s_Part1.Substring(0, s_Part1.IndexOf("~"));
                            string getOtherAnswers = s_Part1.Substring(s_Part1.IndexOf("~") + 1);
                            QuestionAnswers = getOtherAnswers.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        }
                        break;
                    // Type 28 parameters carry an image part before the first ";", of which the
                    // first four characters are dropped to get ImageURL; then the correct answer
                    // up to the "~", then the ";"-separated answers after it.
                    case 28:
                        //Add image to the first row image spot.
                        string s_Part = sq_CurrentQuestion.QuestionParameters;
                        if (s_Part.Contains("~"))
                        {
                            ImageURL = s_Part.Substring(0, s_Part.IndexOf(";"));
                            ImageURL = ImageURL.Substring(4);
                            string getCorrectAnswer = s_Part.Substring(s_Part.IndexOf(";") + 1);
                            CorrectAnswer = getCorrectAnswer.Substring(0, getCorrectAnswer.IndexOf("~"));
                            string getOtherAnswers = s_Part.Substring(s_Part.IndexOf("~") + 1);
                            QuestionAnswers = getOtherAnswers.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                            //draw image
                            g_main.Children.Add(new ImageCircle.Forms.Plugin.Abstractions.CircleImage
                            {
                                Margin = new Thickness(0, 10, 0, 0),
                                Source = ImageURL,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                Aspect = Aspect.AspectFill,
                                BorderColor = Color.White,
                                BorderWidth = 4,
                                WidthRequest = screenWidthSize / 2.5,
                                HeightRequest = screenWidthSize / 2.5,
                                DownsampleToViewSize = true
                            });
                        }
                        break;
                }

                //Only display the first 3
                if (QuestionAnswers.Count > 2)
                {
                    //Only do max 3 on each card!
                    QuestionAnswers = QuestionAnswers.Take(3).ToList();
                }

                int count = 1;
                Random r = new Random();
                // Last() throws on an empty list, which the constructor's catch block handles. The
                // last answer is moved to a random index from 0 to Count - 2. Example: with three
                // answers r.Next(0, 2) yields 0 or 1, so the former third answer becomes the first
                // or second button.
                string s_LaspItem = QuestionAnswers.Last();
                int i_Pos = r.Next(0, QuestionAnswers.Count - 1);
                QuestionAnswers.Remove(s_LaspItem);
                QuestionAnswers.Insert(i_Pos, s_LaspItem);
                foreach (string s_Answer in QuestionAnswers)
                {
                    int i_FontSize = 18;
                    int i_BtnHeight = 60;

                    // Thresholds add up. Example: an 80-character answer on Android goes 16, then
                    // 14, then 13 with a 70-high button; a small screen makes it 12, and a small
                    // image question makes it 8 with a height of 62.
                    if (s_Answer.Length > 25)
                    {
                        i_FontSize = 16;
                    }
                    if (s_Answer.Length > 50)
                    {
                        i_FontSize = 15;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            i_FontSize = 14;
                        }
                    }
                    if (s_Answer.Length > 75)
                    {
                        i_FontSize = 13;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            i_BtnHeight = 70;
                        }
                    }
                    if (b_SmallScreen)
                    {
                        i_FontSize--;
                    }

                    //Counterbalance some other changes to size
                    if (b_SmallScreen && b_ImageQuestionType)
                    {
                        i_FontSize -= 4;
                        i_BtnHeight = i_BtnHeight - 8;
                    }

                    // ClassId carries "true" or "false"; Btn_Clicked and ShowCorrectAnswer read it
                    // to tell the correct button apart.
                    WrapButton btn = new WrapButton
                    {
                        ClassId = s_Answer == CorrectAnswer ? "true" : "false",
                        Text = s_Answer,
                        TextColor = data.Options.DarkText,
                        FontSize = i_FontSize,
                        FontFamily = data.Options.TextFamily,
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(30, 0),
                        CornerRadius = 5,
                        BorderColor = data.Options.DarkGrey,
                        BorderWidth = 1,
                        HeightRequest = i_BtnHeight,
                        TranslationX = Application.Current.MainPage.Width,
                        AutomationId = "qz_QuizSurveyQuestion_AnswerBtn"
                    };
                    sl_Questions.Children.Add(btn);
                    // Buttons start one screen-width to the right and slide in one after another,
                    // at 1150, 1600 and 2050 ms for the first three buttons.
                    Device.StartTimer(TimeSpan.FromMilliseconds((count * 450) + 700), () =>
                    {
                        btn.TranslateTo(0, 0, 500, Easing.SpringOut);
                        return false; // True = Repeat again, False = Stop the timer
                    });
                    count++;
                    // Taps are ignored until DrawTimerOrNextButton sets ReadyToAnswer, and only
                    // the first tap after that counts.
                    btn.Clicked += Btn_Clicked;
                }

                Content = g_main;

                // Picks the smallest QuestionOrder above the current one, so gaps in the numbering
                // are skipped; null means this is the last question.
                sq_NextQuestion = l_Questions.Where(w => w.QuestionOrder > sq_CurrentQuestion.QuestionOrder).OrderBy(o => o.QuestionOrder).FirstOrDefault();

                if (Length == null)
                {
                    // Only a page built without a Length runs this lookup chain; it ends in
                    // DrawTimerOrNextButton, which then runs on the data-access callback path.
                    dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Lookup", new List<Param>()
                    {
                        new Param("Id",null),
                        new Param("Parent_Id", dm.MultiUser.MultiId),
                        new Param("Generic_Configuration_Table_Id", 1),
                        new Param("Generic_Configuration_Key_Id", 1048)
                    }, GetLookupFeedbackCompleted);
                }
                else
                {
                    DrawTimerOrNextButton();
                }

                playerTimeElapsed.Load("TimeElapsed.mp3");
                playerCorrect.Load("Correct.mp3");
                playerInCorrect.Load("Incorrect.mp3");
                playerCountdownTick.Load("Tick.wav");
            }
            catch (Exception)
            {
                DisplayAlert("Oops", "Something went wrong.", "OK");
                // Pushes a fresh home page, then removes the quiz pages in the stack snapshot,
                // keeping whichever page is last in that snapshot.
                Application.Current.MainPage.Navigation.PushAsync(new QuizHome(dm));
                //remove random question pages from stack
                var l_Pages = Application.Current.MainPage.Navigation.NavigationStack.ToList();
                foreach (Page p in l_Pages)
                {
                    if (p is QuizSurveyQuestion || p is QuizRoundIntro || p is QuizIntroVideo || p is QuizHome || p is Congratulations)
                    {
                        if (p != l_Pages.Last())
                        {
                            Application.Current.MainPage.Navigation.RemovePage(p);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First step of the feedback load: the lookup rows found here supply the feedback keys
        /// through their Description, and their Ids scope the next query.
        /// </summary>
        private void GetLookupFeedbackCompleted(IAsyncResult result)
        {
            l_Lookup = dm.DataAccess.GetList<Generic_Configuration>(result);

            // Asks for the configuration rows under table 72 whose parents are the lookup Ids just
            // read; an empty l_Lookup sends an empty id list.
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Configuration", new List<Param>()
            {
                new Param("Id", null),
                new Param("Generic_Configuration_Table_Id", 72),
                new Param("Generic_Configuration_Key_Id", 1048),
                new Param("Parent_Id_List", "idlist", l_Lookup.Select(s => (object)s.Id).ToArray(), "Input")
            }, GetQuestionFeedbackCompleted);
        }

        /// <summary>
        /// Second step: pairs each lookup's Description with the Value of each configuration row
        /// whose Parent_Id matches that lookup's Id, then loads the timing settings.
        /// </summary>
        private void GetQuestionFeedbackCompleted(IAsyncResult result)
        {
            var l_QuestionLookup = dm.DataAccess.GetList<Generic_Configuration>(result);

            if(l_Lookup.Count > 0 && l_QuestionLookup.Count > 0)
            {
                foreach (Generic_Configuration gc in l_Lookup)
                {
                    foreach (var gc_Feedback in l_QuestionLookup.Where(w => w.Parent_Id == gc.Id))
                    {
                        l_Feedback.Add(new KeyValuePair<string, string>(gc.Description, gc_Feedback.Value));
                    }
                }
            }
            // These defaults apply to each key with no entry, when either lookup comes back empty
            // or holds no text for that key. ShowCorrectAnswer looks up feedback by the keys
            // "Correct", "Incorrect" and "Time Run Out", and indexing into an empty list throws.
            foreach (string s_Key in new[] { "Correct", "Incorrect", "Time Run Out" })
            {
                if (!l_Feedback.Any(a => a.Key == s_Key))
                {
                    l_Feedback.Add(new KeyValuePair<string, string>(s_Key, s_Key));
                }
            }
            
            // Third step: reads the key-1046 timing settings and decides between the manual button
            // and the countdown before drawing the footer.
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Configuration", new List<Param>()
            {
                new Param("Id", null),
                new Param("Generic_Configuration_Key_Id", 1046)
            }, res =>
            {
                var l_Config = dm.DataAccess.GetList<Generic_Configuration>(res);
                if (l_Config != null && l_Config.Count > 0)
                {
                    //If survey has a max time!
                    if (l_Config.Count(c => c.Generic_Configuration_Table_Id == 75 && c.Parent_Id == sl_CurrentRound.SurveyId && c.Value != "0") > 0)
                    {
                        b_AutomaticDuration = true;
                        // A value that does not parse leaves LengthOfDuration at 0, since TryParse
                        // writes 0 to the out argument on failure.
                        int.TryParse(l_Config.LastOrDefault(l => l.Generic_Configuration_Table_Id == 75 && l.Parent_Id == sl_CurrentRound.SurveyId).Value, out LengthOfDuration);
                    }

                    //If site has a max time!
                    if (l_Config.Count(c => c.Generic_Configuration_Table_Id == 1 && c.Parent_Id == dm.MultiUser.MultiId && c.Value != "0") > 0)
                    {
                        b_AutomaticDuration = true;
                        int.TryParse(l_Config.LastOrDefault(l => l.Generic_Configuration_Table_Id == 1 && l.Parent_Id == dm.MultiUser.MultiId).Value, out LengthOfDuration);
                    }
                }

                DrawTimerOrNextButton();
            });
        }

        /// <summary>
        /// Runs on the main thread; it fills the footer row and then opens the page to answers by
        /// setting ReadyToAnswer.
        /// </summary>
        private void DrawTimerOrNextButton()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                //draw either the button to next question or if automatic start a countdown
                if (!b_AutomaticDuration)
                {
                    //Display manual button
                    var btn_Next = new Button
                    {
                        BackgroundColor = dm.Options.QuizPrimaryColor,
                        TextColor = dm.Options.ButtonText,
                        Text = sq_NextQuestion == null ? "COMPLETE" : "NEXT",
                        CornerRadius = 5,
                        HeightRequest = 40,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(25, 10, 25, 0),
                        AutomationId = "qz_QuizSurveyQuestion_NextBtn"
                    };
                    g_main.Children.Add(btn_Next, 0, b_ImageQuestionType ? 3 : 2);

                    btn_Next.Clicked += (sender, e) =>
                    {
                        // btn_Next is disabled by its first tap, so repeated taps cannot push the
                        // same next question or ask for the totals more than once.
                        btn_Next.IsEnabled = false;
                        if (btn_Next.Text.ToLower() == "next")
                        {
                            //next question see if that's the last one either way!
                            Navigation.PushAsync(new QuizSurveyQuestion(dm, sl_CurrentRound, l_Questions, sq_NextQuestion, currentAssign, yourTeam, b_AutomaticDuration, LengthOfDuration, l_Feedback), true);
                        }
                        else
                        {
                            GetPointsforRound();
                        }
                    };
                }
                else
                {
                    // Automatic mode stacks three views in the footer cell: a half-transparent
                    // backing, the sliding timer bar and the seconds label.
                    g_main.Children.Add(new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = dm.Options.QuizPrimaryBGColor,
                        Opacity = 0.5
                    }, 0, b_ImageQuestionType ? 3 : 2);

                    bv_Timer = new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = dm.Options.LightGrey,
                        TranslationX = 0 - screenWidthSize,
                        Opacity = 0.7
                    };
                    g_main.Children.Add(bv_Timer, 0, b_ImageQuestionType ? 3 : 2);

                    lbl_Timer = new Label
                    {
                        Text = LengthOfDuration.ToString(),
                        FontSize = 36,
                        FontFamily = dm.Options.TextFamily,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = dm.Options.QuizPrimaryColor,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 0)
                    };
                    g_main.Children.Add(lbl_Timer, 0, b_ImageQuestionType ? 3 : 2);

                    //Start Countdown
                    int i_Countdown = LengthOfDuration;

                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        // Checked before the count, so an answer or a quit ends this timer at its
                        // next tick without a timeout.
                        if (b_AnswerChosen)
                        {
                            return false;
                        }
                        if (i_Countdown != 0)
                        {
                            i_Countdown--;
                            
                            playerCountdownTick.Play();
                            lbl_Timer.Text = i_Countdown.ToString();
                            if (i_Countdown <= 5)
                            {
                                lbl_Timer.TextColor = Color.White;
                                lbl_Timer.ScaleTo(1.5, 250, Easing.CubicIn);
                                Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                                {
                                    lbl_Timer.ScaleTo(1, 250, Easing.CubicOut);
                                    return false; // True = Repeat again, False = Stop the timer
                                });

                            }
                            return true; // True = Repeat again, False = Stop the timer
                        }
                        else
                        {
                            // Set before ShowCorrectAnswer, so answer taps that arrive during the
                            // timeout handling are ignored.
                            b_AnswerChosen = true;
                            ShowCorrectAnswer(false, "Out of Time", true);
                            playerTimeElapsed.Play();
                            return false; // True = Repeat again, False = Stop the timer
                        }
                    });

                    // Counts half-seconds. Example: 15 seconds gives 30; colouring starts once it
                    // reaches 10, five seconds before the end, and stops after ten steps at key 1.
                    int i_WarningCountdown = LengthOfDuration * 2;
                    int i_Warning = 10;

                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        i_WarningCountdown--;

                        if (i_WarningCountdown <= 10)
                        {
                            if(b_AnswerChosen)
                            {
                                return false;
                            }
                            // A missing key would give default(Color); keys 10 to 1 all exist in
                            // l_RedWarning.
                            bv_Timer.BackgroundColor = l_RedWarning.FirstOrDefault(f => f.Key == i_WarningCountdown).Value;
                            i_Warning--;
                            if (i_Warning == 0)
                            {
                                return false;
                            }
                            return true;
                        }

                        return true; // True = Repeat again, False = Stop the timer
                    });

                    //Start the Timer that is running down!
                    var AnimationTime = LengthOfDuration * 1000;
                    // The bar's slide lasts the whole duration in milliseconds, so it reaches full
                    // width as the count reaches zero.
                    bv_Timer.TranslateTo(0, 0, (uint)AnimationTime);
                }
                // Set in both modes, once the footer exists; until then Btn_Clicked ignores taps.
                ReadyToAnswer = true;
            });
        }

        /// <summary>
        /// Written only on the main thread inside DrawTimerOrNextButton.
        /// </summary>
        bool ReadyToAnswer = false;
        private void Btn_Clicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            if (!ReadyToAnswer)
            {
                //Do nothing!
                return;
            }

            // Only the first answer is handled; later taps, or taps after a timeout or quit, do
            // nothing.
            if (!b_AnswerChosen)
            {
                if (btn.ClassId == "true")
                {
                    //Correct!
                    btn.BackgroundColor = correctGreen;
                    btn.TextColor = Color.White;
                    ShowCorrectAnswer(true, btn.Text);

                    playerCorrect.Play();
                }
                else
                {
                    //Incorrect!
                    btn.BackgroundColor = incorrectRed;
                    btn.TextColor = Color.White;
                    ShowCorrectAnswer(false, btn.Text);

                    playerInCorrect.Play();
                }
                // Set after ShowCorrectAnswer has already started the database calls for this
                // answer.
                b_AnswerChosen = true;
            }
        }

        /// <summary>
        /// Colours the result, shows a random feedback message for the outcome in the timer label
        /// and stores the answer; RanOutOfTime only changes which feedback key is used.
        /// </summary>
        private void ShowCorrectAnswer(bool Correct, string s_Answer, bool RanOutOfTime = false)
        {
            //Show the correct answer and insert the result in to the database going to the next screen:
            if (!Correct)
            {

                // Finds the first child whose runtime type name ends in "Button" and is marked
                // correct, and highlights it so a wrong or late player sees the right answer.
                var correctButton = (Button)sl_Questions.Children.FirstOrDefault(f => f.GetType().ToString().EndsWith("Button") && f.ClassId == "true");
                if (correctButton != null)
                {
                    correctButton.BackgroundColor = correctGreen;
                    correctButton.TextColor = Color.White;
                }
                bv_Timer.BackgroundColor = incorrectRed;
                lbl_Timer.TextColor = Color.White;

                Random r = new Random();

                if (RanOutOfTime)
                {
                    int i_IncorrectCount = l_Feedback.Count(c => c.Key == "Time Run Out");
                    // Example: three "Time Run Out" messages give r.Next(0, 3), that is an index
                    // from 0 to 2 into the matching entries.
                    int i_Pos = r.Next(0, i_IncorrectCount);

                    lbl_Timer.Text = l_Feedback.Where(w => w.Key == "Time Run Out").ToList()[i_Pos].Value;
                }
                else
                {

                    int i_IncorrectCount = l_Feedback.Count(c => c.Key == "Incorrect");
                    int i_Pos = r.Next(0, i_IncorrectCount);

                    lbl_Timer.Text = l_Feedback.Where(w => w.Key == "Incorrect").ToList()[i_Pos].Value;
                }

                // On a timeout the stored answer text is the "Out of Time" string passed in by the
                // countdown.
                InsertSurveyAnswer(s_Answer, false);
            }
            else
            {
                bv_Timer.BackgroundColor = correctGreen;
                lbl_Timer.TextColor = Color.White;

                Random r = new Random();
                int i_CorrectCount = l_Feedback.Count(c => c.Key == "Correct");
                int i_Pos = r.Next(0, i_CorrectCount);

                lbl_Timer.Text = l_Feedback.Where(w => w.Key == "Correct").ToList()[i_Pos].Value;

                InsertSurveyAnswer(s_Answer, true);
            }

            //stop timer
            bv_Timer.TranslateTo(0, 0, 0);
        }

        /// <summary>
        /// Stores the answer only if no answer exists yet for this question; either way the flow
        /// ends in NavigateToNextPage.
        /// </summary>
        private void InsertSurveyAnswer(string Answer, bool Correct)
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyAnswers", new List<Param>()
                {
                    new Param("Id", null),
                    new Param("IdList", "IdList", new int[]{},"Input"),
                    new Param("QuestionIdList", "IdList", new int[]{sq_CurrentQuestion.Id},"Input"),
                }, ar_Answers =>
                {
                    // Any existing answer for this question id skips both the insert and the
                    // points, and moves on after one second.
                    if (dm.DataAccess.GetList<IdObj>(ar_Answers).Count == 0)
                    {
                        dm.DataAccess.CallProcedure(dm.SessionId, "Insert_Generic_SurveyAnswer", new List<Param>()
                    {
                        new Param("SurveyAssignId", currentAssign.Id),
                        new Param("SurveyQuestionId", sq_CurrentQuestion.Id),
                        new Param("Answer", Answer),
                        new Param("Active", 1),
                        new Param("AmendId", dm.MultiUser.MultiUserId),
                    }, ar =>
                    {
                        var l_Result = dm.DataAccess.GetList<IdObj>(ar);
                        // Points, and with them the move to the next page, follow only a non-empty
                        // insert result.
                        if (l_Result.Count > 0)
                        {
                            if (Correct)
                            {
                                InsertLeaguePoints(1);
                            }
                            else
                            {
                                InsertLeaguePoints(0);
                            }
                        }
                    });
                    }
                    else
                    {
                        NavigateToNextPage(1);
                    }
                });
        }

        /// <summary>
        /// Creates a point worth 1 for a correct answer or 0 otherwise, then credits it to the
        /// user, the site and, if set, the team, one call after another, before moving on.
        /// </summary>
        private void InsertLeaguePoints(int i_Point)
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_League_Point", new List<Param>()
                {
                    new Param("MultiId", dm.MultiUser.MultiId),
                    new Param("Value", i_Point),
                    new Param("Create_Id",dm.MultiUser.MultiUserId),
                    new Param("Parent_Id", sl_CurrentRound != null ? sl_CurrentRound.Id : sq_CurrentQuestion.SurveyId),
                    new Param("Generic_Configuration_Table_Id", sl_CurrentRound != null ? 118 : 75),
                    new Param("Id",0),
                    new Param("Notes", sl_CurrentRound != null ? sl_CurrentRound.Title : sq_CurrentQuestion.QuestionDescription)
                }, ar =>
                {
                var l_Point = dm.DataAccess.GetList<IdObj>(ar);

                // The earner calls run only when exactly one point row comes back; any other count
                // ends the chain without navigating.
                if (l_Point.Count == 1)
                {
                    int i_PointId = l_Point[0].Id;
                    
                    //Put it on me!
                    try
                    {
                        // Earner table 2 with the user id credits the point to the current user.
                        dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_League_Point_Earner", new List<Param>()
                        {
                            new Param("Point_Id", i_PointId),
                            new Param("Create_Id",dm.MultiUser.MultiUserId),
                            new Param("Parent_Id", dm.MultiUser.MultiUserId),
                            new Param("Generic_Configuration_Table_Id", 2),
                            new Param("Id",0)
                        }, ar_UserEarner =>
                        {
                            var l_UserEarner = dm.DataAccess.GetList<IdObj>(ar_UserEarner);
                            
                            //Put on site
                            try
                            {
                                // Table 50 with the site id credits the same point to the user's
                                // site.
                                dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_League_Point_Earner", new List<Param>()
                                {
                                    new Param("Point_Id", i_PointId),
                                    new Param("Create_Id",dm.MultiUser.MultiUserId),
                                    new Param("Parent_Id", (int)dm.MultiUser.SiteId),
                                    new Param("Generic_Configuration_Table_Id", 50),
                                    new Param("Id",0)
                                }, ar_SiteEarner =>
                                {
                                    var l_SiteEarner = dm.DataAccess.GetList<IdObj>(ar_SiteEarner);

                                    //Put it on the team!
                                    if (yourTeam != null)
                                    {
                                        try
                                        {
                                            // Table 17 with the team id credits the team; without
                                            // a team the chain goes straight to the next page.
                                            dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_League_Point_Earner", new List<Param>()
                                            {
                                                new Param("Point_Id", i_PointId),
                                                new Param("Create_Id",dm.MultiUser.MultiUserId),
                                                new Param("Parent_Id", yourTeam.Id),
                                                new Param("Generic_Configuration_Table_Id", 17),
                                                new Param("Id",0)
                                            }, ar_TeamEarner =>
                                            {
                                                dm.DataAccess.GetList<IdObj>(ar_TeamEarner);

                                        //Finally next page!!!
                                        NavigateToNextPage();
                                            });
                                        }
                                        catch
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                    {
                                        DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                                        NavigateToNextPage();
                                    });
                                        }
                                    }
                                    else
                                    {
                                        NavigateToNextPage();
                                    }
                                });
                            }
                            catch
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                                    NavigateToNextPage();
                                });
                            }
                        });
                    }
                    catch
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                            NavigateToNextPage();
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Waits TimeSeconds, then pushes the next question page or, after the last question, loads
        /// the round total; the timer runs once.
        /// </summary>
        private void NavigateToNextPage(int TimeSeconds = 1)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Device.StartTimer(TimeSpan.FromSeconds(TimeSeconds), () => { 
                    //next question see if that's the last one either way!
                    if (sq_NextQuestion != null)
                    {
                        Navigation.PushAsync(new QuizSurveyQuestion(dm, sl_CurrentRound, l_Questions, sq_NextQuestion, currentAssign, yourTeam, b_AutomaticDuration, LengthOfDuration, l_Feedback), true);
                    }
                    else
                    {
                        GetPointsforRound();
                    }
                    return false; // True = Repeat again, False = Stop the timer
                });
            });
        }

        /// <summary>
        /// Collects the current user's points for this round or survey and hands their total to
        /// ReturnQuizPoints.
        /// </summary>
        private void GetPointsforRound()
        {
            var l_Earners = new List<MultiUserExtended>();
            l_Earners.Add(dm.MultiUser);

            var objs = new Object_Type_Id[l_Earners.Count];
            for (int i = 0; i < l_Earners.Count; i++)
            {
                // Each entry describes the current user as an earner of type 2, matching the user
                // earner rows created in InsertLeaguePoints.
                objs[i] = new Object_Type_Id
                {
                    __type = "Object_Type_Id:#BravatecMobileDataAccess",
                    Object_Id = dm.MultiUser.MultiUserId,
                    Type_Id = 2
                };
            }
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point", new List<Param>()
                {
                    new Param("Id", null),
                    new Param("MultiId", dm.MultiUser.MultiId),
                    new Param("Parent_Id", sl_CurrentRound != null ? sl_CurrentRound.Id : sq_CurrentQuestion.SurveyId),
                    new Param("Generic_Configuration_Table_Id", sl_CurrentRound != null ? 118 : 75),
                    new Param("Earner", "Object_Type_Id_List", objs,"Input")
                }, ReturnQuizPoints);
        }

        /// <summary>
        /// Sums the Value of every returned point row; an empty result gives "0". The total and the
        /// question count go to the Congratulations page.
        /// </summary>
        private void ReturnQuizPoints(IAsyncResult result)
        {
            List<GenericLeaguePointTable> l_Points = dm.DataAccess.GetList<GenericLeaguePointTable>(result);

            string s_Total = "0";
            if (l_Points.Count > 0)
            {
                //Get the total and send it on...
                int iSum = l_Points.Sum(s => s.Value);
                s_Total = iSum.ToString();
            }

            //Finally next page!!!
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushAsync(new Congratulations(dm, s_Total, true, l_Questions.Count, yourTeam), true);
            });
        }

        /// <summary>
        /// Runs on every size change and re-applies the row layout for portrait or landscape; any
        /// exception is caught and discarded, which also covers a call before g_main exists.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            try
            {
                if (width < height) //VERTICAL LAYOUT (Portrait)
                {
                    if (b_ImageQuestionType)
                    {
                        g_main.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    }
                    g_main.RowDefinitions[b_ImageQuestionType ? 1 : 0].Height = new GridLength(1, GridUnitType.Auto);
                    g_main.RowDefinitions[b_ImageQuestionType ? 2 : 1].Height = new GridLength(b_ImageQuestionType ? 4 : 2, GridUnitType.Star);
                    // In portrait the footer is always 80 high, even on the medium screens that
                    // the constructor gave 70.
                    g_main.RowDefinitions[b_ImageQuestionType ? 3 : 2].Height = new GridLength(80, GridUnitType.Absolute);

                    if(sl_Questions != null)
                    {
                        sl_Questions.Spacing = 10;
                        foreach (StackLayout sl_Answer in sl_Questions.Children.Where(w => w.GetType().ToString().EndsWith("Button", StringComparison.CurrentCulture)))
                        {
                            sl_Answer.HeightRequest = 60;
                        }
                    }
                }
                else //(Landscape)  
                {
                    if (b_ImageQuestionType)
                    {
                        g_main.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    }
                    g_main.RowDefinitions[b_ImageQuestionType ? 1 : 0].Height = new GridLength(1, GridUnitType.Auto);
                    g_main.RowDefinitions[b_ImageQuestionType ? 2 : 1].Height = new GridLength(b_ImageQuestionType ? 4 : 2, GridUnitType.Star);
                    // Landscape shrinks the footer to 50 and packs the answers closer together.
                    g_main.RowDefinitions[b_ImageQuestionType ? 3 : 2].Height = new GridLength(50, GridUnitType.Absolute);

                    if (sl_Questions != null)
                    {
                        sl_Questions.Spacing = 2;
                        foreach(StackLayout sl_Answer in sl_Questions.Children.Where(w => w.GetType().ToString().EndsWith("Button", StringComparison.CurrentCulture)))
                        {
                            sl_Answer.HeightRequest = 40;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
    }
}
