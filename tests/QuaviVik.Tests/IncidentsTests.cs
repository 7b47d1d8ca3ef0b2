/*
 * Tests one site's incidents list and its add and edit form, logged in as the manager.
 * HarbourInnIncidents opens the list from the home tile, and the caller disposes the phone. Tap
 * taps the first line ending with a given text. Day renders a date relative to today in the list's
 * day/month/year form, so the assertions match on any run date. The incidents are dated 4, 75 and
 * 400 days back, and the date tabs and searches sort between them.
 */
using System;
using System.Linq;
using Xunit;

namespace QuaviVik.Tests
{
    [Collection("server")]
    public class IncidentsTests
    {
        private readonly ServerFixture _server;

        public IncidentsTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Logs in as the manager and opens Harbour Inn's incidents from the Incidents tile.
        /// </summary>
        private Phone.Phone HarbourInnIncidents()
        {
            var phone = _server.LoggedIn("manager", "manager1");
            ServerFixture.Tap(phone, "Incidents");
            Assert.Contains("== < Harbour Inn (IncidentsList) ==", Tap(phone, "row: Harbour Inn"));
            return phone;
        }

        /// <summary>
        /// Taps the line that ends with this text.
        /// </summary>
        private static string Tap(Phone.Phone phone, string text)
        {
            // The first line ending with the text wins, and a missing text throws; the number is
            // read from between the leading bracket and the first closing one.
            string line = phone.Screen().Split('\n').First(l => l.EndsWith(text));
            return phone.Run("tap " + line.Substring(1, line.IndexOf(']') - 1));
        }

        private static string Day(int daysAgo)
        {
            // Day(4) gives the date four days before today, with two-digit day and month.
            return DateTime.Today.AddDays(-daysAgo).ToString("dd/MM/yyyy");
        }

        [Fact]
        public void AnIncidentAddedToASiteIsListedInTheLast30DaysAndCanBeChanged()
        {
            using (var phone = HarbourInnIncidents())
            {
                string form = ServerFixture.Tap(phone, "Add Incident");
                Assert.Contains("== < Add Incident (IncidentAddEdit) ==", form);
                Assert.Contains("Does the guest wish to be contacted?\n[13] picker", form);
                Assert.Contains("Are they related, or work/live together?\n[16] picker", form);
                string followUp = ServerFixture.Tap(phone, "Follow-up");
                // These labels hold carriage-return line feeds in their own text, while the dump
                // separates lines with a bare line feed.
                Assert.Contains("lab analysis?\r\n(If Yes, provide details)\n[10] picker", followUp);
                Assert.Contains("analysis/assistance?\n[11] picker", followUp);
                Assert.Contains("results been issued?\r\n(If Yes, provide details)\n[12] picker", followUp);
                Assert.Contains("EHO involved?\r\n(If Yes, provide details)\n[13] picker", followUp);
                Assert.Contains("advice or support?\n[14] picker", followUp);
                ServerFixture.Tap(phone, "Guest");
                // The guest tab's fields are filled by entry number; entry 14 takes a number.
                phone.Run("pick 4 Yes");
                phone.Run("pick 6 Mrs");
                phone.Run("type 7 Erin Vale");
                phone.Run("type 14 2");
                Assert.Contains("== < Harbour Inn (IncidentsList) ==", ServerFixture.Tap(phone, "Save"));
                // Typing into the search entry filters the list: the new incident is row 5 with
                // today as both dates, and there is no sixth row.
                string list = phone.Run("type 1 vale");
                Assert.Contains("[5] row\n  Guest Illness\n  " + Day(0) + "\n  " + Day(0), list);
                Assert.DoesNotContain("[6] row", list);

                form = phone.Run("tap 5");
                Assert.Contains("== < Edit Incident (IncidentAddEdit) ==", form);
                Assert.Contains("picker \"\": Mrs {", form);
                Assert.Contains("entry \"Erin Vale\"", form);
                Assert.Contains("entry \"2\"", form);
                phone.Run("type 7 Erin Moss");
                // The list keeps the earlier search for the old name, so the renamed incident does
                // not match until the new name is searched.
                Assert.Contains("No search results", ServerFixture.Tap(phone, "Save"));
                Assert.Contains("[5] row", phone.Run("type 1 moss"));
            }
        }

        [Fact]
        public void TheTabsSplitTheIncidentsByDateAndTheSearchFindsByIdTypeDescriptionOrInjuredParty()
        {
            using (var phone = HarbourInnIncidents())
            {
                string screen = phone.Screen();
                // The default tab covers the last 30 days, so the incident from 4 days ago is
                // shown and the one from 75 days ago is not.
                Assert.Contains(Day(4), screen);
                Assert.DoesNotContain(Day(75), screen);
                screen = Tap(phone, "Last 6 Months");
                Assert.Contains(Day(4), screen);
                Assert.Contains(Day(75), screen);
                Assert.DoesNotContain(Day(400), screen);
                Assert.Contains(Day(400), Tap(phone, "All"));

                // Each search runs under the All tab chosen above and finds exactly one incident
                // of the given age. The terms match it by id, by type, by description and by
                // injured party.
                foreach (var search in new[] { Tuple.Create("2", 75), Tuple.Create("SLIP", 75), Tuple.Create("dessert", 400), Tuple.Create("fox", 4) })
                {
                    screen = phone.Run("type 1 " + search.Item1);
                    Assert.Contains(Day(search.Item2), screen);
                    Assert.DoesNotContain("[6] row", screen);
                }
                Assert.Contains("No search results", phone.Run("type 1 nobody"));
            }
        }

        [Fact]
        public void TheVisitDateCannotBeAfterToday()
        {
            using (var phone = HarbourInnIncidents())
            {
                ServerFixture.Tap(phone, "Add Incident");
                // Picking tomorrow leaves the date at today, while a past date is accepted.
                Assert.Contains("[11] date " + DateTime.Today.ToString("yyyy-MM-dd"), phone.Run("pick 11 " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd")));
                Assert.Contains("[11] date " + DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd"), phone.Run("pick 11 " + DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd")));
            }
        }
    }
}
