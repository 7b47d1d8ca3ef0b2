/*
 * Publishes news through the phone's Create flow as text, image and video, and checks who receives
 * each item. Number finds a control's tap number in the screen text, and NewPhoto writes a small
 * JPEG for the picker. Feed logs a user in outside the phone through DataAccess and reads the news
 * list from the API, so a recipient's view is checked without a second phone. Because tests share
 * the server's tables, each one finds its own item by headline.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Bravatec.Xamarin.Forms;
using SkiaSharp;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class NewsTests
    {
        private readonly ServerFixture _server;

        public NewsTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The number of the first line on the screen holding this text, or of the tap line above a label.
        /// </summary>
        internal static string Number(Phone.Phone phone, string text, bool tapAbove = false)
        {
            var lines = phone.Screen().Split('\n').ToList();
            // FindIndex gives -1 when no line holds the text, and lines[-1] then throws, so a
            // missing text fails the test here.
            string line = lines[lines.FindIndex(l => l.Contains(text))];
            if (tapAbove)
            {
                // With tapAbove, the label line must equal the text once trimmed. The result is
                // the last "] tap:" line before it, the tappable area that holds the label, since
                // the label line itself has no number.
                line = lines.Take(lines.FindIndex(l => l.Trim() == text)).Last(l => l.EndsWith("] tap:"));
            }
            // Screen lines begin with their number in brackets, so "[12] tap:" gives "12".
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        private static string NewPhoto()
        {
            // Each call gets a fresh folder, so photos never share a path between tests.
            string photo = Path.Combine(StartTests.NewFilesFolder(), "photo.jpg");
            // A blank 4 by 3 bitmap encoded at quality 90 gives the picker a real, tiny JPEG file.
            using (var bitmap = new SKBitmap(4, 3))
            {
                File.WriteAllBytes(photo, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            }
            return photo;
        }

        private static List<News_View> Feed(string user, string password)
        {
            var dataAccess = new DataAccess();
            // Logs in with user and password and no SSO token; the returned session id then
            // authorises the news API call.
            var login = dataAccess.GetObject<LoginResult>(ServerFixture.Call(cb => dataAccess.Login(user, password, null, cb)));
            // Result blocks until the API call finishes; a failed call shows up as success being
            // false.
            var (success, news) = new Bravatec.Xamarin.Shell.Classes.Api(null, login.SessionId).CallApiAsync<List<News_View>>("/v1/news").Result;
            Assert.True(success);
            return news;
        }

        [Fact]
        public void AnImageForEveryoneAtTheSiteHeadsTheFeedOfThoseAtItOnly()
        {
            string photo = NewPhoto();
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "News");
                ServerFixture.Tap(phone, "Create");
                ServerFixture.Tap(phone, "Image");
                phone.Run("tap " + Number(phone, "Everyone at your site", true));
                phone.Run("type " + Number(phone, "(Headline)") + " Harbour menu");
                ServerFixture.Tap(phone, "Select Image");
                phone.Run("answer Choose Photo");
                // Answering the file prompt with a path picks that file; "Image Selected" confirms
                // the form holds it.
                Assert.Contains("Image Selected", phone.Run("answer " + photo));

                Assert.Contains("News published to selected recipients", ServerFixture.Tap(phone, "Publish"));
                // After OK, the news page must list the new item first, under Create, with its
                // image served from the loopback server. The \d+ parts cover the port and the
                // media file id.
                Assert.Matches("== < News \\(NewsPage\\) ==\n\\[1\\] button \"Create\"\nHarbour menu\nimage http://127.0.0.1:\\d+/files/newsmedia/\\d+\\.jpg\n", phone.Run("answer OK"));
            }
            using (var phone = _server.LoggedIn("staff1", "staff1"))
            {
                Assert.Contains("Harbour menu", ServerFixture.Tap(phone, "News"));
            }
            // "single" is a user who is not at the manager's site, so the item must not reach that
            // user's feed.
            Assert.DoesNotContain(Feed("single", "single1"), n => n.NewsTitle == "Harbour menu");
        }

        [Fact]
        public void PublishingNeedsARecipientAHeadlineContentAndMediaAndRemovingMediaAsksFirst()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "News");
                ServerFixture.Tap(phone, "Create");
                ServerFixture.Tap(phone, "Text");
                // Publishing with nothing set opens the recipient picker with an alert. The checks
                // then come in order: recipient, headline, content.
                string screen = ServerFixture.Tap(phone, "Publish");
                Assert.Contains("(CustomSelectionPicker) ==", screen);
                Assert.Contains("alert: No Recipient", screen);
                phone.Run("answer OK");
                // Back leaves the picker and returns to the text form.
                phone.Run("back");

                phone.Run("tap " + Number(phone, "Everyone", true));
                Assert.Contains("alert: No Headline", ServerFixture.Tap(phone, "Publish"));
                phone.Run("answer OK");
                phone.Run("type " + Number(phone, "(Headline)") + " Rota");
                Assert.Contains("alert: No Content", ServerFixture.Tap(phone, "Publish"));
                phone.Run("answer OK");
                // Back leaves the text form so the Image form can be opened and checked for its
                // own media rule.
                phone.Run("back");

                ServerFixture.Tap(phone, "Image");
                phone.Run("tap " + Number(phone, "Everyone", true));
                phone.Run("type " + Number(phone, "(Headline)") + " Menu");
                Assert.Contains("alert: No Image Selected", ServerFixture.Tap(phone, "Publish"));
                phone.Run("answer OK");
                ServerFixture.Tap(phone, "Select Image");
                phone.Run("answer Choose Photo");
                phone.Run("answer " + NewPhoto());
                // Removing the attachment asks first; Cancel must keep the selected image.
                Assert.Contains("Are you sure you want to remove this attachment", ServerFixture.Tap(phone, "Remove attachment"));
                Assert.Contains("Image Selected", phone.Run("answer Cancel"));
                ServerFixture.Tap(phone, "Remove attachment");
                // Yes removes the image, so the form shows Select Image again.
                screen = phone.Run("answer Yes");
                Assert.Contains("button \"Select Image\"", screen);
                Assert.DoesNotContain("Image Selected", screen);
            }
        }

        [Fact]
        public void Config659FixesEveryone()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                // The config entry is added on the UI thread before News is opened, so the Create
                // page reads it. The asserts below show its effect: only Everyone is offered,
                // already selected.
                phone.OnUi(() => Bravatec.Xamarin.Shell.DataManager.GetInstance().MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration { Generic_Configuration_Key_Id = 659, Value = "1" }));
                ServerFixture.Tap(phone, "News");
                ServerFixture.Tap(phone, "Create");
                string screen = ServerFixture.Tap(phone, "Text");
                Assert.Contains("image Bravatec.Xamarin.Shell.Images.radioSel.png\n  Everyone\n", screen);
                Assert.DoesNotContain("Everyone at your site", screen);
                Assert.DoesNotContain("Custom selection", screen);

                phone.Run("type " + Number(phone, "(Headline)") + " For all");
                phone.Run("type " + Number(phone, "editor \"\" {") + " Hello everyone");
                Assert.Contains("News published to the news feed", ServerFixture.Tap(phone, "Publish"));
            }
            // A staff user's feed must hold the item published for everyone.
            Assert.Contains(Feed("staff2", "staff2"), n => n.NewsTitle == "For all");
        }

        [Fact]
        public void ATextForADivisionReachesItsSiteWithItsMarkupCharactersAndThePhoneAnswersWhileItIsSent()
        {
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "News");
                ServerFixture.Tap(phone, "Create");
                ServerFixture.Tap(phone, "Text");
                phone.Run("tap " + Number(phone, "Custom selection", true));
                ServerFixture.Tap(phone, "Select Recipients");
                // The picker's first drop-down is switched to Divisions, so a division rather than
                // a person is chosen.
                phone.Run("pick 1 Divisions");
                phone.Run("tap " + Number(phone, "Harbour Group", true));
                ServerFixture.Tap(phone, "Done");
                phone.Run("type " + Number(phone, "(Headline)") + " Fish night");
                // The ampersand and angle brackets check that markup characters arrive as literal
                // text.
                phone.Run("type " + Number(phone, "editor \"\" {") + " Fish & chips <b>Friday</b>");

                // While the server works on the new item, the phone's UI thread still answers.
                bool uiAnswered = false;
                // The original handler is kept so it can be called from the wrapper and restored
                // afterwards.
                var create = QuaviVik.Server.Procedures.Routes["POST news/New"];
                QuaviVik.Server.Procedures.Routes["POST news/New"] = c =>
                {
                    try
                    {
                        // This runs while the server handles the publish. A trivial delegate
                        // posted to the phone's UI thread must finish within 3 seconds; if the UI
                        // thread is blocked waiting for the publish, the timeout leaves uiAnswered
                        // false.
                        uiAnswered = phone.UiThread.Run(() => true, System.TimeSpan.FromSeconds(3));
                    }
                    catch (System.TimeoutException)
                    {
                    }
                    return create(c);
                };
                try
                {
                    Assert.Contains("News published to selected recipients", ServerFixture.Tap(phone, "Publish"));
                }
                finally
                {
                    // Restored in finally so later tests get the original handler even when the
                    // publish assertion fails.
                    QuaviVik.Server.Procedures.Routes["POST news/New"] = create;
                }
                Assert.True(uiAnswered);
                Assert.Contains("Fish night\nFish & chips <b>Friday</b>\n", phone.Run("answer OK"));
            }
            var item = Feed("staff2", "staff2").Single(n => n.NewsTitle == "Fish night");
            // The content is wrapped in a root element and parsed as XML. Parsing only succeeds if
            // the ampersand was stored escaped, and the Run element's text then decodes back to
            // exactly what was typed.
            Assert.Equal("Fish & chips <b>Friday</b>", XElement.Parse("<Content>" + item.NewsContent + "</Content>").Element("Run").Value);
        }

        [Fact]
        public void AVideoWithCommentsOffReachesOnlyThePeopleChosenInThePicker()
        {
            // The file is 100000 zero bytes, not a playable clip; the test checks only that the
            // stored URL ends in .mp4.
            string video = Path.Combine(StartTests.NewFilesFolder(), "clip.mp4");
            File.WriteAllBytes(video, new byte[100000]);
            using (var phone = _server.LoggedIn("manager", "manager1"))
            {
                ServerFixture.Tap(phone, "News");
                ServerFixture.Tap(phone, "Create");
                ServerFixture.Tap(phone, "Video");
                phone.Run("tap " + Number(phone, "Custom selection", true));
                ServerFixture.Tap(phone, "Select Recipients");
                phone.Run("tap " + Number(phone, "Sam Reed", true));
                // Ticking one person in the picker gives the count "1 Recipients Selected" on
                // Done.
                Assert.Contains("1 Recipients Selected", ServerFixture.Tap(phone, "Done"));
                phone.Run("type " + Number(phone, "(Headline)") + " Safety video");
                ServerFixture.Tap(phone, "Select Video");
                phone.Run("answer Choose Video");
                phone.Run("answer " + video);
                // Ticking Disable Comments is what makes AllowComments 0 in the feed below.
                phone.Run("tap " + Number(phone, "Disable Comments", true));
                Assert.Contains("News published to selected recipients", ServerFixture.Tap(phone, "Publish"));
                phone.Run("answer OK");
            }
            var item = Feed("staff1", "staff1").Single(n => n.NewsTitle == "Safety video");
            Assert.Equal(0, item.AllowComments);
            Assert.EndsWith(".mp4", item.NewsMediaUrl);
            // staff2 was not chosen, so the video must not appear in staff2's feed.
            Assert.DoesNotContain(Feed("staff2", "staff2"), n => n.NewsTitle == "Safety video");
        }
    }
}
